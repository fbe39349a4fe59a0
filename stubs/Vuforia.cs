// Stand-in for Vuforia (namespace Vuforia): the trackable that reports tracking changes to its
// handlers, and the sample video player (VideoPlaybackBehaviour, VideoPlayerHelper) as a device's
// player that only keeps its state and position; it decodes nothing.
using System.Collections.Generic;
using UnityEngine;

namespace Vuforia
{
	public interface ITrackableEventHandler
	{
		void OnTrackableStateChanged(TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus);
	}

	public class TrackableBehaviour : MonoBehaviour
	{
		public enum Status { NOT_FOUND, DETECTED, TRACKED, EXTENDED_TRACKED }

		readonly List<ITrackableEventHandler> handlers = new List<ITrackableEventHandler>();
		Status status = Status.NOT_FOUND;

		public void RegisterTrackableEventHandler(ITrackableEventHandler handler)
		{
			handlers.Add(handler);
		}

		/// <summary>The tracker's side: reports a new status, with the previous one, to every handler.</summary>
		public void OnTrackerUpdate(Status newStatus)
		{
			Status previous = status;
			status = newStatus;
			foreach (ITrackableEventHandler handler in handlers.ToArray()) handler.OnTrackableStateChanged(previous, newStatus);
		}
	}

	public class VideoPlaybackBehaviour : MonoBehaviour
	{
		public string Path;
		public bool AutoPlay;
		public VideoPlayerHelper VideoPlayer;

		public VideoPlayerHelper.MediaState CurrentState => VideoPlayer.GetStatus();

		public void init(string path, bool autoPlay, Texture playIcon, Texture busyIcon, Texture errorIcon)
		{
			Path = path;
			AutoPlay = autoPlay;
			VideoPlayer = new VideoPlayerHelper();
		}
	}

	public class VideoPlayerHelper
	{
		public enum MediaState { REACHED_END, PAUSED, STOPPED, PLAYING, READY, NOT_READY, ERROR }

		MediaState state = MediaState.READY;
		float position, playedFrom;

		public bool IsPlayableOnTexture() => true;
		public MediaState GetStatus() => state;

		// Where it stopped or was paused; while playing it advances with Time.
		public float GetCurrentPosition() => state == MediaState.PLAYING ? position + Time.time - playedFrom : position;

		public bool Play(bool fullScreen, float seekPosition)
		{
			position = seekPosition;
			playedFrom = Time.time;
			state = MediaState.PLAYING;
			return true;
		}

		public bool Pause() => Halt(MediaState.PAUSED);
		public bool Stop() => Halt(MediaState.STOPPED);

		bool Halt(MediaState next)
		{
			position = GetCurrentPosition();
			state = next;
			return true;
		}
	}
}
