// Stand-in for the Unity engine's immediate-mode GUI (GUISkin, GUIStyle, GUI, GUILayout): nothing
// is drawn; each control is recorded in Engine.Controls, and a control returns the click that the
// host queued on its text (Engine.Click).
namespace UnityEngine
{
	public class GUISkin : Object
	{
	}

	public class GUIStyle
	{
		public string name { get; set; }

		public static implicit operator GUIStyle(string aStyleName)
		{
			return new GUIStyle { name = aStyleName };
		}
	}

	public static class GUI
	{
		public static GUISkin skin { get; set; }

		public static int depth { get; set; }

		public static void Box(Rect aPosition, string aText)
		{
			Engine.Draw("Box", aText, aPosition);
		}

		public static bool Button(Rect aPosition, string aText)
		{
			return Engine.Draw("Button", aText, aPosition);
		}

		public static bool Button(Rect aPosition, string aText, GUIStyle aStyle)
		{
			return Engine.Draw("Button", aText, aPosition);
		}
	}

	public class GUILayoutOption
	{
		internal float Width;
	}

	/// <summary>
	/// Lays controls out top to bottom in the current area, one row of RowHeight each.
	/// </summary>
	public static class GUILayout
	{
		private const float RowHeight = 20f;

		private static Rect m_Area = new Rect(0, 0, Screen.width, Screen.height);
		private static float m_Top = 0;

		public static void BeginArea(Rect aScreenRect)
		{
			m_Area = aScreenRect;
			m_Top = 0;
		}

		public static void EndArea()
		{
			BeginArea(new Rect(0, 0, Screen.width, Screen.height));
		}

		public static void Label(string aText)
		{
			Engine.Draw("Label", aText, NextRow(m_Area.width));
		}

		/// <summary>
		/// Returns the index of the clicked entry, else aSelected.
		/// </summary>
		public static int SelectionGrid(int aSelected, string[] aTexts, int anXCount, GUIStyle aStyle, params GUILayoutOption[] anOptions)
		{
			float width = anOptions.Length > 0 ? anOptions[0].Width : m_Area.width;
			int selected = aSelected;
			Rect row = new Rect();
			for (int a = 0; a < aTexts.Length; a++)
			{
				if (a % anXCount == 0)
				{
					row = NextRow(width);
				}
				Rect cell = new Rect(row.x + a % anXCount * width / anXCount, row.y, width / anXCount, RowHeight);
				if (Engine.Draw("SelectionGrid", aTexts[a], cell))
				{
					selected = a;
				}
			}
			return selected;
		}

		public static GUILayoutOption Width(float aWidth)
		{
			return new GUILayoutOption { Width = aWidth };
		}

		private static Rect NextRow(float aWidth)
		{
			Rect row = new Rect(m_Area.x, m_Area.y + m_Top, aWidth, RowHeight);
			m_Top += RowHeight;
			return row;
		}
	}
}
