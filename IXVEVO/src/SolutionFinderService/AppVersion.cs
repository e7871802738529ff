namespace IXVEVO.SolutionFinderService
{
    /// <summary>
    /// Each field is a ushort, so each part holds 0 to 65535.
    /// </summary>
    public struct AppVersion
    {
        public ushort Major; //	Major version number of the compiled assembly.
        public ushort Minor; //	Minor version number of the compiled assembly.
        public ushort Build; //	Build number of the compiled assembly.
        public ushort Revision; //	Revision number of the compiled assembly.
    }
}
