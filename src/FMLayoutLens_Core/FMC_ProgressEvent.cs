/*
 * Names the kinds of report the processor sends to the page, and carries one report as event data:
 * its kind, an oldNew string, a message and a progress percentage. The processor raises these
 * through ProgressEventHandler, to which the view controller subscribes the broadcaster.
 */
using System;

namespace FMLayoutLens_Core
{
	/// <summary>
	/// Each value is one script call in FM_JavascriptBroadcaster.OnProgressEvent.
	/// </summary>
	public enum FMC_ProgressEvent
	{
		ClipboardStringToUI,
		ClipboardBoundsRectToUI,
		ClipboardListHierarchicalForTreeToUI,
		ClipboardListFlatToUI,
		ClipboardDictionaryToUI,
		TextureAtlasToUI,
		RegistrationErrorMessage,
		RegistrationInformationBroadcast,
		StateChangeToVUE,
		FilePickerResponseBroadcast,
		VersionListBroadcast,
		VersionDownloadProgressUpdate,
		VersionUpdateResultMessage,
		ConfigurationMessageUpdate
	}

	public class FMC_ProgressEventArgs : EventArgs
	{
		public FMC_ProgressEvent eventName;
		public string oldNew;
		public string message;
		public double progressPct;

		public FMC_ProgressEventArgs(FMC_ProgressEvent eventName, string oldNew, string message, double progressPct)
		{
			this.eventName = eventName;
			this.oldNew = oldNew;
			this.message = message;
			this.progressPct = progressPct;
		}
	}
}
