// Stand-in for Unity's immediate-mode GUI, input, screen and small value types (namespace UnityEngine):
// GUI calls are recorded for the frame so that the host can list the screen, and a button is pressed
// when the mouse is released inside it in that frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class GUI
	{
		public class Drawn
		{
			public string kind, text;
			public Rect rect;
			public Texture texture;
			public GUIStyle style;
			public float turned;

			public override string ToString() => kind + " " + (texture != null ? texture.name : "\"" + text + "\"") + " " + rect
				+ (style?.name != null ? " " + style.name : "") + (turned != 0 ? " turned " + turned : "");
		}

		public static readonly List<Drawn> drawn = new List<Drawn>();
		public static Matrix4x4 matrix;

		public static void DrawTexture(Rect position, Texture image)
		{
			drawn.Add(new Drawn { kind = "texture", rect = position, texture = image, turned = matrix.angle });
		}

		public static void Label(Rect position, string text)
		{
			drawn.Add(new Drawn { kind = "label", rect = position, text = text });
		}

		public static bool Button(Rect position, string text, GUIStyle style = null)
		{
			drawn.Add(new Drawn { kind = "button", rect = position, text = text, style = style });
			return Input.released && position.Contains(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y));
		}
	}

	public static class GUIUtility
	{
		public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
		{
			// Keeps only an angle and the last pivot, with no translation or scale. Unity instead
			// multiplies GUI.matrix by a full rotation around the pivot.
			GUI.matrix = new Matrix4x4 { angle = (GUI.matrix.angle + angle) % 360, pivot = pivotPoint };
		}
	}

	// Only the rotation that GUIUtility.RotateAroundPivot sets.
	public struct Matrix4x4
	{
		public float angle;
		public Vector2 pivot;
	}

	public class GUIStyleState
	{
		public Texture2D background;
		public Color textColor;
	}

	public class GUIStyle
	{
		public string name;
		public readonly GUIStyleState normal = new GUIStyleState();
		public Font font;
		public TextAnchor alignment;
	}

	public enum TextAnchor { UpperLeft, MiddleCenter }

	public struct Color
	{
		public float r, g, b, a;
		public static Color white => new Color { r = 1, g = 1, b = 1, a = 1 };
	}

	public struct Rect
	{
		public float x, y, width, height;

		public Rect(float x, float y, float width, float height)
		{
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}

		public Vector2 center => new Vector2(x + width / 2, y + height / 2);
		public bool Contains(Vector2 p) => p.x >= x && p.x < x + width && p.y >= y && p.y < y + height;
		public override string ToString() => $"({x}, {y}, {width}, {height})";
	}

	public struct Vector2
	{
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
	}

	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 zero => new Vector3(0, 0, 0);
		public override string ToString() => $"({x}, {y}, {z})";
	}

	public static class Screen
	{
		public static int width = 1080, height = 1920;
		public static float dpi = 480;
	}

	public static class Input
	{
		public static Vector3 mousePosition;
		internal static bool released;
		/// <summary>
		/// Only button 0 is ever released here; Unity reports buttons 1 and 2 as well.
		/// </summary>
		public static bool GetMouseButtonUp(int button) => button == 0 && released;
	}
}
