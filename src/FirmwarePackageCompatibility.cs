using System;
using System.Text;

namespace Tobii.Research
{
    /// <summary>
    /// Contains details on whether a firmware update package is compatible with a device.
    /// </summary>
    public class FirmwarePackageCompatibility
    {
        /// <summary>
        /// Gets whether the model of the eye tracker matches the model the package is supposed to be uploaded to.
        /// </summary>
        public bool MatchModel { get; private set; }

        /// <summary>
        /// Gets the firmware version running on the device.
        /// </summary>
        public Version FirmwareVersionOnDevice { get; private set; }

        /// <summary>
        /// Gets the firmware version contained in the package.
        /// </summary>
        public Version FirmwareVersionInPackage { get; private set; }

        /// <summary>
        /// Gets how the firmware version contained in the package compares with the firmware version running on the device.
        /// If &gt; 0 the firmware package version is newer than the device version, if == 0 they are identical and if &lt; 0 the package version is older.
        /// </summary>
        public VersionComparison VersionComparison { get; private set; }

        /// <summary>
        /// VersionComparison is passed in as given. It is not derived from the two parsed versions.
        /// </summary>
        internal FirmwarePackageCompatibility(bool matchModel, string firmwareVersionOnDevice, string firmwareVersionInPackage, VersionComparison versionComparison)
        {
            MatchModel = matchModel;
            // Both version strings are trimmed before parsing, because Version accepts only
            // dot-separated numbers.
            FirmwareVersionOnDevice = new Version(FormatVersionString(firmwareVersionOnDevice));
            FirmwareVersionInPackage = new Version(FormatVersionString(firmwareVersionInPackage));
            this.VersionComparison = versionComparison;
        }

        /// <summary>
        /// The input must not be null, because its Length is read first.
        /// </summary>
        private static string FormatVersionString(string versionString)
        {
            // The capacity equals the input length, which is the most this method can append.
            var formattedString = new StringBuilder(versionString.Length);
            foreach (var c in versionString)
            {
                // Stops at the first character that is neither a digit nor a dot, and drops
                // everything after it. For example, "1.2.3-beta5" gives "1.2.3".
                if (c != '.' && (c < '0' || c > '9'))
                    break;
                formattedString.Append(c);
            }
            // A result with fewer than two numeric parts, such as "5" or an empty string, makes
            // the Version constructor throw.
            return formattedString.ToString();
        }
    }
}
