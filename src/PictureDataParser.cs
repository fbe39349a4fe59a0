using UnityEngine;

/// <summary>
/// Fills the augmentation object's PictureObjectPrefab: the title and subtitle text, then the
/// downloaded picture. Mode 0 puts it on the "Picture" child (an image target's media picture), mode 1
/// on the "Thumb" child (an address-book contact's thumbnail).
/// </summary>
public class PictureDataParser
{
	private Transform mPrefab;
	private int mMode;

	public void SetPictureObject(GameObject pictureObject) {
		mPrefab = pictureObject.transform.Find("PictureObjectPrefab");
	}

	public void UpdatePictureData(string title, string subtitle, int mode) {
		mPrefab.Find("Title").GetComponent<TextMesh>().text = title;
		mPrefab.Find("SubTitle").GetComponent<TextMesh>().text = subtitle;
		mMode = mode;
	}

	public void UpdatePictureThumb(Texture texture) {
		string child = mMode == 0 ? "Picture" : "Thumb";
		mPrefab.Find(child).gameObject.renderer.material.mainTexture = texture;
	}
}
