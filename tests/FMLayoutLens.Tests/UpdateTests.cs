using System.IO;
using System.Linq;
using FMLayoutLens_Core;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FMLayoutLens.Tests
{
	public class UpdateTests : IClassFixture<UpdateServer>
	{
		/// <summary>
		/// The 0.7.0 package on the fixture server is both the second listed installer URL and the
		/// only download expected to succeed.
		/// </summary>
		const string kNewerInstaller = "http://127.0.0.1:8631/FMLayoutLens_0.7.0.pkg";

		[Fact]
		public void ThePageListsTheAppcastsVersions()
		{
			var viewController = StartTests.Start();
			StartTests.Post(viewController, "{\"action\":\"versionsGet\"}");

			var versions = JArray.Parse(Page.Argument(Page.Call("versionInformationUpdate")));
			Assert.Equal(new[] { "0.5.0", "0.7.0" }, versions.Select(version => (string)version["version"]));
			Assert.Equal(kNewerInstaller, (string)versions[1]["installerURL"]);
			Assert.Equal(2026, ((System.DateTime)versions[1]["pubdate"]).Year);
		}

		[Fact]
		public void OnlyVersionsNewerThanTheInstalledOneAreMoreRecent()
		{
			var newer = new FMC_Processor().GetMoreRecentVersionData().Result;
			Assert.Equal(new[] { "0.7.0" }, newer.Select(version => version.version));
		}

		[Fact]
		public void AnInstallerIsDownloadedWithProgressAndOnlyItCanBeInstalled()
		{
			var downloaded = Path.Combine(Page.Home, "Downloads", "FMLayoutLens_0.7.0.pkg");
			// File.Delete does nothing if the file is absent, so the check below only passes on a
			// file written by this run.
			File.Delete(downloaded);
			var viewController = StartTests.Start();

			// 0.9.9 is not served, so the message carries the 404 status.
			StartTests.Post(viewController, "{\"action\":\"versionDownload\",\"parameters\":\"http://127.0.0.1:8631/FMLayoutLens_0.9.9.pkg\"}");
			Assert.Contains("(404)", Page.Argument(Page.Call("installMessageReceived"), 1));

			// Clearing the recorded calls keeps each check reading only the latest post's
			// messages.
			Page.Clear();
			// The server root gives a different failure, whose message mentions a WebClient
			// request.
			StartTests.Post(viewController, "{\"action\":\"versionDownload\",\"parameters\":\"http://127.0.0.1:8631/\"}");
			Assert.Contains("WebClient request", Page.Argument(Page.Call("installMessageReceived"), 1));

			Page.Clear();
			StartTests.Post(viewController, "{\"action\":\"versionDownload\",\"parameters\":\"" + kNewerInstaller + "\"}");
			Assert.Equal("installMessageReceived('" + kNewerInstaller + "', 'SUCCESS')", Page.Call("installMessageReceived"));
			Assert.Contains("installProgressUpdate('" + kNewerInstaller + "',100)", Page.Lines());
			Assert.StartsWith("Stand-in installer", File.ReadAllText(downloaded));

			Page.Clear();
			// 0.5.0 was not downloaded here, and installing it must report an installer issue.
			StartTests.Post(viewController, "{\"action\":\"versionInstall\",\"parameters\":\"http://127.0.0.1:8631/FMLayoutLens_0.5.0.pkg\"}");
			Assert.StartsWith("Installer issue: ", Page.Argument(Page.Call("installMessageReceived"), 1));
		}
	}
}
