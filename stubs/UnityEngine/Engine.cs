// Stand-in for the Unity engine's player loop; not an engine API. The host (the example, the tests)
// calls it to do the engine's part: components get Awake when added and, per frame, Start once
// before their first Update, then Update, the coroutines that are due and OnGUI. The host also
// sends messages such as OnApplicationPause, sets the mouse axes, queues GUI clicks and reads back
// the controls drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// A control that OnGUI drew: its kind (Box, Button, Label, SelectionGrid) and text.
	/// </summary>
	public class GuiControl
	{
		public string Kind;
		public string Text;
	}

	public static class Engine
	{
		/// <summary>
		/// A running coroutine and the frame and time from which it goes on.
		/// </summary>
		private class Routine
		{
			public IEnumerator Body;
			public int Frame;
			public double Time;
		}

		private static readonly List<MonoBehaviour> m_Behaviours = new List<MonoBehaviour>();
		private static readonly HashSet<MonoBehaviour> m_Started = new HashSet<MonoBehaviour>();
		private static readonly List<Routine> m_Routines = new List<Routine>();
		private static double m_Time = 0;
		private static string m_Click = null;
		private static int m_ClickOccurrence = 0;

		internal static readonly Dictionary<string, float> Axes = new Dictionary<string, float>();

		/// <summary>
		/// The folder that Resources loads from: Resources beside the program.
		/// </summary>
		public static string ResourcesFolder = Path.Combine(AppContext.BaseDirectory, "Resources");

		/// <summary>
		/// The controls that the last frame's OnGUI drew, in order.
		/// </summary>
		public static readonly List<GuiControl> Controls = new List<GuiControl>();

		/// <summary>
		/// Adds a component as a scene holds it: aSetup sets its fields, then Awake runs.
		/// </summary>
		public static T AddComponent<T>(GameObject aGameObject, Action<T> aSetup = null) where T : Component
		{
			return (T)Add(aGameObject, typeof(T), component => aSetup?.Invoke((T)component));
		}

		internal static Component Add(GameObject aGameObject, Type aType, Action<Component> aSetup)
		{
			Component component = (Component)Activator.CreateInstance(aType);
			aGameObject.Add(component);
			aSetup?.Invoke(component);
			MonoBehaviour behaviour = component as MonoBehaviour;
			if (behaviour != null)
			{
				m_Behaviours.Add(behaviour);
				Call(behaviour, "Awake");
			}
			return component;
		}

		/// <summary>
		/// Runs one frame, aDeltaTime seconds after the last one.
		/// </summary>
		public static void Frame(float aDeltaTime)
		{
			m_Time += aDeltaTime;
			MonoBehaviour[] behaviours = m_Behaviours.ToArray();
			foreach (MonoBehaviour behaviour in behaviours)
			{
				if (m_Started.Add(behaviour))
				{
					Call(behaviour, "Start");
				}
			}
			foreach (MonoBehaviour behaviour in behaviours)
			{
				Call(behaviour, "Update");
			}
			foreach (Routine routine in m_Routines.ToArray())
			{
				if (routine.Frame <= Time.frameCount && routine.Time <= m_Time)
				{
					m_Routines.Remove(routine);
					Resume(routine.Body);
				}
			}
			Controls.Clear();
			foreach (MonoBehaviour behaviour in behaviours)
			{
				Call(behaviour, "OnGUI");
			}
			m_Click = null;
			Time.frameCount++;
		}

		/// <summary>
		/// Sends a message such as OnApplicationPause(true) or OnApplicationQuit to every component
		/// that has it.
		/// </summary>
		public static void SendMessage(string aMethodName, params object[] anArguments)
		{
			foreach (MonoBehaviour behaviour in m_Behaviours.ToArray())
			{
				Call(behaviour, aMethodName, anArguments);
			}
		}

		/// <summary>
		/// Sets what Input.GetAxis returns for the axis, such as "Mouse X".
		/// </summary>
		public static void SetAxis(string anAxisName, float aValue)
		{
			Axes[anAxisName] = aValue;
		}

		/// <summary>
		/// Queues a click on the control with this text (the anOccurrence-th one drawn with it),
		/// which the next frame's OnGUI returns.
		/// </summary>
		public static void Click(string aText, int anOccurrence = 0)
		{
			m_Click = aText;
			m_ClickOccurrence = anOccurrence;
		}

		/// <summary>
		/// Drops every component, coroutine, preference and input; time and frames go on.
		/// </summary>
		public static void Reset()
		{
			m_Behaviours.Clear();
			m_Started.Clear();
			m_Routines.Clear();
			Controls.Clear();
			Axes.Clear();
			PlayerPrefs.Values.Clear();
			m_Click = null;
			Time.timeScale = 1f;
		}

		internal static void StartRoutine(IEnumerator aBody)
		{
			Resume(aBody);
		}

		/// <summary>
		/// Records a control; returns whether the queued click is on it.
		/// </summary>
		internal static bool Draw(string aKind, string aText)
		{
			Controls.Add(new GuiControl { Kind = aKind, Text = aText });
			if (m_Click == aText && m_ClickOccurrence-- == 0)
			{
				m_Click = null;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Runs a coroutine to its next yield; a WaitForSeconds holds it that long, anything else
		/// until the next frame.
		/// </summary>
		private static void Resume(IEnumerator aBody)
		{
			if (aBody.MoveNext())
			{
				WaitForSeconds wait = aBody.Current as WaitForSeconds;
				m_Routines.Add(new Routine { Body = aBody, Frame = Time.frameCount + 1, Time = m_Time + (wait != null ? wait.Seconds : 0) });
			}
		}

		private static void Call(MonoBehaviour aBehaviour, string aMethodName, params object[] anArguments)
		{
			MethodInfo method = aBehaviour.GetType().GetMethod(aMethodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (method != null)
			{
				method.Invoke(aBehaviour, BindingFlags.DoNotWrapExceptions, null, anArguments, null);
			}
		}
	}
}
