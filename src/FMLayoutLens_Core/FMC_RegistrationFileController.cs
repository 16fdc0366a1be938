/*
 * Keeps registration rows in a file under the user's Library/Preferences folder. The file name is
 * a dot followed by a hash of the machine serial number and a fixed app identifier. Each row
 * stores version, type, start date, end date, license and a key hashed from the app identifier,
 * file name, version, type and dates. retrieveRowsForVersion recomputes that key, so a row edited
 * by hand or taken from another machine's file does not match. Rows are read with NSArray.FromFile
 * and written with NSMutableArray.WriteToFile as an array of string dictionaries. cacheLocalData
 * and restoreLocalDataFromCache hold a copy of the rows in memory and write it back.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Globalization;
using Foundation;
using Newtonsoft.Json;

namespace FMLayoutLens_Core
{
    /// <summary>
    /// Per-machine store of registration rows, with every path and key derived from the serial
    /// number read at construction.
    /// </summary>
    class FMC_RegistrationFileController
    {
        /// <summary>
        /// Mixed into both the file name and every row key. Changing it points at a different file
        /// and makes existing keys fail to match.
        /// </summary>
        private string machineAppIdentifier = "FMPerception";
        public string machineIdentifer = "";
        private string registrationFileName = "";
        /// <summary>
        /// Rows captured by cacheLocalData and written back by restoreLocalDataFromCache. It starts
        /// empty.
        /// </summary>
        private DataToWrite localArrayCache = new DataToWrite();


        /// <summary>
        /// The serial must be read before hashing, because the file name and later keys both depend
        /// on it.
        /// </summary>
        public FMC_RegistrationFileController()
        {
            machineIdentifer = FMC_FingerPrint.GetSerialNumber();
            registrationFileName = FMC_Toolbox.MyHash(machineIdentifer + "_" + machineAppIdentifier);
        }


        /// <summary>
        /// Formats now as the same en-US short date string that rows store and parses it back. The
        /// result is then compared the same way as dates parsed from rows.
        /// </summary>
        public DateTime currentDate()
        {
            // Get the current date
            DateTime theDateTimeValue = DateTime.Now;

            DateTime convertedDateTimeValue = FMC_Extensions.dateStringToNSDate(dateStringWithOffset(theDateTimeValue, 0));

            return convertedDateTimeValue;
        }


        /// <summary>
        /// Temporarily sets the thread culture to en-US so ToShortDateString gives a fixed layout,
        /// such as month/day/year, then restores the caller's culture.
        /// </summary>
        public string dateStringWithOffset(DateTime theDate, int theOffset)
        {
            DateTime adjustedDate = theDate.addDays(theOffset);

            // convert to a date
            CultureInfo prevCulture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            string variable = adjustedDate.ToShortDateString();
            Thread.CurrentThread.CurrentCulture = prevCulture;


            return variable;
        }


        /// <summary>
        /// Converts to UTC before formatting, so near midnight the date can differ from
        /// dateStringWithOffset(theDate, 0).
        /// </summary>
        public string dateStringZulu(DateTime theDate)
        {
            DateTime adjustedDate = TimeZoneInfo.ConvertTime(theDate, TimeZoneInfo.Utc); // Writes UTC

            // convert to a date
            CultureInfo prevCulture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            string variable = adjustedDate.ToShortDateString();
            Thread.CurrentThread.CurrentCulture = prevCulture;


            return variable;
        }



        /// <summary>
        /// Clears the file's attributes first so a hidden file can be deleted. It returns true
        /// whether or not a file existed.
        /// </summary>
        public bool wipeLocalRegistrationFile()
        {
            string fullPath = getFilePath();

            visiblizePath(fullPath);

            if (File.Exists(fullPath))
            {
                File.Delete(fullPath);
            }



            return true;
        }


        public void createFile()
        {
        }


        /// <summary>
        /// Returns an empty row set instead of throwing when the file is missing or unreadable.
        /// Exceptions raised in the fallback branch are rethrown.
        /// </summary>
        public DataToWrite readFile()
        {
            try
            {
                return readFileSimple();
            }
            catch (Exception e)
            {
                try
                {
                    createFile();
                }
                catch
                {
                    throw;
                }
            }
            return new DataToWrite();
        }

        /// <summary>
        /// Throws when the file is missing or not readable as an array. Each element must hold all
        /// six keys; a missing key gives null and the ToString call throws. Rows are copied without
        /// checking their key, and that check happens in retrieveRowsForVersion.
        /// </summary>
        public DataToWrite readFileSimple()
        {
            string fullPath = getFilePath();
            DataToWrite array = new DataToWrite();

            visiblizePath(fullPath);

            if (File.Exists(fullPath))
            {
                NSArray theNSArray = NSArray.FromFile(fullPath);

                if (theNSArray == null)
                {
                    throw new Exception("Couldn't read file");
                }

                nuint thenUIntegerCount = theNSArray.Count;


                for (System.nuint ij = 0; ij < thenUIntegerCount; ij++)
                {
                    NSDictionary theNSDictionary = theNSArray.GetItem<NSDictionary>(ij);
                    String version = theNSDictionary[NSObject.FromObject("version")].ToString();
                    String type = theNSDictionary[NSObject.FromObject("type")].ToString();
                    String startDate = theNSDictionary[NSObject.FromObject("startDate")].ToString();
                    String endDate = theNSDictionary[NSObject.FromObject("endDate")].ToString();
                    String key = theNSDictionary[NSObject.FromObject("key")].ToString();
                    String license = theNSDictionary[NSObject.FromObject("license")].ToString();


                    string calculatedKey = generateConfirmationKey(version, type, startDate, endDate);


                    Dictionary<string, string> rowObject = new Dictionary<string, string>
                    {
                        { "version", version }
                        ,{ "type", type }
                        ,{ "startDate", startDate }
                        ,{ "endDate", endDate }
                        ,{ "key", key }
                        ,{ "license", license }

                    };
                    array.theArray.Add(rowObject);
                }

                return array;
            }
            else
            {
                throw new Exception();
            }
        }

        /// <summary>
        /// Returns "&lt;Library&gt;/Preferences/.&lt;hash&gt;", where the leading dot hides the
        /// file in Finder listings. It returns an empty string if Foundation reports no user
        /// Library directory.
        /// </summary>
        public string getFilePath()
        {
            string preferenceFileName = registrationFileName;

            string[] paths = NSSearchPath.GetDirectories(NSSearchPathDirectory.LibraryDirectory, NSSearchPathDomain.User);

            if (paths.Length > 0)
            {
                return paths[0] + "/Preferences/." + preferenceFileName;
            }
            else
            {
                return "";
            }
        }


        /// <summary>
        /// Replaces the whole file with the given rows, writing atomically through a temporary
        /// file. It then reads the file back so a write that cannot be parsed fails here. Any
        /// error, including a row missing one of the six keys, is rethrown as one generic
        /// Exception.
        /// </summary>
        public void writeFile(DataToWrite array)
        {
            string fullPath = getFilePath();


            try
            {
                NSMutableArray myNSArray = new NSMutableArray();

                array.theArray.ForEach(item =>
                {
                    NSMutableDictionary workingDictionary = new NSMutableDictionary();
                    workingDictionary.SetValueForKey(new NSString(item["version"]), new NSString("version"));
                    workingDictionary.SetValueForKey(new NSString(item["type"]), new NSString("type"));
                    workingDictionary.SetValueForKey(new NSString(item["startDate"]), new NSString("startDate"));
                    workingDictionary.SetValueForKey(new NSString(item["endDate"]), new NSString("endDate"));
                    workingDictionary.SetValueForKey(new NSString(item["key"]), new NSString("key"));
                    workingDictionary.SetValueForKey(new NSString(item["license"]), new NSString("license"));

                    myNSArray.Add(workingDictionary);
                });


                myNSArray.WriteToFile(fullPath, true);

                readFileSimple();

            }
            catch (Exception e)
            {
                throw new Exception("createFile - Can't create a file...");
            }
        }

        /// <summary>
        /// Snapshots the current rows; any failure leaves an empty snapshot.
        /// </summary>
        public void cacheLocalData()
        {
            try
            {
                localArrayCache = readFile();
            }
            catch
            {
                localArrayCache = new DataToWrite();
            }
        }

        /// <summary>
        /// Writes the snapshot back over the file. If writing fails, it deletes the file instead,
        /// ignoring any error from the delete.
        /// </summary>
        public void restoreLocalDataFromCache()
        {
            try
            {
                createFile();
                writeFile(localArrayCache);
            }
            catch
            {
                try { wipeLocalRegistrationFile(); } catch { }
            }
        }


        /// <summary>
        /// Computes the key for the new row, appends it to the existing rows and rewrites the file.
        /// A failed write is swallowed, so the caller gets no sign that the row was lost.
        /// </summary>
        public void addEntryToFile(string version, string type, string startDate, string endDate, string license)
        {
            string key = generateConfirmationKey(version, type, startDate, endDate);


            Dictionary<string, string> rowObject = new Dictionary<string, string>
            {
                { "version", version }
                ,{ "type", type }
                ,{ "startDate", startDate }
                ,{ "endDate", endDate }
                ,{ "key", key }
                ,{ "license", license }

            };


            DataToWrite deviceRegistrationArray = null;

            try
            {
                deviceRegistrationArray = readFile();
            }
            catch
            {
                deviceRegistrationArray = new DataToWrite();
            }


            try
            {
                deviceRegistrationArray.theArray.Add(rowObject);
                writeFile(deviceRegistrationArray);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Joins the fields with underscores before hashing, so the key depends on this machine's
        /// file name. For example, version "5" and type "FULL" produce a hash of
        /// "&lt;appId&gt;_&lt;fileName&gt;_5_FULL_&lt;start&gt;_&lt;end&gt;".
        /// </summary>
        public string generateConfirmationKey(string version, string type, string startDate, string endDate)
        {
            return FMC_Toolbox.MyHash(machineAppIdentifier + "_"
                                         + registrationFileName + "_"
                                         + version + "_"
                                         + type + "_"
                                         + startDate + "_"
                                         + endDate);
        }


        /// <summary>
        /// Keeps rows whose six fields are all non-null, whose end date converts to something later
        /// than default(DateTime) and whose stored key equals the recomputed one. It then filters
        /// them by date rules. An exception returns whatever was collected before it, without that
        /// date filtering.
        /// </summary>
        public List<Dictionary<string, string>> retrieveRowsForVersion(string targetVersion)
        {
            List<Dictionary<string, string>> result = new List<Dictionary<string, string>>();

            try
            {
                foreach (Dictionary<string, string> row in readFile().theArray)
                {
                    var version = row["version"];
                    var type = row["type"];
                    var startDate = row["startDate"];
                    var endDate = row["endDate"];
                    var key = row["key"];
                    var license = row["license"];

                    if (
                        version != null &&
                        type != null &&
                        startDate != null &&
                        endDate != null &&
                        key != null &&
                        license != null)
                    {
                        // Any change to version, type or either date makes the recomputed hash
                        // differ from the stored key, which drops the row.
                        if (
                            FMC_Extensions.dateStringToNSDate(endDate) > (default(DateTime)) &&
                            (generateConfirmationKey(version, type, startDate, endDate) == key)
                            )
                        {
                            result.Add(row);
                        }
                    }

                }

                result = reduceToValidRegistrationRows(result);
            }
            catch
            {

            }
            
            return result;
        }



        /// <summary>
        /// TRIAL rows survive while today lies between their start and end dates, both ends
        /// included. FULL rows survive when their end date is on or after the day before the
        /// release date from the plist. Rows of any other type are dropped.
        /// </summary>
        public List<Dictionary<string, string>> reduceToValidRegistrationRows(List<Dictionary<string, string>> theRows)
        {
            List<Dictionary<string, string>> result = new List<Dictionary<string, string>>();


            foreach (Dictionary<string, string> row in theRows)
            {
                var startDate = row["startDate"];
                var endDate = row["endDate"];
                var type = row["type"];

                DateTime tmpStartDate = FMC_Extensions.dateStringToNSDate(startDate);
                DateTime tmpEndDate = FMC_Extensions.dateStringToNSDate(endDate);
                DateTime tmpCurrentDate = currentDate();

                // Shifts the release date back one day through dateStringWithOffset. If the
                // release day is R, a FULL row ending on R−1 is kept and one ending on R−2 is
                // dropped.
                DateTime tmpReleaseDate = FMC_Extensions.dateStringToNSDate(dateStringWithOffset(FMC_InfoPListReader.getPListReleaseDate(), -1));

                switch (type)
                {
                    case "TRIAL":
                        if ((tmpCurrentDate.isGreaterThanOrEqualToDate(tmpStartDate)) && (tmpCurrentDate.isLessThanOrEqualToDate(tmpEndDate)))
                        {
                            result.Add(row);
                        }
                        break;


                    case "FULL":
                        if (tmpReleaseDate.isLessThanOrEqualToDate(tmpEndDate))
                        {
                            result.Add(row);
                        }
                        break;
                }
            }

            return result;
        }
        #region helpers for persistence

        /// <summary>
        /// Setting FileAttributes.Normal clears Hidden and ReadOnly together. Errors such as a
        /// missing file are ignored, so callers can use it before existence checks.
        /// </summary>
        public static void visiblizePath(string path)
        {
            try
            {
                File.SetAttributes(path, FileAttributes.Normal);
            }
            catch
            { }
        }

        /// <summary>
        /// Adds Hidden to the existing attributes; any error is ignored.
        /// </summary>
        public static void hideFileAtPath(string path)
        {
            try
            {
                File.SetAttributes(path, File.GetAttributes(path) | FileAttributes.Hidden);
            }
            catch
            { }
        }



        /// <summary>
        /// Serializes the object as JSON text with Json.NET. In append mode a second JSON document
        /// is added after the first, and ReadFromBinaryFile cannot read that file back as one
        /// value.
        /// </summary>
        public static void WriteToBinaryFile<T>(string filePath, T objectToWrite, bool append = false)
        {
            visiblizePath(filePath);
            using (Stream stream = File.Open(filePath, append ? FileMode.Append : FileMode.Create))
            using (StreamWriter writer = new StreamWriter(stream))
            {
                var serializer = new JsonSerializer();
                serializer.Serialize(writer, objectToWrite);
            }

            hideFileAtPath(filePath);
        }

        /// <summary>
        /// Deserializes one JSON value of type T; a missing file throws from File.Open.
        /// </summary>
        public static T ReadFromBinaryFile<T>(string filePath)
        {
            using (Stream stream = File.Open(filePath, FileMode.Open))
            using (StreamReader reader = new StreamReader(stream))
            using (JsonTextReader jsonReader = new JsonTextReader(reader))
            {
                var serializer = new JsonSerializer();
                return serializer.Deserialize<T>(jsonReader);
            }
        }

        /// <summary>
        /// P/Invoke bridge to Foundation's directory search function.
        /// </summary>
        public static class NSSearchPath
        {
            /// <summary>
            ///     NSSearchPathForDirectoriesInDomains()
            /// </summary>
            [DllImport("/System/Library/Frameworks/Foundation.framework/Foundation", EntryPoint = "NSSearchPathForDirectoriesInDomains")]
            private extern static System.IntPtr NSSearchPathForDirectoriesInDomains(System.nuint directory, System.nuint domainMask, bool expandTilde);

            /// <remarks>Convenience wrapper around Foundation's NSSearchPath functionality.</remarks>
            public static string[] GetDirectories(NSSearchPathDirectory directory, NSSearchPathDomain domainMask, bool expandTilde = true)
            {
                // The enum values are widened through long and ulong to nuint to match the native
                // signature. The returned NSArray handle is then turned into managed strings.
                return NSArray.StringArrayFromHandle(NSSearchPathForDirectoriesInDomains((System.nuint)(ulong)(long)directory, (System.nuint)(ulong)(long)domainMask, expandTilde));
            }
        }

        #endregion



    }
}
