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
			Engine.Draw("Box", aText);
		}

		public static bool Button(Rect aPosition, string aText)
		{
			return Engine.Draw("Button", aText);
		}

		public static bool Button(Rect aPosition, string aText, GUIStyle aStyle)
		{
			return Engine.Draw("Button", aText);
		}
	}

	public class GUILayoutOption
	{
	}

	public static class GUILayout
	{
		public static void BeginArea(Rect aScreenRect)
		{
		}

		public static void EndArea()
		{
		}

		public static void Label(string aText)
		{
			Engine.Draw("Label", aText);
		}

		/// <summary>
		/// Returns the index of the clicked entry, else aSelected.
		/// </summary>
		public static int SelectionGrid(int aSelected, string[] aTexts, int anXCount, GUIStyle aStyle, params GUILayoutOption[] anOptions)
		{
			int selected = aSelected;
			for (int a = 0; a < aTexts.Length; a++)
			{
				if (Engine.Draw("SelectionGrid", aTexts[a]))
				{
					selected = a;
				}
			}
			return selected;
		}

		public static GUILayoutOption Width(float aWidth)
		{
			return new GUILayoutOption();
		}
	}
}
