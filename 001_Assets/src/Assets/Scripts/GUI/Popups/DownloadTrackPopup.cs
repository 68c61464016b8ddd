/*
 * Downloads tracks one at a time with an overall progress bar. Show sets the list and callbacks
 * before pushing. Each Update starts the next download if none is running, polls, and redraws the
 * bar. The last success closes the popup and runs onSuccess. A failure closes it with an alert,
 * and cancel nulls the downloader, which stops Update.
 */
using System;

using UnityEngine;
using System.Collections.Generic;

public class DownloadTrackPopup : Popup
{
	[SerializeField]
	private Progressbar progressbar;

	public Action onClickCancel;
	public Action onSuccess;

	private TrackDescriptor[] trackDescriptors;

	private int downloadIndex;
	private bool downloading;
	private List<TrackDescriptor> finishedTracks = new List<TrackDescriptor>();

	TrackDownloader downloader = new TrackDownloader();

	public static DownloadTrackPopup Show(TrackDescriptor[] trackDescriptors, Action onSuccess = null, Action onClickCancel = null)
	{
		DownloadTrackPopup popup = MonoSingleton<PopupSystem>.instance.CreatePopup<DownloadTrackPopup>("DownloadTrackPopup");
		popup.onClickCancel = onClickCancel;
		popup.onSuccess = onSuccess;
		popup.trackDescriptors = trackDescriptors;
		MonoSingleton<PopupSystem>.instance.Push(popup);
		
		return popup;
	}

	void OnClickCancel()
	{
		DoBack();
		downloader = null;
		
		if (this.onClickCancel != null)
		{
			this.onClickCancel();
		}
	}

	protected override void Update()
	{
		if (this.downloader != null)
		{
			// The downloading flag blocks a new start until the current callback clears it.
			if (!this.downloading && this.downloadIndex < this.trackDescriptors.Length)
			{
				this.downloading = true;
				this.downloader.DownloadTrack(this.trackDescriptors[this.downloadIndex], () =>
				                              {
					this.finishedTracks.Add(this.trackDescriptors[this.downloadIndex]);
					this.downloadIndex++;
					this.downloading = false;
					
					if (this.downloadIndex >= this.trackDescriptors.Length)
					{
						DoBack();
						
						if (this.onSuccess != null)
							this.onSuccess();
					}
				}, msg =>
				                              {
					Debug.LogError(msg);
					DoBack();
					Alert.ShowError(Language.Get("DownloadTrackFail"), "", Alert.Type.Ok);
				});
			}
			
			this.downloader.Poll();
			// With 4 tracks, 1 finished and the current one half done, the bar shows 1/4 + 0.5/4 =
			// 0.375.
			this.progressbar.value = (float)this.finishedTracks.Count / (float)this.trackDescriptors.Length + this.downloader.progress / (float)this.trackDescriptors.Length;
		}
	}
}
