/*
 * Serves fixed build values: a version string, a test-mode flag and a release date parsed by
 * FMC_Extensions.dateStringToNSDate.
 */
using System;

namespace FMLayoutLens_Core
{
    class FMC_InfoPListReader
    {
        private static string kRegistrationVersionNumber = "0.6.0";
        private static string dateOfRelease = "2/20/2025";
        private static bool kRegistrationAPITestMode = false;

        public static DateTime getPListReleaseDate()
        {
            return FMC_Extensions.dateStringToNSDate(FMC_InfoPListReader.dateOfRelease);
        }

        public static bool getRegistrationAPITestMode()
        {
            return kRegistrationAPITestMode;
        }

        public static string getVersionNumber()
        {
            return kRegistrationVersionNumber;
        }

        /// <summary>
        /// Returns true only when the given date is strictly later than the release date, so an
        /// equal date returns false. Both strings go through the same parser, so they must share
        /// its format.
        /// </summary>
        public static bool supportExpirationDateStringAfterReleaseDate(string dateString)
        {
            DateTime dateSupport = FMC_Extensions.dateStringToNSDate(dateString);
            if (dateSupport.CompareTo(getPListReleaseDate()) > 0)
            {
                return true;
            }
            return false;
        }
    }
}
