/*
 * Fetches an appcast RSS feed and turns each /rss/channel/item into an FMC_SparkleVersion holding
 * a title, release notes link, publication date, installer URL and version. checkForUpdates runs
 * the download and the conversion on the thread pool. When loading fails, downloadVersionXML
 * swallows the exception and returns null, and that null is passed on to the conversion.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Foundation;
using System.Xml;
using System.Globalization;
using System.Net;

namespace FMLayoutLens_Core
{
    public class FMC_SparkleVersion
    {
        public string title;
        public string releaseNotesURL;
        public System.DateTime pubdate;
     
        public string installerURL;
        public string version;
    }


    class FMC_LorrivikSparkle
    {
        /// <summary>
        /// The FMLAYOUTLENS_APPCAST_URL environment variable overrides the feed address. Without
        /// it, the built-in default is used.
        /// </summary>
        string appcastURL = Environment.GetEnvironmentVariable("FMLAYOUTLENS_APPCAST_URL") ?? "https://updates.vendor.example/fmlayoutlens/mac/FMLayoutLens_Appcast.xml";

        public async Task<List<FMC_SparkleVersion>> checkForUpdates(bool silent = true)
        {           
            return await Task.Run(async () =>
            {
                XmlDocument doc = await downloadVersionXML();
                List<FMC_SparkleVersion> versions = ConvertVersionXMLToListOfSparkleVersions(doc);
                return versions;
            });
        }

        public async Task<XmlDocument> downloadVersionXML()
        {
            try
            {
                // This sets the process-wide ServicePointManager, so the enabled TLS versions also
                // apply to other web requests in the app.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                XmlDocument doc = new XmlDocument();
                // With the resolver cleared, external resources such as DTDs are not fetched while
                // the document is parsed.
                doc.XmlResolver = null;
                doc.Load(appcastURL);
                return doc;
            }
            catch
            {

            }
            return null;
        }

        List<FMC_SparkleVersion> ConvertVersionXMLToListOfSparkleVersions(XmlDocument doc)
        {
            // Each item node becomes one version, in document order.
            List<FMC_SparkleVersion> versions = FMC_Extensions.nodeArrayForPath(doc, "/rss/channel/item").ConvertAll(item =>
            {
                FMC_SparkleVersion version = ConvertXMLItemToSparkleVersion(item);
                return version;
            });
            return versions;
        }

        FMC_SparkleVersion ConvertXMLItemToSparkleVersion(XmlNode version)
        {
            FMC_SparkleVersion newVersion = new FMC_SparkleVersion();
            string versionStr = FMC_Extensions.stringForPath(version, "./enclosure/@version");
            string dateStr = FMC_Extensions.stringForPath(version, "./pubDate");
            CultureInfo culture = CultureInfo.InvariantCulture;
            DateTime pubdateV;

            // Parsing uses the invariant culture, so day and month names must be in English.
            string format = "ddd, dd MMM yyyy HH:mm:ss K"; // Define the expected format of the UI String.
            try
            {
                pubdateV = DateTime.ParseExact(dateStr, format, culture);
            }
            catch(Exception)
            {
                // A missing or unparsable pubDate gets a far-future fallback date instead of
                // failing the whole item.
                pubdateV = new DateTime(2050, 1, 1);
            }

            newVersion.title = FMC_Extensions.stringForPath(version, "./title");
            // Only the release notes link is trimmed of surrounding whitespace. The other fields
            // are stored as returned.
            newVersion.releaseNotesURL = FMC_Extensions.stringForPath(version, "./releaseNotesLink").Trim();
            newVersion.pubdate = pubdateV;
            newVersion.installerURL = FMC_Extensions.stringForPath(version, "./enclosure/@url");
            newVersion.version = versionStr;
            return newVersion;
        }

    }
}
