/*
 * Names and versions the debug switch and the firmware lookup share: the library's and a driver's
 * assembly version, the folder and name of the debug flag files, the console command that reports
 * the control system's firmware and the reply prefixes of the two processor generations.
 */
using System;
using System.IO;
using System.Reflection;

namespace SOLNOTEC.License
{
    public static class SOLNOTECLicenseFiles
    {
        /// <summary>
        /// Name of the flag file that turns on debug logging for every driver.
        /// </summary>
        public const string debug_CLIENT = "SOLNOTEC.debug";
        /// <summary>
        /// Console command whose reply holds the firmware version.
        /// </summary>
        public const string version = "ver";
        public const string gen3 = "CP3";
        public const string gen4 = "CP4";

        /// <summary>
        /// This library's version, as major.minor.build.
        /// </summary>
        public static string buildVersion => driverVersion(typeof(SOLNOTECLicenseFiles).Assembly);

        /// <summary>
        /// The folder holding the debug flag files: SOLNOTEC_FLAGS when set, else SOLNOTEC in the
        /// temporary folder.
        /// </summary>
        public static string dummyDirectory
        {
            get
            {
                string d = Environment.GetEnvironmentVariable("SOLNOTEC_FLAGS");
                return string.IsNullOrEmpty(d) ? Path.Combine(Path.GetTempPath(), "SOLNOTEC") : d;
            }
        }

        /// <summary>
        /// The assembly's version as major.minor.build (major.minor when it has no build), or an
        /// empty string when it has none.
        /// </summary>
        public static string driverVersion(Assembly assembly)
        {
            Version v = assembly?.GetName().Version;
            if (v == null) return string.Empty;
            return v.Build >= 0 ? v.ToString(3) : v.ToString();
        }
    }
}
