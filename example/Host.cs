/*
 * Builds the scene the content code expects and drives it as a player would, then reports what
 * that scene shows. The constructor makes an image target with a PictureObjectPrefab (Title,
 * SubTitle, Picture, Thumb), a Video child and a WebView child, and a ContentManager object wired
 * to that target; it must run before Recognise and Step. Each step feeds the manager or the
 * tracker and then plays frames through Engine until downloads settle. Screenshot reads what those
 * frames left behind: the GUI draws of the last frame, the object tree, and the contacts and calls
 * the Activity recorded.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using AndroidSide;
using UnityEngine;
using Vuforia;

/// <summary>
/// The host's part: builds the scene Unity would load, recognises a target as cloud recognition would,
/// plays frames and the user's steps, and lists what the screen shows.
/// </summary>
public class Host
{
	public const string DeviceId = "356938035643809";
	public readonly ContentManager Manager;
	public readonly TrackableBehaviour Target;
	public readonly Activity Activity = new Activity();

	public Host(string serviceUrl)
	{
		// Must come first, because every GameObject constructor adds itself to Engine.objects;
		// this clears the previous scene, downloads, time and Camera.main.
		Engine.Reset();
		UnityPlayer.currentActivity = Activity;
		TelephonyManager.DeviceId = DeviceId;
		Screen.width = 1080;
		Screen.height = 1920;
		Screen.dpi = 480;
		Camera.main = new GameObject("Camera").AddComponent<Camera>();

		GameObject target = new GameObject("ImageTarget");
		Target = target.AddComponent<TrackableBehaviour>();
		GameObject picture = Child(target, "PictureObjectPrefab");
		// A tap hits this collider when it falls in x 140 to 939 and y 560 to 1359, so (540, 960)
		// lands inside and (100, 960) misses.
		picture.AddComponent<Collider>().screenArea = new Rect(140, 560, 800, 800);
		foreach (string name in new[] { "Title", "SubTitle", "Picture", "Thumb" })
		{
			GameObject part = Child(picture, name);
			part.AddComponent<Renderer>();
			if (name.Contains("Title")) part.AddComponent<TextMesh>();
		}
		picture.transform.Find("Picture").gameObject.tag = "TargetInformation";
		Child(target, "Video").AddComponent<Renderer>();
		Child(target, "WebView");

		GameObject managerObject = new GameObject("ContentManager");
		managerObject.AddComponent<AudioSource>();
		Manager = managerObject.AddComponent<ContentManager>();
		Manager.AnimationsManager = managerObject.AddComponent<AnimationsManager>();
		Manager.AugmentationObject = target;
		Manager.LoadingBackground = new Texture2D(256, 256) { name = "LoadingBackground" };
		Manager.LoadingSpinner = new Texture2D(128, 128) { name = "LoadingSpinner" };
		// Every public GUIStyle field gets a style named after itself, so a button line in
		// Screenshot shows which style drew it.
		foreach (FieldInfo f in typeof(ContentManager).GetFields().Where(f => f.FieldType == typeof(GUIStyle)))
			f.SetValue(Manager, new GUIStyle { name = f.Name });
		Manager.ChannelID = "1";
		Manager.ContentServiceUrl = serviceUrl;
		// This first frame sends Start to every behaviour before any recognition reaches the
		// manager.
		Engine.Frame();
	}

	static GameObject Child(GameObject parent, string name)
	{
		GameObject child = new GameObject(name);
		child.transform.parent = parent.transform;
		return child;
	}

	public void Recognise(string targetId)
	{
		Manager.TargetCreated(targetId);
		Settle();
	}

	/// <summary>
	/// Plays frames until two frames in a row start and end with no download in flight, so that what a
	/// finished download starts has run too; 10 s at most.
	/// </summary>
	public void Settle()
	{
		DateTime end = DateTime.Now.AddSeconds(10);
		for (int quiet = 0; quiet < 2 && DateTime.Now < end;)
		{
			bool loading = WWW.Loading;
			Engine.Frame();
			// Quiet counts frames that begin and end with no download. A download started during a
			// frame resets the count, so a second frame runs whatever that download's finish
			// triggers.
			quiet = loading || WWW.Loading ? 0 : quiet + 1;
			// The sleep happens only while a download was already running, which gives the
			// background GET time to finish.
			if (loading) Thread.Sleep(5);
		}
	}

	/// <summary>found, lost, tap X Y (GUI coordinates, y down from the top), wait SECONDS or scan TARGET_ID.</summary>
	public int Step(string[] words, int at)
	{
		// Returns the index of the next step: found and lost use one word, scan and wait use two,
		// and tap uses three.
		switch (words[at])
		{
			case "found":
			case "lost":
				Target.OnTrackerUpdate(words[at] == "found" ? TrackableBehaviour.Status.TRACKED : TrackableBehaviour.Status.NOT_FOUND);
				Settle();
				return at + 1;
			case "tap":
				// Engine.Tap flips y to screen coordinates and plays one frame with the release.
				Engine.Tap(Number(words[at + 1]), Number(words[at + 2]));
				Settle();
				return at + 3;
			case "scan":
				Recognise(words[at + 1]);
				return at + 2;
			case "wait":
				// Counts game time, not wall time, and does not wait for downloads. With 0.0625 s
				// a frame, "wait 1" plays 16 frames.
				float until = Time.time + Number(words[at + 1]);
				while (Time.time < until) Engine.Frame();
				return at + 2;
			default:
				throw new ArgumentException("unknown step: " + words[at]);
		}
	}

	/// <summary>
	/// Invariant culture, so "1.5" parses the same under any locale.
	/// </summary>
	static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

	public string Screenshot()
	{
		StringBuilder text = new StringBuilder("time " + Time.time + "s, rescan " + Manager.rescan + "\nscreen:\n");
		foreach (GUI.Drawn drawn in GUI.drawn) text.Append("  " + drawn + "\n");
		text.Append("scene:\n");
		// Only roots are walked, and Describe recurses into children. Destroyed objects and
		// unplaced bundle assets are not in Engine.objects, so they are not listed.
		foreach (GameObject root in Engine.objects.Where(o => o.transform.parent == null)) Describe(root.transform, "  ", text);
		foreach (Contact c in Activity.contacts)
			text.Append("contact " + c.name + ": phones " + string.Join(", ", c.phones) + "; emails " + string.Join(", ", c.emails)
				+ "; address " + string.Join(" | ", c.addresses) + "; photo " + (c.photo == null ? "none" : c.photo.Length + " bytes") + "\n");
		foreach (string number in Activity.calls) text.Append("called " + number + "\n");
		return text.ToString();
	}

	static void Describe(Transform t, string indent, StringBuilder text)
	{
		// Types that the component Describe does not match give null and are dropped, so a line
		// carries only renderer, collider, text, web view, audio or video parts.
		string parts = string.Join("", t.gameObject.GetComponents<Component>().Select(Describe).Where(s => s != null).Select(s => "; " + s));
		text.Append(indent + t.gameObject.name + " at " + t.localPosition + parts + "\n");
		for (int i = 0; i < t.childCount; i++) Describe(t.GetChild(i), indent + "  ", text);
	}

	static string Describe(Component c) => c switch
	{
		Renderer r => "renderer " + (r.enabled ? "on" : "off") + (r.material.mainTexture ? " " + r.material.mainTexture.name : ""),
		Collider k => "collider " + (k.enabled ? "on" : "off"),
		TextMesh m => "text \"" + m.text + "\"",
		UniWebView w => "web view " + w.url + " insets " + w.insets + (w.shown ? " shown" : "")
			+ (w.page == null ? " loading" : w.page.StartsWith("error") ? " " + w.page : " page " + w.page.Length + " chars"),
		AudioSource a => "audio " + (a.clip ? a.clip.name + " (" + a.clip.data.Length + " bytes)" : "no clip") + (a.isPlaying ? " playing" : " not playing"),
		VideoPlaybackBehaviour v => "video " + v.Path + " " + v.CurrentState + " at " + v.VideoPlayer.GetCurrentPosition() + "s",
		_ => null,
	};
}
