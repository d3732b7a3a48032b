// Stand-in for the Unity engine's value types and static services (Vector3, Color, Rect, Mathf,
// Time, Input, Screen, PlayerPrefs, WaitForSeconds): only the members that the scripts call.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Vector3
	{
		public float x;
		public float y;
		public float z;

		public Vector3(float anX, float aY, float aZ)
		{
			x = anX;
			y = aY;
			z = aZ;
		}
	}

	public struct Color
	{
		public float r;
		public float g;
		public float b;
		public float a;

		public Color(float aRed, float aGreen, float aBlue, float anAlpha)
		{
			r = aRed;
			g = aGreen;
			b = aBlue;
			a = anAlpha;
		}

		public static Color yellow
		{
			get { return new Color(1f, 0.92f, 0.016f, 1f); }
		}
	}

	public struct Rect
	{
		public float x;
		public float y;
		public float width;
		public float height;

		public Rect(float anX, float aY, float aWidth, float aHeight)
		{
			x = anX;
			y = aY;
			width = aWidth;
			height = aHeight;
		}
	}

	public static class Mathf
	{
		public static int RoundToInt(float aValue)
		{
			return (int)Math.Round(aValue);
		}

		public static float Clamp(float aValue, float aMin, float aMax)
		{
			return aValue < aMin ? aMin : (aValue > aMax ? aMax : aValue);
		}
	}

	public static class Time
	{
		public static int frameCount { get; internal set; }

		public static float timeScale { get; set; } = 1f;
	}

	public static class Input
	{
		/// <summary>
		/// The value that the host set for the axis this frame (Engine.SetAxis), else 0.
		/// </summary>
		public static float GetAxis(string anAxisName)
		{
			float value;
			return Engine.Axes.TryGetValue(anAxisName, out value) ? value : 0f;
		}
	}

	public static class Screen
	{
		public static int width
		{
			get { return 1024; }
		}

		public static int height
		{
			get { return 768; }
		}
	}

	/// <summary>
	/// Kept in memory for the run; Engine.Reset clears it.
	/// </summary>
	public static class PlayerPrefs
	{
		internal static readonly Dictionary<string, string> Values = new Dictionary<string, string>();

		public static void SetString(string aKey, string aValue)
		{
			Values[aKey] = aValue;
		}

		public static string GetString(string aKey, string aDefaultValue)
		{
			string value;
			return Values.TryGetValue(aKey, out value) ? value : aDefaultValue;
		}

		public static bool HasKey(string aKey)
		{
			return Values.ContainsKey(aKey);
		}
	}

	public class WaitForSeconds
	{
		internal readonly float Seconds;

		public WaitForSeconds(float aSeconds)
		{
			Seconds = aSeconds;
		}
	}
}
