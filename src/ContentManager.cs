/*
 * Loads and displays AR content for a Vuforia target. TargetCreated fetches JSON target data from
 * ContentServiceUrl, and the TargetType value picks one of several branches: a 3D asset bundle, an
 * image or address-book card, a video, an audio clip, an embedded web view, or a panel of link
 * buttons. Each branch has a pair of flags: mIsLoadingX is set while its download coroutine runs,
 * and mIsShowingX is set once the content is ready. OnGUI draws a spinner while any loading flag
 * is set, and buttons plus a close control while any showing flag is set. OnTrackableStateChanged
 * shows, plays, animates, hides or pauses whatever content is current. The close button, error
 * responses and Error3d all run TargetDeleted, HideObject and removeChild together and set rescan.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Vuforia;

[AddComponentMenu("Vuforia Extensions/Event Handlers/Content Manager")]
public class ContentManager : MonoBehaviour, ITrackableEventHandler
{	
	/// <summary>
	/// OnGUI reads this texture's width and height to centre it, so it must be assigned whenever a
	/// loading flag can become true. The same applies to LoadingBackground.
	/// </summary>
	public Texture LoadingSpinner = null;
	public Texture LoadingBackground = null;

	/// <summary>
	/// Start reads a TrackableBehaviour from this object. The loaders look up the children named
	/// "PictureObjectPrefab", "Video" and "WebView" on it, and HideObject disables every renderer
	/// and collider beneath it.
	/// </summary>
	public GameObject AugmentationObject;

	private WWW mJsonTargetInfo;
	/// <summary>
	/// Holds the parsed response for the current target. TargetDeleted sets it to null, and
	/// downloadImage checks for null so that a download finishing after a reset is discarded.
	/// </summary>
	private TargetData mTargetData;

	private TrackableBehaviour mTrackableBehaviour;

	/// <summary>
	/// Styles for the top-right close button and for the four link icons. btnInfo1 to btnInfo4 pair
	/// with buttonLink entries 0 to 3.
	/// </summary>
	public GUIStyle btnClose;
	public GUIStyle btnHome;
	public GUIStyle btnInfo1;
	public GUIStyle btnInfo2;
	public GUIStyle btnInfo3;
	public GUIStyle btnInfo4;
	/// <summary>
	/// OnGUI sets each of these four flags when the matching buttonLink entry is non-empty. Only
	/// TargetDeleted clears them, so once set they stay set for the current target.
	/// </summary>
	bool buttonInfo1Show = false;
	bool buttonInfo2Show = false;
	bool buttonInfo3Show = false;
	bool buttonInfo4Show = false;

	string targetId;
	/// <summary>
	/// Start replaces this default with GetTheDeviceID. LoadJSONTargetData sends the value as the
	/// "i" query parameter.
	/// </summary>
	string imei = "000000000000000";
	/// <summary>
	/// Reused as the out parameter for every tap raycast in Update.
	/// </summary>
	RaycastHit mHit = new RaycastHit();

	private bool mIsShowingMenu = false;


	public bool targetLost = false;
	/// <summary>
	/// Set to true whenever content is torn down after a close or an error response. TargetCreated
	/// resets it to false.
	/// </summary>
	public bool rescan = false;
	private bool mIsLoadingTargetData = false;

	// TARGET IMAGE PROPERTIES
	private bool mIsShowingTargetImage = false;
	private bool mIsLoadingTargetImage = false;
	/// <summary>
	/// Animates the image and html augmentations: PlayAnimationTo3D runs when tracking is found and
	/// PlayAnimationTo2D when it is lost.
	/// </summary>
	public AnimationsManager AnimationsManager;
	private WWW mPictureTarget;
	/// <summary>
	/// Fills the picture prefab under AugmentationObject with title, subtitle and thumbnail. Its
	/// mode argument is 1 for addressbook and 0 for image.
	/// </summary>
	private PictureDataParser mPicParser;
	private GameObject imageObject;

	private WWW mIconTarget;
	/// <summary>
	/// Raw bytes of the contact icon, passed to the Android addContact call. It stays null until
	/// loadAddressBookPicture completes.
	/// </summary>
	private byte[] photo;

	/// <summary>
	/// Blocks repeated contact saves. It is set when the result message appears and cleared by
	/// ResetBoolean three seconds after CloseMessage runs.
	/// </summary>
	private bool showingMessage = false;

	// TARGET 3D PROPERTIES
	private bool mIsShowingTarget3D = false;
	private bool mIsLoadingTarget3D = false;
	/// <summary>
	/// Instantiated from the downloaded asset bundle. It is reparented under this transform the
	/// first time tracking is found, and removeChild destroys it.
	/// </summary>
	private GameObject mBundleInstance = null;
	/// <summary>
	/// Guards the one-time reparenting in OnTrackableStateChanged. TargetDeleted clears it, so the
	/// next bundle is attached again.
	/// </summary>
	private bool mAttached = false;
	
	// TARGET VIDEO PROPERTIES
	private bool					mIsShowingTargetVideo = false;
	private bool					mIsLoadingTargetVideo = false;
	/// <summary>
	/// The "Video" child of AugmentationObject. A VideoPlaybackBehaviour is added to it per video
	/// target and removed by the close button.
	/// </summary>
	private GameObject				videoObject = null;

	// TARGET AUDIO PROPERTIES
	private bool mIsShowingTargetAudio = false;
	private bool mIsLoadingTargetAudio = false;
	private WWW mAudio;
	private AudioClip mAudioClip;

	/// <summary>
	/// Sent as the "c" query parameter of each content request.
	/// </summary>
	public string ChannelID;
	/// <summary>
	/// Base address of the content request; LoadJSONTargetData appends the query string.
	/// </summary>
	public string ContentServiceUrl = "https://ar.contentservice.example/svc/content.php";

	// TARGET HTML PROPERTIES
	private GameObject				htmlObject = null;
	private bool mIsShowingTargetHtml = false;
	/// <summary>
	/// Holds the most recently created web view. For html targets it is a component on htmlObject;
	/// for image taps and link buttons it sits on a separate "WebViewObject". The close handlers
	/// rely on this difference to decide what to destroy.
	/// </summary>
	private UniWebView              _webView;
	/// <summary>
	/// True while a full-screen web view opened by tapping an image target is up. In that state
	/// OnGUI draws only a close button that dismisses the view.
	/// </summary>
	bool showingHtml = false;

	/// <summary>
	/// Together with the next two fields, drives the delayed video pause. ShowVideo sets found and
	/// clears lost, HideVideo sets lost and zeroes the timer, and Update pauses playback once the
	/// timer passes 2 seconds.
	/// </summary>
	private bool mHasBeenFound;
	private bool mLostTracking;
	private float mSecondsSinceLost;
	
	private VideoCover cVideo;
	private Texture2D buttonTexture;
	/// <summary>
	/// Per-button lists copied from the target data for "button" targets. OnGUI indexes 0 to 3 of
	/// buttonMain, buttonMainTitle and buttonLink, so each must hold at least four entries.
	/// </summary>
	ArrayList buttonMain; 
	ArrayList buttonMainTitle; 
	ArrayList buttonLink; 
	ArrayList buttonMainIcon; 
	ArrayList buttonLinkIcon; 

	/// <summary>
	/// Shared style for the four text buttons of a button target: pressed-capture background, white
	/// centred text.
	/// </summary>
	private GUIStyle mOKButtonBgStyle = null;

	private bool mIsShowingTargetButton = false;
	private bool mIsLoadingTargetButton = false;
	
	/// <summary>
	/// Layout values computed once in Start from the screen size, so they are not recomputed if the
	/// screen size changes later.
	/// </summary>
	private int button_width = 0;
	private int gap = 0;
	private int available_height = 0;
	#region UNTIY_MONOBEHAVIOUR_METHODS
	
	/// <summary>
	/// Registers for tracking events, builds the button style, computes the layout, hides all
	/// augmentation and reads the device id. The order matters: HideObject needs AugmentationObject
	/// to be assigned, and the id must be known before TargetCreated builds a request.
	/// </summary>
	void Start()
	{
		mTrackableBehaviour = AugmentationObject.transform.GetComponent<TrackableBehaviour>();
		if (mTrackableBehaviour)
		{
			mTrackableBehaviour.RegisterTrackableEventHandler(this);
		}
		
		mOKButtonBgStyle = new GUIStyle();
		// The resource paths are loaded by name from a Resources folder; if an asset is missing,
		// the "as" cast leaves the field null.
		mOKButtonBgStyle.normal.background = Resources.Load("UserInterface/capture_button_pressed_XHigh_") as Texture2D;
		mOKButtonBgStyle.font = Resources.Load("SourceSansPro-Regular_big_xhdpi") as Font;
		// The branches below replace the font set just above. Screens above 260 dpi get the large
		// font, everything else the regular one; for example, 320 dpi and 280 dpi both choose the
		// large font.
		if(Screen.dpi > 300) {
			mOKButtonBgStyle.font = Resources.Load("SourceSansPro-Regular_big_xhdpi") as Font;
		} else if(Screen.dpi > 260) {
			mOKButtonBgStyle.font = Resources.Load("SourceSansPro-Regular_big_xhdpi") as Font;
		} else {
			mOKButtonBgStyle.font = Resources.Load("SourceSansPro-Regular") as Font;
		}
		mOKButtonBgStyle.normal.textColor = Color.white;
		mOKButtonBgStyle.alignment = TextAnchor.MiddleCenter;
		

		
		// Four icon buttons share the bottom row with five equal gaps. For a 1080-wide screen:
		// button_width = 135 and gap = (1080 - 540) / 5 = 108.
		button_width = Screen.width/8;
		gap =  (Screen.width - (button_width*4))/5;
		// The gap works out to about a tenth of the width, so this floor only applies on screens
		// narrower than about 100 pixels. For example, width 80 gives a computed gap of 8, raised
		// to 10.
		if(gap < 10) {
			gap = 10;
		}
		// For example, a 1920-high screen with button_width 135 gives 1920 - 135 - 160 = 1625.
		available_height = Screen.height - button_width - (button_width+25);
		
		
		
		// Starts with everything under AugmentationObject invisible and non-colliding until
		// content has been loaded.
		HideObject();
		imei = GetTheDeviceID();
	}
	
	/// <summary>
	/// Handles taps on image and address-book cards, and counts down the delayed pause for video
	/// targets.
	/// </summary>
	void Update ()
	{
		if(mIsShowingTargetImage) {
			
			
			// For "image" targets, a tap whose hit collider has a child tagged "TargetInformation"
			// opens TargetLinkUrl in a web view. Any other type that reaches this point
			// (address-book cards) saves a contact instead.
			if(mTargetData.TargetType.Equals("image")) {
				if (Input.GetMouseButtonUp(0)) {
					// Casts up to 1000 units from the main camera through the pointer position
					// reported on the frame the button or touch is released.
					Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
					if (Physics.Raycast (ray, out mHit, 1000)) {
						if(checkHit(mHit,"TargetInformation")) {
							showingHtml = true;
							_webView = new GameObject("WebViewObject").AddComponent<UniWebView>();
							_webView.insets = new UniWebViewEdgeInsets(70, 10, 70, 10);
							_webView.url = mTargetData.TargetLinkUrl;
							_webView.Load();
							_webView.Show();
						}
					}
				}
			} else {
				// Only one save can run per message cycle; showingMessage stays true until three
				// seconds after the message closes.
				if(!showingMessage) {
					if (Input.GetMouseButtonUp(0)) {
						Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
						if (Physics.Raycast (ray, out mHit, 1000)) {
							if(checkHit(mHit,"TargetInformation")) {
								AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
								AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
								// Joins the list with '#'. For example, ["111", "222"] becomes
								// "111#222", and an empty list gives an empty string. The same
								// scheme is used for emails.
								string phones = string.Empty;
								for(var j=0;j<mTargetData.Phones.Count;j++) {
									string phone = (string) mTargetData.Phones[j];
									phones += phone;
									if(j < mTargetData.Phones.Count-1) {
										phones += "#";
									}
								}
								string emails = string.Empty;
								for(var j=0;j<mTargetData.Emails.Count;j++) {
									string email = (string) mTargetData.Emails[j];
									emails += email;
									if(j < mTargetData.Emails.Count-1) {
										emails += "#";
									}
								}
								// Always sends three '#'-separated address parts, even when some
								// are empty, so the receiving side can split them by position.
								string addresses = mTargetData.Address1+"#"+mTargetData.Address2+"#"+mTargetData.Address3;
								// Calls a Java method named addContact on the current activity.
								// photo is passed as it is, which means it may still be null if
								// the icon download has not finished.
								bool ret = jo.Call<bool>("addContact", mTargetData.TargetTitle, phones, emails, addresses, photo);
								// Either result opens a message whose close callback re-enables
								// saving after a delay.
								if(ret) {
									showingMessage = true;
									ErrorMsg.New("Save Contact","Contact successfully saved",CloseMessage);
								} else { 
									showingMessage = true;
									ErrorMsg.New("Save Contact","Contact already exist",CloseMessage);
								}
							}
						}
					} 
				}
			}
		}
		
		//increment time since lost
		if (mIsShowingTargetVideo && mHasBeenFound && mLostTracking) {
			// The check happens before the increment, so the pause fires on the first frame after
			// more than 2 seconds have accumulated. Clearing mLostTracking makes it fire only once
			// per loss.
			if(mSecondsSinceLost > 2.0f) {
				
				VideoPlaybackBehaviour vpb = videoObject.GetComponent("VideoPlaybackBehaviour") as VideoPlaybackBehaviour;
				if (vpb != null && vpb.CurrentState == VideoPlayerHelper.MediaState.PLAYING)
				{
					vpb.VideoPlayer.Pause();
				}
				mLostTracking = false;
			}
			
			// Accumulates real frame time only while a video target is shown, has been found once,
			// and tracking is currently lost.
			mSecondsSinceLost += Time.deltaTime;
		}
	}
	
	/// <summary>
	/// Runs immediate-mode GUI every GUI event. It draws the loading overlay, then the content
	/// controls. Button clicks are detected here rather than in Update.
	/// </summary>
	void OnGUI()
	{
		if(
			mIsLoadingTargetData 
			|| mIsLoadingTarget3D 
			|| mIsLoadingTargetImage 
			|| mIsLoadingTargetVideo 
			|| mIsLoadingTargetAudio 
			|| mIsLoadingTargetButton
		) {	
			// Background and spinner are both centred on the screen using their own pixel sizes.
			Rect loadingPlace = new Rect((Screen.width / 2f) - (LoadingBackground.width / 2f), (Screen.height / 2f) - (LoadingBackground.height / 2f), LoadingBackground.width, LoadingBackground.height);
			GUI.DrawTexture(loadingPlace, LoadingBackground);
	
			Matrix4x4 saveMatrix = GUI.matrix;
			// Rotates 4 degrees per rendered frame, so one full turn takes 90 frames.
			float degree = Time.frameCount * 4;
			Rect loadingSpinner = new Rect((Screen.width / 2f) - (LoadingSpinner.width / 2f), (Screen.height / 2f) - (LoadingSpinner.height / 2f), LoadingSpinner.width, LoadingSpinner.height);
			GUIUtility.RotateAroundPivot(degree, loadingSpinner.center);
			GUI.DrawTexture(loadingSpinner, LoadingSpinner);
			// Restores the matrix so that later controls are not drawn rotated.
			GUI.matrix = saveMatrix;
		}
		
		if(mIsShowingTargetImage || mIsShowingTarget3D || mIsShowingTargetVideo || mIsShowingTargetAudio || mIsShowingTargetHtml || mIsShowingTargetButton) {
			// While a tap-opened web view is up, only its close button is drawn (else branch
			// below).
			if(!showingHtml) {
				if(mIsShowingTargetButton) {
					if(buttonTexture != null) {
						// Scales the cover to the screen width minus 10 px while keeping its
						// aspect ratio. For example, width 1080 and a 500x250 texture give (1070 *
						// 250) / 500 = 535.
						int theight = (Screen.width-10)*buttonTexture.height/buttonTexture.width;
						// For example, a 1920-high screen with button_width 135 gives imgy = 1920
						// - 540 = 1380.
						int imgy = Screen.height - (button_width*4);
						GUI.DrawTexture(new Rect(5, 5, Screen.width-10 , theight), buttonTexture);
						
						// The four text buttons are half the screen wide and centred. They are
						// placed around base = 2 * bw + imgy / 2 at offsets -bw/2 - 3bw, -bw/2 -
						// bw, +bw/2 and +bw/2 + 2bw. With bw 135 and imgy 1380, base is 960 and
						// the tops fall at 488, 758, 1027 and 1297.
						if (GUI.Button(new Rect((Screen.width/4)+2,((button_width*2)+imgy/2)-(button_width/2)-(button_width*3) , (Screen.width/2)-4 , button_width), (string) buttonMainTitle[0], mOKButtonBgStyle)) {
							string url = (string) buttonMain[0];
							// The values "null" or "Null" count as no link. A value starting with
							// 0, # or * is handed to the activity's Java "call" method; anything
							// else opens in a web view with 10 px insets. Every link and icon
							// button below uses the same dispatch.
							if(url != null && !url.Equals("null") && !url.Equals("Null")) {
								if(url.StartsWith("0") || url.StartsWith("#") || url.StartsWith("*")) {
									AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
									AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
									jo.Call<bool>("call", url);
								} else {
									_webView = new GameObject("WebViewObject").AddComponent<UniWebView>();
									_webView.insets = new UniWebViewEdgeInsets(10, 10, 10, 10);
									_webView.url = url;
									_webView.Load();
									_webView.Show();
								}
							}
						}
						if (GUI.Button(new Rect((Screen.width/4)+2,((button_width*2)+imgy/2)-(button_width/2)-button_width , (Screen.width/2)-4 , button_width), (string) buttonMainTitle[1], mOKButtonBgStyle)) {
							string url = (string) buttonMain[1];
							if(url != null && !url.Equals("null") && !url.Equals("Null")) {
								if(url.StartsWith("0") || url.StartsWith("#") || url.StartsWith("*")) {
									AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
									AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
									jo.Call<bool>("call", url);
								} else {
									_webView = new GameObject("WebViewObject").AddComponent<UniWebView>();
									_webView.insets = new UniWebViewEdgeInsets(10, 10, 10, 10);
									_webView.url = url;
									_webView.Load();
									_webView.Show();
								}
							}
						}
						if (GUI.Button(new Rect((Screen.width/4)+2,((button_width*2)+imgy/2)+button_width/2 , (Screen.width/2)-4 , button_width), (string) buttonMainTitle[2], mOKButtonBgStyle)) {
							string url = (string) buttonMain[2];
							if(url != null && !url.Equals("null") && !url.Equals("Null")) {
								if(url.StartsWith("0") || url.StartsWith("#") || url.StartsWith("*")) {
									AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
									AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
									jo.Call<bool>("call", url);
								} else {
									_webView = new GameObject("WebViewObject").AddComponent<UniWebView>();
									_webView.insets = new UniWebViewEdgeInsets(10, 10, 10, 10);
									_webView.url = url;
									_webView.Load();
									_webView.Show();
								}
							}
						}
						if (GUI.Button(new Rect((Screen.width/4)+2,((button_width*2)+imgy/2)+button_width/2+(button_width*2) , (Screen.width/2)-4 , button_width), (string) buttonMainTitle[3], mOKButtonBgStyle)) {
							string url = (string) buttonMain[3];
							if(url != null && !url.Equals("null") && !url.Equals("Null")) {
								if(url.StartsWith("0") || url.StartsWith("#") || url.StartsWith("*")) {
									AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
									AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
									jo.Call<bool>("call", url);
								} else {
									_webView = new GameObject("WebViewObject").AddComponent<UniWebView>();
									_webView.insets = new UniWebViewEdgeInsets(10, 10, 10, 10);
									_webView.url = url;
									_webView.Load();
									_webView.Show();
								}
							}
						}
					}
					
					// Counts the non-empty link entries and latches the matching show flags. The
					// count picks one of four bottom-row layouts; with no links, no icon row is
					// drawn.
					int count = 0;
					string link1 = (string) buttonLink[0];
					if(link1.Length > 0) {
						buttonInfo1Show = true;
						count++;
					}
					string link2 = (string) buttonLink[1];
					if(link2.Length > 0) {
						buttonInfo2Show = true;
						count++;
					}
					string link3 = (string) buttonLink[2];
					if(link3.Length > 0) {
						buttonInfo3Show = true;
						count++;
					}
					string link4 = (string) buttonLink[3];
					if(link4.Length > 0) {
						buttonInfo4Show = true;
						count++;
					}
					
					// A single link is drawn as one centred icon, using the style that belongs to
					// the first flagged link.
					if(count == 1) {
						string theUrl = null;
						GUIStyle theStyle = null;
						
						if(buttonInfo1Show) {
							theUrl = link1;
							theStyle = btnInfo1;
						} else if(buttonInfo2Show) {
							theUrl = link2;
							theStyle = btnInfo2;
						} else if(buttonInfo3Show) {
							theUrl = link3;
							theStyle = btnInfo3;
						} else if(buttonInfo4Show) {
							theUrl = link4;
							theStyle = btnInfo4;
						}
						
						if (GUI.Button(new Rect(Screen.width/2-(button_width/2), Screen.height-(button_width+15),  button_width, button_width), string.Empty, theStyle)) {
							if(theUrl != null && !theUrl.Equals("null") && !theUrl.Equals("Null")) {
								if(theUrl.StartsWith("0") || theUrl.StartsWith("#") || theUrl.StartsWith("*")) {
									AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
									AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
									jo.Call<bool>("call", theUrl);
								} else {
									_webView = new GameObject("WebViewObject").AddComponent<UniWebView>();
									_webView.insets = new UniWebViewEdgeInsets(10, 10, 10, 10);
									_webView.url = theUrl;
									_webView.Load();
									_webView.Show();
								}
							}
						}
					} else if(count == 2) {
						// Fills the first and second slots from the flagged links in index order.
						// The slots are centred at one quarter and three quarters of the screen
						// width.
						bool first = false;
						bool second = false;
						
						GUIStyle firstStyle = null;
						GUIStyle secondStyle = null;
						string firstUrl = null;
						string secondUrl = null;
						
						if(buttonInfo1Show) {
							firstStyle = btnInfo1;
							firstUrl = link1;
							first = true;
						}
						if(buttonInfo2Show) {
							if(first) {
								secondUrl = link2;
								second = true;
								secondStyle = btnInfo2;
							} else {
								firstStyle = btnInfo2;
								firstUrl = link2;
								first = true;
							}
						}
						if(buttonInfo3Show) {
							if(first && !second) {
								secondUrl = link3;
								second = true;
								secondStyle = btnInfo3;
							} else {
								firstStyle = btnInfo3;
								firstUrl = link3;
								first = true;
							}
						}					
						if(buttonInfo4Show) {
							if(first && !second) {
								secondUrl = link4;
								second = true;
								secondStyle = btnInfo4;
							} else {
								firstStyle = btnInfo4;
								firstUrl = link4;
								first = true;
							}
						}
						
						if (GUI.Button(new Rect((Screen.width/4)-(button_width/2),  Screen.height-(button_width+15),  button_width, button_width), string.Empty, firstStyle)) {
							if(firstUrl != null && !firstUrl.Equals("null") && !firstUrl.Equals("Null")) {
								if(firstUrl.StartsWith("0") || firstUrl.StartsWith("#") || firstUrl.StartsWith("*")) {
									AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
									AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
									jo.Call<bool>("call", firstUrl);
								} else {
									_webView = new GameObject("WebViewObject").AddComponent<UniWebView>();
									_webView.insets = new UniWebViewEdgeInsets(10, 10, 10, 10);
									_webView.url = firstUrl;
									_webView.Load();
									_webView.Show();
								}
							}
						}
						if (GUI.Button(new Rect(((Screen.width/4)*3)-(button_width/2),  Screen.height-(button_width+15),  button_width, button_width), string.Empty, secondStyle)) {
							if(secondUrl != null && !secondUrl.Equals("null") && !secondUrl.Equals("Null")) {
								if(secondUrl.StartsWith("0") || secondUrl.StartsWith("#") || secondUrl.StartsWith("*")) {
									AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
									AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
									jo.Call<bool>("call", secondUrl);
								} else {
									_webView = new GameObject("WebViewObject").AddComponent<UniWebView>();
									_webView.insets = new UniWebViewEdgeInsets(10, 10, 10, 10);
									_webView.url = secondUrl;
									_webView.Load();
									_webView.Show();
								}
							}
						}
					} else if(count == 3) {
						// Three icons are centred at one, two and three quarters of the width. For
						// example, width 1080 gives centres at 270, 540 and 810.
						int equal = Screen.width/4;
						
						bool first = false;
						bool second = false;
						bool third = false;
						
						GUIStyle firstStyle = null;
						GUIStyle secondStyle = null;
						GUIStyle thirdStyle = null;
						string firstUrl = null;
						string secondUrl = null;
						string thirdUrl = null;
						
						if(buttonInfo1Show) {
							firstStyle = btnInfo1;
							firstUrl = link1;
							first = true;
						}
						if(buttonInfo2Show) {
							if(first) {
								secondUrl = link2;
								second = true;
								secondStyle = btnInfo2;
							} else {
								firstStyle = btnInfo2;
								firstUrl = link2;
								first = true;
							}
						}
						if(buttonInfo3Show) {
							if(second) {
								thirdUrl = link3;
								third = true;
								thirdStyle = btnInfo3;
							} else {
								secondStyle = btnInfo3;
								secondUrl = link3;
								second = true;
							}
						}					
						// Link 4 only takes the third slot if links 1 to 3 have not already filled
						// it.
						if(buttonInfo4Show && !third) {
							thirdUrl = link4;
							third = true;
							thirdStyle = btnInfo4;
						}
						
						if (GUI.Button(new Rect(equal-(button_width/2),  Screen.height-(button_width+15),  button_width, button_width), string.Empty, firstStyle)) {
							
							if(firstUrl != null && !firstUrl.Equals("null") && !firstUrl.Equals("Null")) {
								if(firstUrl.StartsWith("0") || firstUrl.StartsWith("#") || firstUrl.StartsWith("*")) {
									AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
									AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
									jo.Call<bool>("call", firstUrl);
								} else {
									_webView = new GameObject("WebViewObject").AddComponent<UniWebView>();
									_webView.insets = new UniWebViewEdgeInsets(10, 10, 10, 10);
									_webView.url = firstUrl;
									_webView.Load();
									_webView.Show();
								}
							}
						}
						
						if (GUI.Button(new Rect((equal*2)-(button_width/2),  Screen.height-(button_width+15),  button_width, button_width), string.Empty, secondStyle)) {
							if(secondUrl != null && !secondUrl.Equals("null") && !secondUrl.Equals("Null")) {
								if(secondUrl.StartsWith("0") || secondUrl.StartsWith("#") || secondUrl.StartsWith("*")) {
									AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
									AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
									jo.Call<bool>("call", secondUrl);
								} else {
									_webView = new GameObject("WebViewObject").AddComponent<UniWebView>();
									_webView.insets = new UniWebViewEdgeInsets(10, 10, 10, 10);
									_webView.url = secondUrl;
									_webView.Load();
									_webView.Show();
								}
							}
						}
						
						if (GUI.Button(new Rect((equal*3)-(button_width/2),  Screen.height-(button_width+15),  button_width, button_width), string.Empty, thirdStyle)) {
							if(thirdUrl != null && !thirdUrl.Equals("null") && !thirdUrl.Equals("Null")) {
								if(thirdUrl.StartsWith("0") || thirdUrl.StartsWith("#") || thirdUrl.StartsWith("*")) {
									AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
									AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
									jo.Call<bool>("call", thirdUrl);
								} else {
									_webView = new GameObject("WebViewObject").AddComponent<UniWebView>();
									_webView.insets = new UniWebViewEdgeInsets(10, 10, 10, 10);
									_webView.url = thirdUrl;
									_webView.Load();
									_webView.Show();
								}
							}
						}
					} else if(count == 4) {
						
						// Four icons use the gap computed in Start. For width 1080 (gap 108,
						// button 135), the left edges are 108, 351, 594 and 837, which leaves a
						// 108 px right margin.
						if (GUI.Button(new Rect(gap,  Screen.height-(button_width+15),  button_width, button_width), string.Empty, btnInfo1)) {
							
							string url = (string) buttonLink[0];
							if(url != null && !url.Equals("null") && !url.Equals("Null")) {
								if(url.StartsWith("0") || url.StartsWith("#") || url.StartsWith("*")) {
									AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
									AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
									jo.Call<bool>("call", url);
								} else {
									_webView = new GameObject("WebViewObject").AddComponent<UniWebView>();
									_webView.insets = new UniWebViewEdgeInsets(10, 10, 10, 10);
									_webView.url = url;
									_webView.Load();
									_webView.Show();
								}
							}
						}
						if (GUI.Button(new Rect(gap*2+button_width,  Screen.height-(button_width+15),  button_width, button_width), string.Empty, btnInfo2)) {
							string url = (string) buttonLink[1];
							if(url != null && !url.Equals("null") && !url.Equals("Null")) {
								if(url.StartsWith("0") || url.StartsWith("#") || url.StartsWith("*")) {
									AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
									AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
									jo.Call<bool>("call", url);
								} else {
									_webView = new GameObject("WebViewObject").AddComponent<UniWebView>();
									_webView.insets = new UniWebViewEdgeInsets(10, 10, 10, 10);
									_webView.url = url;
									_webView.Load();
									_webView.Show();
								}
							}
						}
						if (GUI.Button(new Rect((gap*3)+(button_width*2),  Screen.height-(button_width+15),  button_width, button_width), string.Empty, btnInfo3)) {
							string url = (string) buttonLink[2];
							if(url != null && !url.Equals("null") && !url.Equals("Null")) {
								if(url.StartsWith("0") || url.StartsWith("#") || url.StartsWith("*")) {
									AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
									AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
									jo.Call<bool>("call", url);
								} else {
									_webView = new GameObject("WebViewObject").AddComponent<UniWebView>();
									_webView.insets = new UniWebViewEdgeInsets(10, 10, 10, 10);
									_webView.url = url;
									_webView.Load();
									_webView.Show();
								}
							}
						}
						if (GUI.Button(new Rect((gap*4)+(button_width*3),  Screen.height-(button_width+15),  button_width, button_width), string.Empty, btnInfo4)) {
							string url = (string) buttonLink[3];
							if(url != null && !url.Equals("null") && !url.Equals("Null")) {
								if(url.StartsWith("0") || url.StartsWith("#") || url.StartsWith("*")) {
									AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
									AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
									jo.Call<bool>("call", url);
								} else {
									_webView = new GameObject("WebViewObject").AddComponent<UniWebView>();
									_webView.insets = new UniWebViewEdgeInsets(10, 10, 10, 10);
									_webView.url = url;
									_webView.Load();
									_webView.Show();
								}
							}
						}
					}
					
				}
				
				// The close button resets everything: it clears state, hides and destroys the 3D
				// instance, stops and removes the video component, pauses and clears audio, and
				// disposes of the web view.
				if (GUI.Button(new Rect(Screen.width-65, 5, 60, 60), string.Empty, btnClose)) {
					rescan = true;
					TargetDeleted();
					HideObject();
					removeChild();
					if(videoObject != null) {
						VideoPlaybackBehaviour vpb = videoObject.GetComponent("VideoPlaybackBehaviour") as VideoPlaybackBehaviour;
						if (vpb != null && vpb.CurrentState == VideoPlayerHelper.MediaState.PLAYING)
						{
							vpb.VideoPlayer.Stop();
						}
						// Removing the component lets the next video target add a fresh
						// VideoPlaybackBehaviour in LoadJSONTargetData.
						Destroy(videoObject.GetComponent("VideoPlaybackBehaviour") );
					}
					if(this.audio != null) {
						this.audio.Pause();
						this.audio.clip = null;
					}
					
					if(_webView != null) {
						// For html targets the web view is a component on the WebView child, so
						// only the component is destroyed and the child stays in place for later
						// targets. Otherwise the standalone web view object is destroyed.
						if(_webView.gameObject == htmlObject) {
							Destroy (_webView);
						} else {
							Destroy (_webView.gameObject);
						}
					}
				}
			} else {
				if (GUI.Button(new Rect(Screen.width-65, 5, 60, 60), string.Empty, btnClose)) {
					if(_webView != null) {
						// Dismisses the tap-opened web view and returns OnGUI to the normal
						// content controls.
						showingHtml = false;
						Destroy (_webView.gameObject);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Entry point for a newly recognised target id. It clears rescan and starts the asynchronous
	/// fetch, which sets its own loading flag.
	/// </summary>
	public void TargetCreated(string _targetID)
	{
		mIsLoadingTargetData = false;
		rescan = false;
			
		StartCoroutine(LoadJSONTargetData(_targetID));
	}
	
	/// <summary>
	/// Clears every loading and showing flag, the attach guard, the target data and the latched
	/// link flags. It does not hide or destroy objects; callers pair it with HideObject and
	/// removeChild.
	/// </summary>
	public void TargetDeleted()
	{
		// Remove showing animation data
		mIsLoadingTargetData = false;
		mIsLoadingTargetImage = false;
		mIsLoadingTarget3D = false;
		mIsLoadingTargetButton = false;
		mIsLoadingTargetVideo = false;
		mIsLoadingTargetAudio = false;
		
		mIsShowingTargetHtml = false;
		mIsShowingTargetButton = false;
    	mIsShowingTargetImage = false;
		mIsShowingTarget3D = false;
		mIsShowingTargetVideo = false;
		mIsShowingTargetAudio = false;
		mAttached = false;
		
		mTargetData = null;
		
		buttonInfo1Show = false;
		buttonInfo2Show = false;
		buttonInfo3Show = false;
		buttonInfo4Show = false;
	}
	#endregion // UNTIY_MONOBEHAVIOUR_METHODS
	
	#region PUBLIC_METHODS
	
	/// <summary>
	/// Treats DETECTED, TRACKED and EXTENDED_TRACKED as found and any other status as lost. Because
	/// the checks form an else-if chain, only the first showing flag in the order 3D, image, video,
	/// audio, html is acted on. Button targets are not handled here and are drawn by OnGUI
	/// regardless of tracking.
	/// </summary>
	public void OnTrackableStateChanged(
	                                    TrackableBehaviour.Status previousStatus, 
	                                    TrackableBehaviour.Status newStatus)
	{
		if (newStatus == TrackableBehaviour.Status.DETECTED ||
		    newStatus == TrackableBehaviour.Status.TRACKED ||
		    newStatus == TrackableBehaviour.Status.EXTENDED_TRACKED)
		{
			if(mIsShowingTarget3D) {
				// Parents the 3D instance under this object at zero local position the first time
				// tracking is found after loading.
				if (!mAttached && mBundleInstance) {
					mBundleInstance.transform.parent = this.transform;											
					mBundleInstance.transform.localPosition = Vector3.zero;		//position / rotation / scale of 3D model						
					mBundleInstance.transform.gameObject.SetActive(true);
					mAttached = true;
				}
				Show3D();
			} else if(mIsShowingTargetImage) {
				if(AugmentationObject != null) {
					this.AnimationsManager.PlayAnimationTo3D(AugmentationObject);
				}
			} else if(mIsShowingTargetVideo) {
				ShowVideo();
			} else if(mIsShowingTargetAudio) {
				PlayAudio();
			} else if(mIsShowingTargetHtml) {
				if(htmlObject != null) {
					this.AnimationsManager.PlayAnimationTo3D(htmlObject);
				}
			} 
		} else {
			// When tracking is lost, 3D content is hidden, image and html are animated to 2D,
			// video is hidden and its pause timer starts, and audio is paused.
			if(mIsShowingTarget3D) {
				HideObject();
			} else if(mIsShowingTargetImage) {
				if(AugmentationObject != null) {
					this.AnimationsManager.PlayAnimationTo2D(AugmentationObject);
				}
			} else if(mIsShowingTargetVideo) {
				HideObject();
				HideVideo();
			} else if(mIsShowingTargetAudio) {
				PauseAudio();
			} else if(mIsShowingTargetHtml) {
				if(htmlObject != null) {
					this.AnimationsManager.PlayAnimationTo2D(htmlObject);
				}
			}
		}
	}
	
	/// <summary>
	/// Enables every renderer and collider under the 3D instance; HideObject is the counterpart
	/// that disables them.
	/// </summary>
	public void Show3D() {
		if(mBundleInstance != null) {
			Renderer[] rendererComponents = mBundleInstance.transform.gameObject.GetComponentsInChildren<Renderer>();
			Collider[] colliderComponents = mBundleInstance.transform.gameObject.GetComponentsInChildren<Collider>();

			// Enable rendering and colliders:
			foreach (Renderer component in rendererComponents) {
				component.enabled = true;
			}
			foreach (Collider component in colliderComponents) {
				component.enabled = true;
			}
		}
	}
	
	public void ShowImage() {
		if(imageObject != null) {
			Renderer[] rendererComponents = imageObject.GetComponentsInChildren<Renderer>();
			Collider[] colliderComponents = imageObject.GetComponentsInChildren<Collider>();
				
			// Enable rendering and colliders:
			foreach (Renderer component in rendererComponents) {
				component.enabled = true;
			}
			foreach (Collider component in colliderComponents) {
				component.enabled = true;
			}
		}
	}
	
	public void ShowHtml() {
		if(htmlObject != null) {
			Renderer[] rendererComponents = htmlObject.GetComponentsInChildren<Renderer>();
			Collider[] colliderComponents = htmlObject.GetComponentsInChildren<Collider>();
				
			// Enable rendering and colliders:
			foreach (Renderer component in rendererComponents) {
				component.enabled = true;
			}
			foreach (Collider component in colliderComponents) {
				component.enabled = true;
			}
		}
	}
	
	public void ShowVideo() {
		if(videoObject != null) {
			Renderer[] rendererComponents = videoObject.GetComponentsInChildren<Renderer>();
			Collider[] colliderComponents = videoObject.GetComponentsInChildren<Collider>();
				
			// Enable rendering and colliders:
			foreach (Renderer component in rendererComponents) {
				component.enabled = true;
			}
			foreach (Collider component in colliderComponents) {
				component.enabled = true;
			}
			
		}
		// With autoplay on, a paused, ready or stopped video resumes from its current position,
		// while one at its end restarts from 0. Any other playing video is paused first.
		VideoPlaybackBehaviour videoPlayback = videoObject.GetComponent("VideoPlaybackBehaviour") as VideoPlaybackBehaviour;
		if (videoPlayback != null && videoPlayback.AutoPlay)
		{
			if(videoPlayback.VideoPlayer.IsPlayableOnTexture()) {
				VideoPlayerHelper.MediaState state = videoPlayback.VideoPlayer.GetStatus();
				if (state == VideoPlayerHelper.MediaState.PAUSED ||
				    state == VideoPlayerHelper.MediaState.READY ||
				    state == VideoPlayerHelper.MediaState.STOPPED)
				{
					// Pause other videos if needed
					PauseOtherVideos(videoPlayback);
					
					// Play the video
					videoPlayback.VideoPlayer.Play(false, 
					                                 videoPlayback.VideoPlayer.GetCurrentPosition());
				}
				else if (state == VideoPlayerHelper.MediaState.REACHED_END)
				{
					// Pause other videos if needed
					PauseOtherVideos(videoPlayback);
					
					// Play the video from the beginning
					videoPlayback.VideoPlayer.Play(false, 0);
				}
			}
		}
		// Marks the video as found and cancels any pending pause from a previous loss.
		mHasBeenFound = true;
		mLostTracking = false;
	}
	
	/// <summary>
	/// Starts the lost-tracking timer; Update pauses the video after 2 seconds.
	/// </summary>
	public void HideVideo() {
		mLostTracking = true;
		mSecondsSinceLost = 0;
	}
	
	/// <summary>
	/// Disables renderers and colliders on the 3D instance and on everything under
	/// AugmentationObject, which covers the picture, video and web view children.
	/// </summary>
	public void HideObject() {
		if(mBundleInstance != null) {
			Renderer[] rendererComponents = mBundleInstance.transform.gameObject.GetComponentsInChildren<Renderer>();
			Collider[] colliderComponents = mBundleInstance.transform.gameObject.GetComponentsInChildren<Collider>();

			// Disable rendering and colliders:
			foreach (Renderer component in rendererComponents) {
				component.enabled = false;
			}
			foreach (Collider component in colliderComponents) {
				component.enabled = false;
			}
		}
		
		
		Renderer[] rendererComponentsx = AugmentationObject.GetComponentsInChildren<Renderer>();
		Collider[] colliderComponentsx = AugmentationObject.GetComponentsInChildren<Collider>();

		// Disable rendering and colliders:
		foreach (Renderer component in rendererComponentsx) {
			component.enabled = false;
		}
		foreach (Collider component in colliderComponentsx) {
			component.enabled = false;
		}
	}
	
	/// <summary>
	/// Uses the AudioSource on this GameObject, which loadAudioFile fills with the downloaded clip.
	/// </summary>
	public void PlayAudio() {
		if(audio != null) {
			audio.Play();
		}
	}
	
	public void PauseAudio() {
		if(audio != null) {
			audio.Pause();
		}
	}
	
	public void SetIsShowingMenu(bool isShowing) {
		mIsShowingMenu = isShowing;
	}
	#endregion // PUBLIC_METHODS
	
	
	#region PRIVATE_METHODS
	/// <summary>
	/// Requests the target data with parameters t, c, p=android and i, polling once per frame until
	/// the download is done. ErrorCode "0" selects a loader by TargetType; any other code tears
	/// everything down and sets rescan.
	/// </summary>
	IEnumerator LoadJSONTargetData(string targetId) {
		string fullTargetURL = ContentServiceUrl+"?t="+targetId+"&c="+ChannelID+"&p=android&i="+imei;
		mIsLoadingTargetData = true;
		WWW mJsonTargetInfo = new WWW(fullTargetURL);
		
		while(!mJsonTargetInfo.isDone) {
			yield return null;
		}
		
		JSONParser parser = new JSONParser();	
		mTargetData = parser.ParseString(mJsonTargetInfo.text);
		mIsLoadingTargetData = false;
		
		if(mTargetData.ErrorCode.Equals("0")) {
			if(mTargetData.TargetType.Equals("3d")) {
				mIsLoadingTarget3D = true;
				// For 3D targets, TargetDesc carries the integer cache version passed to load3d.
				int theVersion = int.Parse(mTargetData.TargetDesc);
				StartCoroutine(load3d(mTargetData.TargetFile,theVersion));
			} else if(mTargetData.TargetType.Equals("image") || mTargetData.TargetType.Equals("addressbook")) {
				imageObject = AugmentationObject.transform.Find("PictureObjectPrefab").gameObject;
				mPicParser = new PictureDataParser();
				mPicParser.SetPictureObject(AugmentationObject);
				// Address-book cards use the thumbnail URL and mode 1. Image cards use the media
				// URL and mode 0.
				if(mTargetData.TargetType.Equals("addressbook")) {
					mPicParser.UpdatePictureData(mTargetData.TargetTitle, mTargetData.TargetSubTitle,1);
					mIsLoadingTargetImage = true;
					StartCoroutine(downloadImage(mTargetData.TargetThumbUrl));
				} else {
					mPicParser.UpdatePictureData(mTargetData.TargetTitle, mTargetData.TargetSubTitle,0);
					mIsLoadingTargetImage = true;
					StartCoroutine(downloadImage(mTargetData.TargetMediaUrl));
				}
			} else if(mTargetData.TargetType.Equals("video")) {
				videoObject = AugmentationObject.transform.Find("Video").gameObject;
				if(videoObject != null) {
					Texture play= Resources.Load("icon_play", typeof(Texture)) as Texture;
					Texture busy= Resources.Load("icon_loading", typeof(Texture)) as Texture;
					Texture error= Resources.Load("icon_error", typeof(Texture)) as Texture;
					// Adds a playback component for TargetFile with autoplay on and the play,
					// loading and error icons. The cover image is loaded next, and loading ends in
					// loadVideoCover.
					VideoPlaybackBehaviour videoPlayback = videoObject.AddComponent<VideoPlaybackBehaviour>();
						videoPlayback.init(mTargetData.TargetFile, true, play, busy, error);
				}
				mIsLoadingTargetVideo = true;
				StartCoroutine(loadVideoCover(mTargetData.TargetThumbUrl));
			} else if(mTargetData.TargetType.Equals("audio")) {
					
				mIsLoadingTargetAudio = true;
				StartCoroutine(loadAudioFile(mTargetData.TargetFile));
				
			} else if(mTargetData.TargetType.Equals("html")) {
				// Html targets have no loading phase: the WebView child is enabled and the page is
				// loaded straight away.
				htmlObject = AugmentationObject.transform.Find("WebView").gameObject;
				ShowHtml();
					
				mIsShowingTargetHtml = true;
				
				_webView = htmlObject.AddComponent<UniWebView>();
				_webView.insets = new UniWebViewEdgeInsets(70, 10, 70, 10);
				_webView.url = mTargetData.TargetHtmlUrl;
				_webView.Load();
				_webView.Show();
			} else if(mTargetData.TargetType.Equals("button")) {
				buttonMain = mTargetData.ButtonMain; 
				buttonMainTitle = mTargetData.ButtonMainTitle; 
				buttonLink = mTargetData.ButtonLink; 
				buttonMainIcon = mTargetData.ButtonMainIcon; 
				buttonLinkIcon = mTargetData.ButtonLinkIcon; 
				// A 1x1 placeholder is used until loadButtonCover replaces it with the downloaded
				// cover.
				buttonTexture = new Texture2D (1, 1);
				mIsLoadingTargetButton = true;
				StartCoroutine(loadButtonCover(mTargetData.TargetThumbUrl));
			}
		} else {
			// A non-zero error code gets the same reset as the close button.
			rescan = true;
			TargetDeleted();
			HideObject();
			removeChild();
		}
		
	}
	
	/// <summary>
	/// LoadFromCacheOrDownload serves the bundle from cache when this URL and version are already
	/// stored, and downloads it otherwise. Raising the version number in TargetDesc therefore
	/// forces a fresh download.
	/// </summary>
	IEnumerator load3d(string url, int version) {
	    // Wait for the Caching system to be ready
	    while (!Caching.ready) {
			yield return null;
		}
	
	    // Start downloading the Asset Bundle
	    WWW www = WWW.LoadFromCacheOrDownload(url, version);
	    // Wait for it to finish.
	    yield return www;
	    
	    if(www.error != null) {
	    	this.Error3d();
	    	throw new UnityException("WWW download had an error: " + www.error);
	    }

	    // Load your object from the bundle
	    AssetBundle bundle = www.assetBundle;
	    
	    Debug.Log("Object3D:"+mTargetData.TargetFile+":"+mTargetData.TargetAssetName);
	    // Uses the bundle's main asset when one is set, and otherwise loads the asset named by
	    // TargetAssetName.
	    if(www.assetBundle != null) {
		    if(www.assetBundle.mainAsset != null) {
		    	//No name assign -> Unity tries 
		    	try {
				    mBundleInstance = Instantiate(bundle.mainAsset) as GameObject;
				    if (mBundleInstance == null) {
				        Debug.Log("Could not instantiate main asset in asset bundle.");
				    }
				} catch (Exception ex) {
					Debug.LogError(ex.Message);
					this.Error3d();
				}
			}
			else {
				//No name in asset bundle
    			try {
					mBundleInstance = Instantiate(bundle.Load(mTargetData.TargetAssetName)) as GameObject;
					if (mBundleInstance == null) {
						Debug.Log("Could not instantiate main asset in asset bundle.");
					}
				} catch (Exception ex) {
					Debug.LogError(ex.Message);
					this.Error3d();
				}
			}
			
		    // Finally destroy the asset bundle
		    bundle.Unload(false);
		}
	     
		// The showing state is entered only once an instance exists. Attachment and display then
		// wait for OnTrackableStateChanged.
		if( mBundleInstance != null) {
		    mIsLoadingTarget3D = false;
		    mIsShowingTarget3D = true;
		} 		       
	}
	
	/// <summary>
	/// Downloads the card thumbnail. Once it arrives without error, the thumbnail is applied, the
	/// showing state begins, the contact icon download starts, and the card's renderers are
	/// enabled.
	/// </summary>
	protected IEnumerator downloadImage(string url) {
		if(mTargetData != null) {
			mPictureTarget = new WWW(url);
		}
		while (!mPictureTarget.isDone) {
			yield return null;
		}
		
		if(mPictureTarget.error == null) {
			// If TargetDeleted ran while the download was in progress, the result is dropped.
			if(mTargetData != null) {
				mPicParser.UpdatePictureThumb(mPictureTarget.texture);
				mIsLoadingTargetImage = false;
				mIsShowingTargetImage = true;
				StartCoroutine(loadAddressBookPicture(mTargetData.TargetIcon));
				ShowImage();
			}
		}
	}
	
	IEnumerator loadAudioFile(string audioUrl) {
		mAudio = new WWW(audioUrl);
		
		while (!mAudio.isDone) {
			yield return null;
		}
		
		// Builds a 2D, streamed clip and starts playback as soon as it loads;
		// OnTrackableStateChanged later pauses or resumes it.
		this.audio.clip = mAudio.GetAudioClip(false, true);
		this.audio.Play();
		mIsLoadingTargetAudio = false;
		mIsShowingTargetAudio = true;
	}
	
	IEnumerator loadButtonCover(string coverUrl) {
		WWW coverButton = new WWW (coverUrl);
		while (!coverButton.isDone) {
			yield return null;
		}
		// The cover replaces the 1x1 placeholder that OnGUI uses for its aspect-ratio calculation.
		buttonTexture = coverButton.texture;
		mIsLoadingTargetButton = false;
		mIsShowingTargetButton = true;
	}
	
	IEnumerator loadVideoCover(string coverUrl) {
		WWW coverVideo = new WWW (coverUrl);
		while (!coverVideo.isDone) {
			yield return null;
		}
		
		// Shows the cover on the Video child's material, then calls ShowVideo, which enables the
		// child and autoplays.
		videoObject.renderer.material.mainTexture = coverVideo.texture;
			
		mIsLoadingTargetVideo = false;
		mIsShowingTargetVideo = true;
		ShowVideo();
	}
	
	private void removeChild() {
		if(mBundleInstance != null) {
			Destroy(mBundleInstance);
		}
	}
	
	/// <summary>
	/// Resets the same way as a close or an error response, for a failed 3D download or
	/// instantiation.
	/// </summary>
	private void Error3d() {
		rescan = true;
		TargetDeleted();
		HideObject();
		removeChild();
	}
	
	IEnumerator loadAddressBookPicture(string url) {
		mIconTarget = new WWW(url);
		while (!mIconTarget.isDone) {
			yield return null;
		}
		// Stores the raw icon bytes for the addContact call in Update.
		photo = mIconTarget.bytes;
	}
	
	/// <summary>
	/// Re-enables contact saving after the given delay. CloseMessage uses 3 seconds.
	/// </summary>
	IEnumerator ResetBoolean(float secs)
    {
        // Wait for a while...
        yield return new WaitForSeconds(secs);
		showingMessage = false;
    }
	
	/// <summary>
	/// Passed as the close callback to ErrorMsg.New.
	/// </summary>
	private void CloseMessage() {
		StartCoroutine(ResetBoolean(3));
	}
	
	#endregion // PRIVATE_METHODS
	
	/// <summary>
	/// Looks only at the direct children of the hit collider's transform. A match means some child
	/// carries the tag; the collider's own tag is not checked. A collider with no children returns
	/// false.
	/// </summary>
	bool checkHit (RaycastHit h, string tag) {
		int len = h.collider.transform.childCount;
		for(int i=0;i<len;i++) {
			string val = h.collider.transform.GetChild(i).tag;
			if(val.Equals(tag)) {
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Pauses every playing video in the scene except the given one, so only one video plays at a
	/// time.
	/// </summary>
	void PauseOtherVideos(VideoPlaybackBehaviour currentVideo) {
		// Iterate through all the scene's VideoPlaybackBehaviours 
		// and gather information about videos
		VideoPlaybackBehaviour[] 
			videos = (VideoPlaybackBehaviour[]) FindObjectsOfType(typeof(VideoPlaybackBehaviour));
		
		foreach (VideoPlaybackBehaviour video in videos)
		{
			// Pause all the videos that are different from the provided one
			if (video != currentVideo && 
				video.CurrentState == VideoPlayerHelper.MediaState.PLAYING)
			{
				video.VideoPlayer.Pause();
			}
		}
	}
	
	/// <summary>
	/// Reads the id through Android's TelephonyManager, the current activity's "phone" system
	/// service. The value is sent with every content request.
	/// </summary>
	private string GetTheDeviceID() {
		AndroidJavaObject activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
		AndroidJavaObject telephonyManager = activity.Call<AndroidJavaObject>("getSystemService", "phone");
		return telephonyManager.Call<string>("getDeviceId");
	}
}
