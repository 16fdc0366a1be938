/*
 * Reads the Mac's platform serial number from the IOKit registry through P/Invoke. A matching
 * dictionary for the platform expert device selects the service, and the service's serial number
 * property is copied as a Core Foundation string and turned into a managed string. The service
 * handle is then released. If no service or no property is found, an empty string is returned.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using System.Runtime.InteropServices;
using Security;

namespace FMLayoutLens_Core
{
    public class FMC_FingerPrint
    {
        private const string iokitLibrary = "/System/Library/Frameworks/IOKit.framework/IOKit";
        private const string kIOPlatformSerialNumberKey = "IOPlatformSerialNumber";

        public FMC_FingerPrint()
        {
        }

        public static String GetSerialNumber()
        {
            string serialNumber = string.Empty;
            // Passing 0 as the port selects the default port. A result of 0 means no matching
            // service was found, and the property lookup is skipped.
            uint platformExpert = IOServiceGetMatchingService((uint)0, IOServiceMatching("IOPlatformExpertDevice"));
            if (platformExpert != 0)
            {
                NSString key = (NSString)kIOPlatformSerialNumberKey;
                IntPtr ptr = IORegistryEntryCreateCFProperty(platformExpert, key.Handle, IntPtr.Zero, 0);
                if (ptr != IntPtr.Zero)
                {
                    serialNumber = NSString.FromHandle(ptr);
                }
                // The handle is released whether or not the property was found, because it came
                // from a successful match.
                IOObjectRelease(platformExpert);
            }
            return serialNumber;
        }

        #region Interop
        [DllImport(iokitLibrary, EntryPoint = "IOServiceGetMatchingService")]
        extern private static uint IOServiceGetMatchingService(uint masterPort, IntPtr matching);

        [DllImport(iokitLibrary, EntryPoint = "IOServiceMatching")]
        extern private static IntPtr IOServiceMatching(string s);

        [DllImport(iokitLibrary, EntryPoint = "IORegistryEntryCreateCFProperty")]
        extern private static IntPtr IORegistryEntryCreateCFProperty(uint entry, IntPtr key, IntPtr allocator, uint options);

        [DllImport(iokitLibrary, EntryPoint = "IOObjectRelease")]
        extern private static int IOObjectRelease(uint o);
        #endregion
    }
}
