/*
 * Tests ContentManager by driving a Host against a local content service: each test recognises a
 * target id, feeds a script of space-separated steps (taps, waits, found, lost, scans), then
 * checks the scene, the recorded GUI draws, the service's request log and the device activity. The
 * service is started once, on a free loopback port, serving the data folder. The tests share
 * static state (GUI.drawn, ContentService.Requests, live scene objects), and the assembly
 * attribute runs them one at a time.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Vuforia;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each job through ContentManager as the example joins it, against the content service stand-in.</summary>
public class Jobs
{
	/// <summary>
	/// Served by the service and read by tests for expected bytes; the info-button theory also
	/// writes info.json into it.
	/// </summary>
	static readonly string Data = Path.Combine(AppContext.BaseDirectory, "data");
	/// <summary>
	/// Started once during static initialisation, so every test uses the same base URL and request
	/// log.
	/// </summary>
	static readonly string Service = StartService();
	/// <summary>
	/// A tap inside the close button, drawn at (1015, 5, 60, 60): 1015 ≤ 1040 ≤ 1075 and 5 ≤ 30 ≤
	/// 65.
	/// </summary>
	const string Close = "tap 1040 30";

	/// <summary>
	/// Binding port 0 lets the OS pick a free port; the listener is stopped before ContentService
	/// binds that port.
	/// </summary>
	static string StartService()
	{
		TcpListener free = new TcpListener(IPAddress.Loopback, 0);
		free.Start();
		int port = ((IPEndPoint)free.LocalEndpoint).Port;
		free.Stop();
		ContentService.Start(port, Data);
		return "http://127.0.0.1:" + port;
	}

	static Host Open(string targetId, string steps = "")
	{
		Host host = new Host(Service + "/svc/content.php");
		host.Recognise(targetId);
		return Run(host, steps);
	}

	static Host Run(Host host, string steps)
	{
		// RemoveEmptyEntries makes an empty script produce no words, so the loop does nothing, and
		// it also ignores doubled spaces.
		string[] words = steps.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		// Step returns the index of the next unread word, so one step may consume several words
		// (as "tap 540 900" does); Step must advance, or this loop never ends.
		for (int at = 0; at < words.Length;) at = host.Step(words, at);
		return host;
	}

	/// <summary>
	/// Walks the '/'-separated child names down from the augmentation object's transform, then
	/// takes component T from the last one.
	/// </summary>
	static T Part<T>(Host host, string path) =>
		path.Split('/').Aggregate(host.Manager.AugmentationObject.transform, (t, name) => t.Find(name)).GetComponent<T>();

	static T[] All<T>() => (T[])(object)UnityEngine.Object.FindObjectsOfType(typeof(T));
	/// <summary>
	/// Each draw as text, e.g. "button \"\" (1015, 5, 60, 60) btnClose".
	/// </summary>
	static string[] Screen() => GUI.drawn.Select(d => d.ToString()).ToArray();
	/// <summary>
	/// Matches the whole logged path, and the log spans all tests, so callers compare counts taken
	/// before and after.
	/// </summary>
	static int Requests(string path) => ContentService.Requests.Count(r => r == path);

	[Fact]
	public void StartHidesTheContentAndRequestsWithTheDeviceId()
	{
		Host host = new Host(Service + "/svc/content.php");
		// Before any recognition, every renderer under the augmentation object starts disabled.
		Assert.All(host.Manager.AugmentationObject.GetComponentsInChildren<Renderer>(), r => Assert.False(r.enabled));
		host.Recognise("html");
		Assert.Contains("/svc/content.php?t=html&c=1&p=android&i=" + Host.DeviceId, ContentService.Requests);
	}

	[Fact]
	public void ErrorReplyResetsEverythingAndSetsRescan()
	{
		Host host = Open("html", "scan unknown");
		Assert.True(host.Manager.rescan);
		Assert.Empty(GUI.drawn);
	}

	[Fact]
	public void HtmlShowsItsPageAndMovesBetweenPoses()
	{
		Host host = Open("html");
		UniWebView view = Part<UniWebView>(host, "WebView");
		Assert.Equal(Service + "/page.html", view.url);
		// A page shown on the target gets insets 70/10/70/10; the main-button page further down
		// gets 10/10/10/10.
		Assert.Equal("70/10/70/10", view.insets.ToString());
		Assert.True(view.shown);
		Assert.Contains("Content page", view.page);
		// Losing the target moves the web view under the camera, and finding it moves the view
		// back under the target.
		Run(host, "lost");
		Assert.Same(Camera.main.transform, view.transform.parent);
		Run(host, "found");
		Assert.Same(host.Manager.AugmentationObject.transform, view.transform.parent);
	}

	[Fact]
	public void CloseButtonResetsAndDestroysTheWebView()
	{
		Host host = Open("html", Close);
		Assert.True(host.Manager.rescan);
		Assert.Empty(GUI.drawn);
		Assert.Empty(All<UniWebView>());
	}

	[Fact]
	public void JSONParserReadsStringsAndListsAndMissingMembersEmpty()
	{
		// The numbers 0 and 222 come back as strings, a missing string member as "", and a missing
		// list as empty.
		TargetData data = new JSONParser().ParseString("{\"ErrorCode\":0,\"TargetTitle\":\"T\",\"Phones\":[\"111\",222]}");
		Assert.Equal("0", data.ErrorCode);
		Assert.Equal("T", data.TargetTitle);
		Assert.Equal(new object[] { "111", "222" }, data.Phones.ToArray());
		Assert.Equal("", data.TargetHtmlUrl);
		Assert.Empty(data.ButtonLink);
	}

	[Fact]
	public void ImageShowsItsPictureAndATapOpensItsLink()
	{
		Host host = new Host(Service + "/svc/content.php");
		// The target is created without a recognition step, and a tap before any found opens no
		// web view.
		host.Manager.TargetCreated("image");
		Run(host, "tap 540 900");
		Assert.Empty(All<UniWebView>());
		Renderer picture = Part<Renderer>(host, "PictureObjectPrefab/Picture");
		Assert.True(picture.enabled && Part<Collider>(host, "PictureObjectPrefab").enabled);
		Assert.Equal(400, picture.material.mainTexture.width);
		Assert.Equal("Spring sale", Part<TextMesh>(host, "PictureObjectPrefab/Title").text);
		Run(host, "lost");
		Assert.Same(Camera.main.transform, host.Manager.AugmentationObject.transform.parent);
		// Once found, a tap detaches the augmentation object and opens the page; closing it,
		// unlike the html close, leaves the picture shown and rescan false.
		Run(host, "found tap 540 900");
		Assert.Null(host.Manager.AugmentationObject.transform.parent);
		UniWebView view = Assert.Single(All<UniWebView>());
		Assert.Equal(Service + "/page.html 70/10/70/10", view.url + " " + view.insets);
		Assert.Equal("button \"\" (1015, 5, 60, 60) btnClose", Assert.Single(Screen()));
		Run(host, Close);
		Assert.Empty(All<UniWebView>());
		Assert.True(picture.enabled);
		Assert.False(host.Manager.rescan);
	}

	[Fact]
	public void AddressbookTapSavesTheContact()
	{
		Host host = Open("addressbook", "tap 540 900");
		Assert.Equal(Service + "/thumb.png", Part<Renderer>(host, "PictureObjectPrefab/Thumb").material.mainTexture.name);
		AndroidSide.Contact contact = Assert.Single(host.Activity.contacts);
		Assert.Equal("Jane Doe", contact.name);
		Assert.Equal(new[] { "111", "222" }, contact.phones);
		Assert.Equal(new[] { "a", "b", "c" }, contact.addresses);
		Assert.Equal(File.ReadAllBytes(Path.Combine(Data, "icon.png")), contact.photo);
		Assert.Contains("label \"Contact successfully saved\" (135, 720, 810, 160)", Screen());
	}

	[Fact]
	public void SavingWaitsForTheDialogAndThreeSecondsAfterItsOK()
	{
		// The second save tap, at 540 700, is ignored while the dialog is up.
		Host host = Open("addressbook", "tap 540 900 tap 540 700");
		Assert.Single(All<ErrorMsg>());
		// 2.5 seconds after OK, the dialog is gone but a tap is still ignored; after another 0.5,
		// for 3 seconds in all, it is taken and reports the existing contact.
		Run(host, "tap 540 950 wait 2.5 tap 540 700");
		Assert.Empty(All<ErrorMsg>());
		Run(host, "wait 0.5 tap 540 700");
		Assert.Contains("label \"Contact already exist\" (135, 720, 810, 160)", Screen());
		Assert.Single(host.Activity.contacts);
	}

	[Fact]
	public void SpinnerStaysWhileThePictureIsMissing()
	{
		Host host = Open("nopicture");
		// The increment runs "wait 1" after each check, so the spinner is checked at 0 and at 1
		// second.
		for (int i = 0; i < 2; i++, Run(host, "wait 1"))
		{
			Assert.Equal(new[] { "LoadingBackground", "LoadingSpinner" }, GUI.drawn.Select(d => d.texture.name));
			Assert.False(Part<Renderer>(host, "PictureObjectPrefab/Picture").enabled);
		}
	}

	[Fact]
	public void ThreeDModelIsAttachedShownAndHiddenAndItsBundleCached()
	{
		// Counted before the test, since earlier tests may already have requested the bundle.
		int before = Requests("/robot.bundle");
		Host host = Open("3d", "found");
		Transform model = host.Manager.transform.GetChild(0);
		Assert.Equal("Robot(Clone) (0, 0, 0) True", model.gameObject.name + " " + model.localPosition + " " + model.GetComponent<Renderer>().enabled);
		Run(host, "lost");
		Assert.False(model.GetComponent<Renderer>().enabled);
		Run(host, "found");
		Assert.True(model.GetComponent<Renderer>().enabled);
		Run(host, Close + " scan 3dnamed found");
		Assert.Equal("Chair(Clone)", host.Manager.transform.GetChild(0).gameObject.name);
		// The second "3d" load adds no request, so the bundle fetched first is reused.
		Run(host, Close + " scan 3d");
		Assert.Equal(before + 1, Requests("/robot.bundle"));
	}

	[Theory]
	[InlineData("3dmissing")]
	[InlineData("3dnobundle")]
	public void ThreeDAssetOrBundleMissingResetsAndSetsRescan(string targetId)
	{
		Host host = Open(targetId, "found");
		Assert.True(host.Manager.rescan);
		Assert.Empty(GUI.drawn);
		Assert.Equal(0, host.Manager.transform.childCount);
	}

	[Fact]
	public void VideoPlaysPausesOthersResumesAndStopsOnClose()
	{
		Host host = new Host(Service + "/svc/content.php");
		VideoPlaybackBehaviour other = new GameObject("Other").AddComponent<VideoPlaybackBehaviour>();
		other.init("other.mp4", true, null, null, null);
		// This other player is already playing, so the test can check that recognising the video
		// pauses it.
		other.VideoPlayer.Play(false, 0);
		host.Recognise("video");
		VideoPlaybackBehaviour video = Part<VideoPlaybackBehaviour>(host, "Video");
		Assert.Equal(Service + "/clip.mp4 PLAYING", video.Path + " " + video.CurrentState);
		Assert.Equal(Service + "/cover.png", Part<Renderer>(host, "Video").material.mainTexture.name);
		Assert.Equal(VideoPlayerHelper.MediaState.PAUSED, other.CurrentState);
		// Three seconds lost passes the two-second threshold, so the video pauses there and its
		// position freezes.
		Run(host, "lost wait 3");
		float paused = video.VideoPlayer.GetCurrentPosition();
		Run(host, "found");
		Assert.Equal(VideoPlayerHelper.MediaState.PLAYING, video.CurrentState);
		Assert.InRange(video.VideoPlayer.GetCurrentPosition(), paused, paused + 0.2f);
		Run(host, Close + " scan video2");
		Assert.Equal(VideoPlayerHelper.MediaState.STOPPED, video.CurrentState);
		video = Part<VideoPlaybackBehaviour>(host, "Video");
		Assert.Equal(Service + "/clip2.mp4 PLAYING", video.Path + " " + video.CurrentState);
	}

	[Fact]
	public void VideoPausesOnlyAfterTwoSecondsLost()
	{
		Host host = Open("video");
		VideoPlaybackBehaviour video = Part<VideoPlaybackBehaviour>(host, "Video");
		float lostAt = Time.time;
		host.Target.OnTrackerUpdate(TrackableBehaviour.Status.NOT_FOUND);
		while (Time.time < lostAt + 2) Engine.Frame();
		Assert.Equal(VideoPlayerHelper.MediaState.PLAYING, video.CurrentState);
		Engine.Frame();
		Engine.Frame();
		// Within two further frames past the threshold, it has paused.
		Assert.Equal(VideoPlayerHelper.MediaState.PAUSED, video.CurrentState);
	}

	[Fact]
	public void AudioPlaysPausesWhenLostAndClearsOnClose()
	{
		Host host = Open("audio");
		AudioSource audio = host.Manager.audio;
		Assert.Equal(File.ReadAllBytes(Path.Combine(Data, "sound.wav")), audio.clip.data);
		Assert.True(audio.isPlaying);
		Run(host, "lost");
		Assert.False(audio.isPlaying);
		Run(host, "found");
		Assert.True(audio.isPlaying);
		Run(host, Close);
		Assert.False(audio.isPlaying);
		Assert.Null(audio.clip);
	}

	[Fact]
	public void MainButtonsCallOpenOrDoNothing()
	{
		// The taps hit the four main buttons in order; only two of them call, giving the two
		// numbers in the calls list, and one web view opens.
		Host host = Open("button", "tap 540 550 tap 540 820 tap 540 1090 tap 540 1360");
		Assert.Equal(new[] {
			"texture " + Service + "/cover.png (5, 5, 1070, 535)",
			"button \"Call us\" (272, 488, 536, 135)",
			"button \"Our site\" (272, 758, 536, 135)",
			"button \"Coming soon\" (272, 1027, 536, 135)",
			"button \"Balance\" (272, 1297, 536, 135)" }, Screen().Take(5));
		Assert.Equal(new[] { "0123456789", "*100#" }, host.Activity.calls);
		UniWebView view = Assert.Single(All<UniWebView>());
		Assert.Equal(Service + "/page.html 10/10/10/10", view.url + " " + view.insets);
	}

	[Theory]
	[InlineData("\"\",\"\",\"x\",\"\"", "473 btnInfo3")]
	[InlineData("\"\",\"x\",\"\",\"x\"", "203 btnInfo2, 743 btnInfo4")]
	[InlineData("\"x\",\"\",\"x\",\"x\"", "203 btnInfo1, 473 btnInfo3, 743 btnInfo4")]
	[InlineData("\"x\",\"x\",\"x\",\"#21#\"", "108 btnInfo1, 351 btnInfo2, 594 btnInfo3, 837 btnInfo4")]
	public void InfoButtonsArePlacedByTheirCountInSlotOrder(string links, string placed)
	{
		string json = File.ReadAllText(Path.Combine(Data, "button.json"));
		// Cuts button.json at its "ButtonLink" member and closes the object after the new list, so
		// that member must exist and come last.
		json = json.Substring(0, json.IndexOf("\"ButtonLink\"")) + "\"ButtonLink\":[" + links + "]}";
		File.WriteAllText(Path.Combine(Data, "info.json"), json);
		// The tap at x 900 hits only the fourth slot of the four-button layout (837 to 972), which
		// is why "#21#" is called only in that case.
		Host host = Open("info", "tap 900 1800");
		// Info buttons are the draws in the row at y 1770 with width 135; x depends on how many
		// links are non-empty: one gives 473, two give 203 and 743, three give 203, 473 and 743,
		// and the style names keep their slot numbers.
		string[] buttons = GUI.drawn.Where(d => d.rect.y == 1770 && d.rect.width == 135).Select(d => d.rect.x + " " + d.style.name).ToArray();
		Assert.Equal(placed, string.Join(", ", buttons));
		Assert.Equal(links.Contains("#21#") ? new[] { "#21#" } : new string[0], host.Activity.calls);
	}
}
