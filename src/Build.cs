/// <summary>
/// The build's version, shown by DisplayVersion and sent with the analytics start event. A major
/// version of 0 marks a pre-release (minor 9 beta, 8 alpha, lower pre-alpha).
/// </summary>
public static class Build
{
    public static class Version
    {
        public static readonly int majorVersion = 1;
        public static readonly int minorVersion = 0;

        /// <summary>
        /// "major.minor", e.g. "1.0".
        /// </summary>
        public static readonly string VersionString = majorVersion + "." + minorVersion;
    }
}
