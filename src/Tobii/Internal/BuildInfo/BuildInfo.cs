namespace Tobii.Internal.BuildInfo
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;

	/// <summary>
	/// Holds the build's version parts as string constants so they can be joined into the const
	/// BuildName at compile time. Every member below is derived from Major, Minor, Release and
	/// Build.
	/// </summary>
	[SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Info", Justification = "The name 'BuildInfo' is acceptable for a BuildInfo.")]
    internal static class VersionInfo
    {
        // NOTE: EVERY CHANGE ON THIS FILE MUST BE COMMITED SEPARATELY!
        //       FAILING TO DO SO WILL RESULT IN VERSIONING ERRORS,
        //       IF SUBMITS ARE OVERWRITTEN BY OTHER SUBMITS DURING BUILDING!
        //
        // NOTE: Updated by the build server!

        /// <summary>
        /// Build Major Revision number.
        /// </summary>
        public const string Major = "1";

        /// <summary>
        /// Build Minor Revision number.
        /// </summary>
        public const string Minor = "6";

        /// <summary>
        /// Build Release number.
        /// </summary>
        public const string Release = "1";

        /// <summary>
        /// Build Build number.
        /// </summary>
        public const string Build = "987";

        /// <summary>
        /// Build version string prefix (e.g. Alpha, Beta etc).
        /// Leave empty for release builds.
        /// </summary>
        public const string Prefix = "";

        /// <summary>
        /// Build version string postfix (alternative to the prefix).
        /// Leave empty for release builds.
        /// </summary>
        public const string Postfix = "";

        /// <summary>
        /// Build Date.
        /// </summary>
        public const string BuildDate = "2018-12-11";

        /// <summary>
        /// Build Time.
        /// </summary>
        public const string BuildTime = "17:28";

        /// <summary>
        /// Revision number for the build.
        /// </summary>
        public const string RevisionNumber = "7918443d1872d4a84a7301335cb15e01c1e9692f";

        /// <summary>
        /// Source code control change list number for the build.
        /// </summary>
        public const string ChangeList = "7918443d1872d4a84a7301335cb15e01c1e9692f";

        /// <summary>
        /// Build Platform.
        /// </summary>
        public const string Platform		= "x64"; // Not used, but required by the installer build.

        /// <summary>
        /// Build Configuration.
        /// </summary>
		public const string Configuration	= "Release"; // Not used, but required by the installer build.

        /// <summary>
        /// The revision number of a developer build (PC revision).
        /// </summary>
        public const string DeveloperBuildRevision = "65534";

        /// <summary>
        /// The complete build name.
        /// </summary>
        public const string BuildName = Major + "." +
                                        Minor + "." +
                                        Release + "." +
                                        Build;

        /// <summary>
        /// Gets build number in the form Major.Minor.Release (without pre/post-fix).
        /// </summary>
        public static string BuildNumber
        {
            // Built on each call from the constants, so the result always matches them.
            get
            {
                // With the current constants this gives "1.6.1". Invariant culture keeps the text
                // independent of the thread's culture.
                return string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}", Major, Minor, Release);
            }
        }

        /// <summary>
        /// Gets version for assembly. E.g. when Build System is building assemblies for signing, this is the version they will get.
        /// </summary>
        public static string AssemblyVersion
        {
            get
            {
                // The assembly version leaves out Build, so a new build number alone does not
                // change it.
                return BuildNumber;
            }
        }

		/// <summary>
		/// Gets build number in the form Major.Minor.Release.Build (without pre/post-fix).
		/// </summary>
		public static string FullBuildNumber
		{
			get
			{
				return string.Format(CultureInfo.InvariantCulture, "{0}.{1}", BuildNumber, Build);
			}
		}

		/// <summary>
		/// Gets whether the build is a developer build or not.
		/// </summary>
        public static bool IsDeveloperBuild
		{
			// This is an exact ordinal string match, so a value with leading zeros or spaces does
			// not count as a developer build.
			get
			{
				// The 65534 Build number indicates a locally built build.
				return Build.Equals(DeveloperBuildRevision);
			}
		}

        /// <summary>
        /// Gets the version.
        /// </summary>
        public static string Version
        {
            get
            {
                // Same text as BuildNumber and AssemblyVersion. It never carries Build, Prefix or
                // Postfix.
                return BuildNumber;
            }
        }
    }

    /// <summary>
    /// Contains company information.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1707:IdentifiersShouldNotContainUnderscores", Justification = "Common and required by the build system.")]
    [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Info", Justification = "The name 'BuildInfo' is acceptable for a BuildInfo.")]
    internal static class CompanyInfo
	{
        /// <summary>
        /// Company name.
        /// </summary>
		public const string Company = "Tobii AB";
		
        /// <summary>
        /// Copyright range string.
        /// </summary>
		public const string CopyrightRange = "2011-2018";
		
        /// <summary>
        /// Copyright string.
        /// </summary>
		public static string Copyright { get { return String.Format(CultureInfo.InvariantCulture, "Copyright {0} {1}", Company, CopyrightRange); } }
	}
}
