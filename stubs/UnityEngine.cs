// Stand-in for the Unity engine's scene and player loop (namespace UnityEngine), not Unity itself:
// objects, components and coroutines with only the members the project calls, and Engine, the host's
// side, which plays one frame the way Unity orders it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		public string name;
		internal bool destroyed;

		public static implicit operator bool(Object o) => o != null && !o.destroyed;

		/// <summary>
		/// Only a GameObject can be copied here; the cast fails for anything else, whereas Unity
		/// also instantiates single components and other assets.
		/// </summary>
		public static Object Instantiate(Object original)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject copy = Clone((GameObject)original, null);
			copy.name = original.name + "(Clone)";
			return copy;
		}

		static GameObject Clone(GameObject original, Transform parent)
		{
			GameObject copy = new GameObject(original.name) { tag = original.tag, activeSelf = original.activeSelf };
			copy.transform.parent = parent;
			copy.transform.localPosition = original.transform.localPosition;
			foreach (Component c in original.components.Where(c => !(c is Transform)))
			{
				Component clone = (Component)c.MemberwiseClone();
				if (clone is MonoBehaviour b) b.started = false;
				copy.Attach(clone);
			}
			foreach (Transform child in original.transform.children) Clone(child.gameObject, copy.transform);
			return copy;
		}

		// Destroyed at the end of the frame, as in Unity.
		public static void Destroy(Object o)
		{
			if (o != null) Engine.pending.Add(o);
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			Component[] found = Engine.Active<Component>().Where(type.IsInstanceOfType).ToArray();
			Array result = Array.CreateInstance(type, found.Length);
			Array.Copy(found, result, found.Length);
			return (Object[])result;
		}
	}

	public class GameObject : Object
	{
		public string tag = "Untagged";
		public bool activeSelf = true;
		public readonly Transform transform;
		internal readonly List<Component> components = new List<Component>();

		public GameObject(string name)
		{
			this.name = name;
			transform = Attach(new Transform());
			Engine.objects.Add(this);
		}

		internal T Attach<T>(T c) where T : Component
		{
			c.gameObject = this;
			components.Add(c);
			return c;
		}

		/// <summary>
		/// Sets only this object's flag, because Engine.Active checks each object's own activeSelf.
		/// Children of an inactive object therefore still update and can be hit here, while in
		/// Unity they go inactive too.
		/// </summary>
		public void SetActive(bool value) { activeSelf = value; }
		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type) => Attach((Component)Activator.CreateInstance(type));
		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
		public Component GetComponent(string type) => components.FirstOrDefault(c => c.GetType().Name == type);
		public T[] GetComponents<T>() => components.OfType<T>().ToArray();
		public T[] GetComponentsInChildren<T>() => transform.Tree().SelectMany(t => t.gameObject.components.OfType<T>()).ToArray();
		public Renderer renderer => GetComponent<Renderer>();
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public string tag => gameObject.tag;
		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public Component GetComponent(string type) => gameObject.GetComponent(type);
	}

	public class Transform : Component
	{
		Transform mParent;
		internal readonly List<Transform> children = new List<Transform>();
		public Vector3 localPosition;

		public Transform parent
		{
			get => mParent;
			set
			{
				mParent?.children.Remove(this);
				mParent = value;
				value?.children.Add(this);
			}
		}

		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];
		/// <summary>
		/// Matches a direct child's name only; Unity's Transform.Find also accepts a path such as
		/// "a/b".
		/// </summary>
		public Transform Find(string name) => children.FirstOrDefault(c => c.gameObject.name == name);
		internal IEnumerable<Transform> Tree() => children.SelectMany(c => c.Tree()).Prepend(this);
	}

	public class MonoBehaviour : Component
	{
		internal bool started;
		public AudioSource audio => GetComponent<AudioSource>();
		public Renderer renderer => GetComponent<Renderer>();

		// Runs the routine to its first yield at once, then Engine.Frame resumes it.
		public void StartCoroutine(IEnumerator routine)
		{
			Engine.Routine r = new Engine.Routine { owner = this, body = routine };
			if (r.Step()) Engine.routines.Add(r);
		}
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public readonly Material material = new Material();
	}

	public class Material { public Texture mainTexture; }

	public class Collider : Component
	{
		public bool enabled = true;
		// Where the collider shows on screen (GUI coordinates); the host places it.
		public Rect screenArea = new Rect(0, 0, float.MaxValue, float.MaxValue);
	}

	public class TextMesh : Component { public string text; }

	public class AudioSource : Component
	{
		public AudioClip clip;
		public bool isPlaying;
		public void Play() { isPlaying = clip != null; }
		public void Pause() { isPlaying = false; }
	}

	public class Camera : Component
	{
		public static Camera main;
		/// <summary>
		/// The ray keeps just the screen point. Physics.Raycast then tests collider screen areas,
		/// not 3D geometry as Unity does.
		/// </summary>
		public Ray ScreenPointToRay(Vector3 position) => new Ray { origin = position };
	}

	public struct Ray { public Vector3 origin; }
	public struct RaycastHit { public Collider collider; }

	public static class Physics
	{
		// Hits the first enabled collider whose screen area holds the ray's screen point.
		public static bool Raycast(Ray ray, out RaycastHit hit, float distance)
		{
			// The distance argument is ignored here, unlike Unity, which limits the hit to that
			// range.
			Vector2 point = new Vector2(ray.origin.x, Screen.height - ray.origin.y);
			hit = new RaycastHit
			{
				collider = Engine.Active<Collider>().FirstOrDefault(c => c.enabled && c.screenArea.Contains(point))
			};
			return hit.collider != null;
		}
	}

	public class WaitForSeconds
	{
		public readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public static class Time
	{
		/// <summary>
		/// Fixed at 1/16 s for every frame, whereas in Unity it varies with the real frame time.
		/// </summary>
		public static float deltaTime = 0.0625f;
		public static float time;
		public static int frameCount;
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogError(object message) { Console.Error.WriteLine(message); }
	}

	public class UnityException : Exception { public UnityException(string message) : base(message) { } }

	public class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }

	/// <summary>The host's side of the engine: the scene, and one call that plays a frame.</summary>
	public static class Engine
	{
		public static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Routine> routines = new List<Routine>();
		internal static readonly List<Object> pending = new List<Object>();

		// The components of type T on the scene's active objects.
		internal static IEnumerable<T> Active<T>() => objects.Where(o => o.activeSelf).SelectMany(o => o.components).OfType<T>();

		internal class Routine
		{
			public MonoBehaviour owner;
			public IEnumerator body;
			object wait;
			float until;
			int frame;

			// Not twice in a frame; a WWW when it is done, WaitForSeconds by Time, anything else next frame.
			public bool Due => frame != Time.frameCount && (wait is WWW w ? w.isDone : !(wait is WaitForSeconds) || Time.time >= until);

			// Resumes the routine; false once it has ended.
			public bool Step()
			{
				frame = Time.frameCount;
				try
				{
					if (!body.MoveNext()) return false;
				}
				catch (Exception e)
				{
					Debug.LogError(e.Message);
					return false;
				}
				wait = body.Current;
				if (wait is WaitForSeconds s) until = Time.time + s.seconds;
				return true;
			}
		}

		public static void Frame()
		{
			Time.frameCount++;
			Time.time += Time.deltaTime;
			MonoBehaviour[] behaviours = Active<MonoBehaviour>().ToArray();
			foreach (MonoBehaviour b in behaviours.Where(b => !b.started))
			{
				b.started = true;
				Send(b, "Start");
			}
			foreach (MonoBehaviour b in behaviours) Send(b, "Update");
			foreach (Routine r in routines.ToArray()) if (!r.owner || (r.Due && !r.Step())) routines.Remove(r);
			GUI.drawn.Clear();
			foreach (MonoBehaviour b in behaviours) Send(b, "OnGUI");
			foreach (Object o in pending.ToArray())
			{
				if (o is Component c)
				{
					c.gameObject.components.Remove(c);
					c.destroyed = true;
				}
				else if (o is GameObject g)
				{
					g.transform.parent = null;
					foreach (Transform t in g.transform.Tree().ToArray())
					{
						objects.Remove(t.gameObject);
						t.gameObject.destroyed = true;
						t.gameObject.components.ForEach(k => k.destroyed = true);
					}
				}
			}
			pending.Clear();
			Input.released = false;
		}

		// A tap at (x, y) in GUI coordinates, y down from the top, released in one frame.
		public static void Tap(float x, float y)
		{
			Input.mousePosition = new Vector3(x, Screen.height - y, 0);
			Input.released = true;
			Frame();
		}

		static void Send(MonoBehaviour b, string message)
		{
			if (!b) return;
			MethodInfo m = b.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			try
			{
				m?.Invoke(b, null);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogError(e.InnerException.Message);
			}
		}

		public static void Reset()
		{
			objects.Clear();
			routines.Clear();
			pending.Clear();
			GUI.drawn.Clear();
			WWW.Reset();
			Time.time = 0;
			Time.frameCount = 0;
			Input.released = false;
			Camera.main = null;
		}
	}
}
