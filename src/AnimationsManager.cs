using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Moves content between the target (3D) and a pose in front of the camera (2D), so that it stays on
/// screen while tracking is lost. Each object taken to 2D remembers where it was on the target.
/// </summary>
public class AnimationsManager : MonoBehaviour
{
	private Vector3 mScreenPosition = new Vector3(0f, 0f, 1f);

	private Dictionary<GameObject, KeyValuePair<Transform, Vector3>> mTaken = new Dictionary<GameObject, KeyValuePair<Transform, Vector3>>();

	public void PlayAnimationTo2D(GameObject obj) {
		if(!mTaken.ContainsKey(obj)) {
			mTaken[obj] = new KeyValuePair<Transform, Vector3>(obj.transform.parent, obj.transform.localPosition);
		}
		obj.transform.parent = Camera.main.transform;
		obj.transform.localPosition = mScreenPosition;
	}

	public void PlayAnimationTo3D(GameObject obj) {
		if(mTaken.ContainsKey(obj)) {
			obj.transform.parent = mTaken[obj].Key;
			obj.transform.localPosition = mTaken[obj].Value;
			mTaken.Remove(obj);
		}
	}
}
