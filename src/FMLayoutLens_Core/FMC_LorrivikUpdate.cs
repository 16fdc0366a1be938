/*
 * Downloads an installer into the user's Downloads folder and reports progress and outcome through
 * ProgressEventHandler. performDownload uses its flags to choose one of three paths: open a
 * product page, start the download, or open a checkout page with the license key. With the flags
 * as initialized, the download path runs. WebClient callbacks raise the events, and the completion
 * handler treats a file larger than 100 bytes as a success. ActuallyPerformInstall opens the
 * downloaded file and quits the app, but only for the URL this instance downloaded.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using Foundation;
using System.ComponentModel;
using System.Net;
using System.IO;

namespace FMLayoutLens_Core
{
    public class FMC_LorrivikUpdate
	{
		string installerURL = "";
        string installerLocalPath = "";
        string fileName = "";

        bool  availableFlag = true;
        bool transitionMessageFlag = false;
        string license = "";

        bool kPERFORM_DOWNLOAD_WITHOUT_UI_INTERACTION = false;

        /// <summary>
        /// The callbacks invoke this event directly, so a handler must be attached before
        /// performDownload is called.
        /// </summary>
        public event EventHandler<FMC_ProgressEventArgs> ProgressEventHandler = null;

        public FMC_LorrivikUpdate(string installerURL)
        {
            this.installerURL = installerURL;
            // The last path segment of the URL becomes the local file name.
            fileName = Path.GetFileName(installerURL);
        }

		public async Task<bool> performDownload()
		{
			if (transitionMessageFlag)
			{
				System.Diagnostics.Process.Start("http://product.example");
				return true;
			}
            else if (availableFlag)
            {
                var directoriesPath = NSFileManager.DefaultManager.GetUrls(NSSearchPathDirectory.DownloadsDirectory, NSSearchPathDomain.User);

                // The RelativePath of the first Downloads URL gives the folder, and the installer
                // is saved there under fileName.
                string downloadsPath = directoriesPath.Length > 0 ? directoriesPath[0].RelativePath : null;
                installerLocalPath = downloadsPath + "/" + fileName;
                Uri url = new Uri(installerURL);

                setupProgressBar();

                new Thread(() =>
                {
                    using (var client = new WebClient())
                    {
                        client.DownloadProgressChanged += wc_DownloadProgressChanged;
                        client.DownloadFileCompleted += wc_DownloadFileCompleted;

                        // DownloadFileAsync returns at once. Progress and completion arrive later
                        // through the two handlers registered above.
                        client.DownloadFileAsync(new Uri(installerURL), installerLocalPath);
                    }
                }).Start();
                return true;
            }
            else
            {
                System.Diagnostics.Process.Start("https://www.shop.example/checkout/?edd_license_key=" + license + "&download_id=82638");
                return true;
            }
		}

        private void wc_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            FMC_Log.WriteLine(String.Format("FILE DOWNLOAD PROGRESS -> {0}", e.ProgressPercentage));

            double p = (double)Convert.ToDouble(e.ProgressPercentage);
            ProgressEventHandler(this, new FMC_ProgressEventArgs(FMC_ProgressEvent.VersionDownloadProgressUpdate, null, installerURL, p));

        }

        private void wc_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            FMC_Log.WriteLine("FILE DOWNLOAD COMPLETED!!!");
            // 100 percent is reported before the size check, so listeners see a full bar even if
            // the download is then counted as failed.
            ProgressEventHandler(this, new FMC_ProgressEventArgs(FMC_ProgressEvent.VersionDownloadProgressUpdate, null, installerURL, (double)100.0F));

            long sizeInBytes = GetFileSize(installerLocalPath);
            FMC_Log.WriteLine(String.Format("-- File Size -> {0}", sizeInBytes));
            // A missing file (size 0) or a file of 100 bytes or less counts as a failure. In that
            // case, the WebClient error message, which may be null, is sent instead of SUCCESS.
            if (sizeInBytes > 100)
            {
                ProgressEventHandler(this, new FMC_ProgressEventArgs(FMC_ProgressEvent.VersionUpdateResultMessage, installerURL, "SUCCESS", -1.0F));
                // With this flag false, installation waits for a caller to invoke
                // ActuallyPerformInstall.
                if (kPERFORM_DOWNLOAD_WITHOUT_UI_INTERACTION)
                    ActuallyPerformInstall(installerURL);
            }
            else
            {
                ProgressEventHandler(this, new FMC_ProgressEventArgs(FMC_ProgressEvent.VersionUpdateResultMessage, installerURL, e?.Error?.Message, -1.0F));
            }
        }

        public bool ActuallyPerformInstall(string url)
        {
            // The URL must match the one this instance was created with, so only the most recent
            // download can be opened.
            if (url == installerURL)
            {
                NSWorkspace.SharedWorkspace.OpenFile(installerLocalPath);
                NSApplication.SharedApplication.Terminate(NSApplication.SharedApplication);
                return true;
            }
            string message = "Installer issue: Requested to install a different version than had been most recently downloaded.";
            ProgressEventHandler(this, new FMC_ProgressEventArgs(FMC_ProgressEvent.VersionUpdateResultMessage, installerURL, message, -1.0F));
            return false;
        }

        public static long GetFileSize(string filename)
        {
            FileInfo info = new FileInfo(filename);
            // Returns 0 for a missing file, which the completion handler counts as a failure.
            return info.Exists ? info.Length : 0;
        }

        private void setupProgressBar()
        {

        }

	}

}
