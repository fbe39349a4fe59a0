using System;
using UnityEngine;

/// <summary>
/// A dialog with a title, a message and an OK button. OK closes it and then calls the given action.
/// </summary>
public class ErrorMsg : MonoBehaviour
{
	public string Title;
	public string Message;
	private Action mOnClose;

	public static void New(string title, string message, Action onClose) {
		ErrorMsg msg = new GameObject("ErrorMsg").AddComponent<ErrorMsg>();
		msg.Title = title;
		msg.Message = message;
		msg.mOnClose = onClose;
	}

	void OnGUI() {
		int width = Screen.width*3/4;
		int top = Screen.height/3;
		GUI.Label(new Rect((Screen.width-width)/2, top, width, 80), Title);
		GUI.Label(new Rect((Screen.width-width)/2, top+80, width, 160), Message);
		if(GUI.Button(new Rect((Screen.width/2)-100, top+260, 200, 100), "OK")) {
			Destroy(gameObject);
			if(mOnClose != null) {
				mOnClose();
			}
		}
	}
}
