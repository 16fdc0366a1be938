/*
 * Checks activation against a licensing server that the class fixture starts once for all tests
 * here, and checks the registration record file on its own. The first two tests drive a started
 * ViewController by posting page messages and read the alerts sent back. The last test writes rows
 * and reads them back without the server.
 */
using System.IO;
using System.Collections.Generic;
using FMLayoutLens_Core;
using Xunit;

namespace FMLayoutLens.Tests
{
	public class RegistrationTests : IClassFixture<LicensingServer>
	{
		readonly LicensingServer server;

		public RegistrationTests(LicensingServer server)
		{
			this.server = server;
		}

		/// <summary>
		/// The record path comes from the controller itself, so the tests delete the same file it
		/// writes.
		/// </summary>
		static string RecordPath => new FMC_RegistrationFileController().getFilePath();

		[Fact]
		public void TheLicensingServersRefusalsReachThePageAndWriteNoRow()
		{
			File.Delete(RecordPath);
			var viewController = StartTests.Start();

			StartTests.Post(viewController, "{\"action\":\"registrationInformation\"}");
			// With no record file, registrationInformation answers with an empty list.
			Assert.Equal("registrationInformationUpdate('[]')", Page.Call("registrationInformationUpdate"));

			// Both a license key and a trial get the invalid-license alert and leave no record
			// file.
			foreach (var message in new[] { "{\"action\":\"licenseActivate\",\"parameters\":\"ABCD-1234\"}", "{\"action\":\"trialActivate\"}" }) {
				Page.Clear();
				StartTests.Post(viewController, message);
				Assert.Equal("setAlertKey('___INVALID_LICENSE___')", Page.Call("setAlertKey"));
				Assert.False(File.Exists(RecordPath));
			}

			Page.Clear();
			StartTests.Post(viewController, "{\"action\":\"activationsSearch\"}");
			Assert.Contains("can not reach the registration server", Page.Argument(Page.Call("setAlertKey")));
		}

		[Fact]
		public void WithTheServerStoppedActivationGivesAnAlert()
		{
			var viewController = StartTests.Start();
			// Stopping the shared server makes the connection fail, and the alert names the host
			// and port. The finally block restarts it for the other tests in this class.
			server.Dispose();
			try {
				StartTests.Post(viewController, "{\"action\":\"licenseActivate\",\"parameters\":\"ABCD-1234\"}");
				Assert.Contains("127.0.0.1:8632", Page.Argument(Page.Call("setAlertKey")));
			} finally {
				server.Start();
			}
		}

		[Fact]
		public void TheLocalRecordKeepsItsRowsAndLeavesOutTamperedAndExpiredOnes()
		{
			var record = new FMC_RegistrationFileController();
			Row Trial(string start, string end, string key) => new Row { { "version", "0.6.0" }, { "type", "TRIAL" }, { "startDate", start }, { "endDate", end }, { "key", key }, { "license", "" } };
			// This key was made for an end date of 1/31/2020 while the row claims 12/31/2099, so
			// the key no longer matches the row's dates.
			var tampered = Trial("1/1/2020", "12/31/2099", record.generateConfirmationKey("0.6.0", "TRIAL", "1/1/2020", "1/31/2020"));
			var endedTrial = Trial("1/1/2020", "1/31/2020", record.generateConfirmationKey("0.6.0", "TRIAL", "1/1/2020", "1/31/2020"));
			var supportBeforeRelease = new Row { { "version", "0.6.0" }, { "type", "FULL" }, { "startDate", "1/1/2024" }, { "endDate", "1/1/2025" },
				{ "key", record.generateConfirmationKey("0.6.0", "FULL", "1/1/2024", "1/1/2025") }, { "license", "ABCD-1234" } };
			var written = new DataToWrite();
			written.theArray.AddRange(new[] { tampered, endedTrial, supportBeforeRelease });

			record.writeFile(written);

			// All three rows survive the write and read unchanged, so it is retrieveRowsForVersion
			// that leaves them out.
			Assert.Equal(written.theArray, record.readFile().theArray);
			Assert.Empty(record.retrieveRowsForVersion("0.6.0"));
			// Deleting the file lets later tests start without a record.
			File.Delete(RecordPath);
		}

		class Row : Dictionary<string, string> { }
	}
}
