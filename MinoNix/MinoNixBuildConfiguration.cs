// To switch between Yellow and Blue:
//
// Update build configuration file for both the port (i.e. this file)
// as well as the port client (i.e. the file name includes the word WaitForByte)
// - Public Build: Change SetAsPublicBuild to True for the Yellow port and false for the Blue Port
// - PortClient Build: Up its value if you are making a change
// - Port Build. Up its value if you are making a change
namespace MinoNix
{
    /// <summary>
    /// These are compile-time constants; with SetAsPublicBuild true, SerialIO's _IsTraceEnabled
    /// always returns false, so its gated trace lines are never written.
    /// </summary>
    internal class MinoNixBuildConfiguration
    {
        public const bool SetAsPublicBuild = true;  // Yellow = True; Blue = False (preferred for development)
        public const string PortClientBuild = "MinoNix: AT89LP Developer Studio. Blue.";
        public const string PortBuild = "MinoNix. Blue.";
    }
}
