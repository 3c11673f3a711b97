// Stand-in written for this project for the MediaFoundation .NET wrapper: only the start and
// shutdown calls the program makes, passed straight to Windows' mfplat.dll.
using System.Runtime.InteropServices;

namespace MediaFoundation
{
    /// <summary>Flags for MFExtern.MFStartup (MFSTARTUP_FULL in mfapi.h).</summary>
    public enum MFStartup
    {
        Full = 0
    }

    public static class MFExtern
    {
        /// <summary>Starts Media Foundation; returns the HRESULT.</summary>
        [DllImport("mfplat.dll", ExactSpelling = true)]
        public static extern int MFStartup(int version, MFStartup flags);

        /// <summary>Shuts Media Foundation down; returns the HRESULT.</summary>
        [DllImport("mfplat.dll", ExactSpelling = true)]
        public static extern int MFShutdown();
    }
}
