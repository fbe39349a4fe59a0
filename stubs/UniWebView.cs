// Stand-in for the UniWebView plug-in: a web view component that fetches its url over HTTP and keeps
// the page or the error; Show only marks it shown, as nothing here draws a page.
using UnityEngine;

public class UniWebView : MonoBehaviour
{
	public UniWebViewEdgeInsets insets;
	public string url;
	public bool shown;
	WWW request;

	public void Load() { request = new WWW(url); }
	public void Show() { shown = true; }

	/// <summary>The page text once loaded, "error: ..." for a failed load, null before.</summary>
	public string page => request == null || !request.isDone ? null : request.error != null ? "error: " + request.error : request.text;
}

public class UniWebViewEdgeInsets
{
	public int top, left, bottom, right;

	public UniWebViewEdgeInsets(int top, int left, int bottom, int right)
	{
		this.top = top;
		this.left = left;
		this.bottom = bottom;
		this.right = right;
	}

	public override string ToString() => top + "/" + left + "/" + bottom + "/" + right;
}
