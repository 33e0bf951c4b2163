/*
 * Declares the P/Invoke entry points into nxcapi.dll and a set of integer range bounds. An
 * optimizer is created as an NXOptSafeHandle, configured through paired Set/Get calls, run with
 * one of the Optimize calls, and queried afterwards through the GetLastFile calls. Every call
 * returns an NXErr result code. Any output value comes back through an out or ref parameter rather
 * than the return value.
 */
namespace Valmeria.NXPowerLite
{
    /// <summary>
    /// Every import here uses the default DllImport settings apart from two, so parameters only
    /// pass as UTF-16 where a MarshalAs attribute or CharSet says so.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// Neither this call nor NXOptTerminate takes a handle, so they act on the library as a
        /// whole rather than on one optimizer.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("nxcapi.dll")]
        internal static extern NXErr NXOptInitializeInternal(int nProductVersion, int maxOptimizers);
        [System.Runtime.InteropServices.DllImport("nxcapi.dll")]
        internal static extern NXErr NXOptTerminate();
        /// <summary>
        /// With an out SafeHandle parameter, the interop marshaler builds the NXOptSafeHandle
        /// instance itself and stores the native pointer in it. This means the handle type needs a
        /// constructor the marshaler can call.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("nxcapi.dll")]
        internal static extern NXErr NXOptCreate(out NXOptSafeHandle handle);
        /// <summary>
        /// The reliability contract marks this call as one that may fail but will not corrupt
        /// state, which is what a constrained execution region requires of the calls it makes. It
        /// takes a raw IntPtr rather than the safe handle, so the call does not go through the safe
        /// handle marshaling that the other imports use.
        /// </summary>
        [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.MayFail)]
        [System.Runtime.InteropServices.DllImport("nxcapi.dll")]
        internal static extern NXErr NXOptRelease(out System.IntPtr rawHandle);
        /// <summary>
        /// Both file paths are marshaled as null-terminated UTF-16 strings. Because nxStatus is
        /// passed by ref, the caller must assign it before the call, and the library can write
        /// results back into it.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("nxcapi.dll")]
        internal static extern NXErr NXOptOptimize(NXOptSafeHandle handle, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string inputFile, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string outputFile, ref NXStatus nxStatus);
        /// <summary>
        /// Each callback delegate is turned into a native function pointer for the length of the
        /// call. The delegate objects must stay reachable for as long as the library may call them,
        /// or the garbage collector can reclaim them. The data argument is an opaque pointer-sized
        /// value that is passed through as given.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("nxcapi.dll")]
        internal static extern NXErr NXOptOptimizeEx(NXOptSafeHandle handle, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string inputFile, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string outputFile, ref NXStatus nxStatus, Optimizer.NXProgressCallback progressCallback, Optimizer.NXCancelCallback cancelCallback, System.IntPtr data);
        /// <summary>
        /// Takes a single path instead of an input and output pair, and reports back through
        /// nxStatus just as NXOptOptimize does.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("nxcapi.dll")]
        internal static extern NXErr NXOptOptimizeAndReplace(NXOptSafeHandle handle, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string file, ref NXStatus nxStatus);
        /// <summary>
        /// Uses the same callback and data arguments as NXOptOptimizeEx, and the same rule applies
        /// about keeping the delegates alive during the call.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("nxcapi.dll")]
        internal static extern NXErr NXOptOptimizeAndReplaceEx(NXOptSafeHandle handle, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string file, ref NXStatus nxStatus, Optimizer.NXProgressCallback progressCallback, Optimizer.NXCancelCallback cancelCallback, System.IntPtr data);
        /// <summary>
        /// Settings travel as int in both directions. The Set form takes the value directly and the
        /// Get form writes it through an out int, so managed callers convert to and from bool or
        /// other types themselves.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("nxcapi.dll")]
        internal static extern NXErr NXOptSetBlockOnBusy(NXOptSafeHandle handle, int blockOnBusy);
        [System.Runtime.InteropServices.DllImport("nxcapi.dll")]
        internal static extern NXErr NXOptGetBlockOnBusy(NXOptSafeHandle handle, out int blockOnBusy);
        [System.Runtime.InteropServices.DllImport("nxcapi.dll")]
        internal static extern NXErr NXOptSetMSOfficeOnly(NXOptSafeHandle handle, int msOfficeOnly);
        [System.Runtime.InteropServices.DllImport("nxcapi.dll")]
        internal static extern NXErr NXOptGetMSOfficeOnly(NXOptSafeHandle handle, out int msOfficeOnly);
        /// <summary>
        /// The Office, PowerPoint, JPEG and PDF settings that follow all use the same Set/Get pair
        /// shape. Each one is stored against the handle passed in, so settings on one optimizer do
        /// not reach another.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("nxcapi.dll")]
        internal static extern NXErr NXOptSetAllowCroppingOffice(NXOptSafeHandle handle, int allowOfficeCropping);
        [System.Runtime.InteropServices.DllImport("nxcapi.dll")]
        internal static extern NXErr NXOptGetAllowCroppingOffice(NXOptSafeHandle handle, out int allowOfficeCropping);
        [System.Runtime.InteropServices.DllImport("nxcapi.dll")]
        internal static extern NXErr NXOptSetAllowResizingOffice(NXOptSafeHandle handle, int allowResizingOffice);
        [System.Runtime.InteropServices.DllImport("nxcapi.dll")]
        internal static extern NXErr NXOptGetAllowResizingOffice(NXOptSafeHandle handle, out int allowResizingOffice);
        [System.Runtime.InteropServices.DllImport("nxcapi.dll")]
        internal static extern NXErr NXOptSetDotsPerInchOffice(NXOptSafeHandle handle, int dotsPerInchOffice);
        [System.Runtime.InteropServices.DllImport("nxcapi.dll")]
        internal static extern NXErr NXOptGetDotsPerInchOffice(NXOptSafeHandle handle, out int dotsPerInchOffice);
        [System.Runtime.InteropServices.DllImport("nxcapi.dll")]
        internal static extern NXErr NXOptSetAllowRemoveHiddenContentOffice(NXOptSafeHandle handle, int allowRemoveHiddenContentOffice);
        [System.Runtime.InteropServices.DllImport("nxcapi.dll")]
        internal static extern NXErr NXOptGetAllowRemoveHiddenContentOffice(NXOptSafeHandle handle, out int allowRemoveHiddenContentOffice);
        [System.Runtime.InteropServices.DllImport("nxcapi.dll")]
        internal static extern NXErr NXOptSetAllowJPEGConversionOffice(NXOptSafeHandle handle, int allowJPEGConversionOffice);
        [System.Runtime.InteropServices.DllImport("nxcapi.dll")]
        internal static extern NXErr NXOptGetAllowJPEGConversionOffice(NXOptSafeHandle handle, out int allowJPEGConversionOffice);
        [System.Runtime.InteropServices.DllImport("nxcapi.dll")]
        internal static extern NXErr NXOptSetJPEGQualityOffice(NXOptSafeHandle handle, int jpegQualityOffice);
        [System.Runtime.InteropServices.DllImport("nxcapi.dll")]
        internal static extern NXErr NXOptGetJPEGQualityOffice(NXOptSafeHandle handle, out int jpegQualityOffice);
        /// <summary>
        /// The target screen height and width are set and read as two separate calls, so a caller
        /// changing both makes two calls.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("nxcapi.dll")]
        internal static extern NXErr NXOptSetTargetScreenHeightPowerPoint(NXOptSafeHandle handle, int targetHeight);
        [System.Runtime.InteropServices.DllImport("nxcapi.dll")]
        internal static extern NXErr NXOptGetTargetScreenHeightPowerPoint(NXOptSafeHandle handle, out int targetHeight);
        [System.Runtime.InteropServices.DllImport("nxcapi.dll")]
        internal static extern NXErr NXOptSetTargetScreenWidthPowerPoint(NXOptSafeHandle handle, int targetWidth);
        [System.Runtime.InteropServices.DllImport("nxcapi.dll")]
        internal static extern NXErr NXOptGetTargetScreenWidthPowerPoint(NXOptSafeHandle handle, out int targetWidth);
        [System.Runtime.InteropServices.DllImport("nxcapi.dll")]
        internal static extern NXErr NXOptSetAllowResizingJPEG(NXOptSafeHandle handle, int allowResizingJPEG);
        [System.Runtime.InteropServices.DllImport("nxcapi.dll")]
        internal static extern NXErr NXOptGetAllowResizingJPEG(NXOptSafeHandle handle, out int allowResizingJPEG);
        [System.Runtime.InteropServices.DllImport("nxcapi.dll")]
        internal static extern NXErr NXOptSetMinPixelSizeJPEG(NXOptSafeHandle handle, int minPixelSizeJPEG);
        [System.Runtime.InteropServices.DllImport("nxcapi.dll")]
        internal static extern NXErr NXOptGetMinPixelSizeJPEG(NXOptSafeHandle handle, out int minPixelSizeJPEG);
        [System.Runtime.InteropServices.DllImport("nxcapi.dll")]
        internal static extern NXErr NXOptSetJPEGQualityJPEG(NXOptSafeHandle handle, int jpegQualityJPEG);
        [System.Runtime.InteropServices.DllImport("nxcapi.dll")]
        internal static extern NXErr NXOptGetJPEGQualityJPEG(NXOptSafeHandle handle, out int jpegQualityJPEG);
        [System.Runtime.InteropServices.DllImport("nxcapi.dll")]
        internal static extern NXErr NXOptSetAllowRemoveMetadataJPEG(NXOptSafeHandle handle, int allowRemoveMetadataJPEG);
        [System.Runtime.InteropServices.DllImport("nxcapi.dll")]
        internal static extern NXErr NXOptGetAllowRemoveMetadataJPEG(NXOptSafeHandle handle, out int allowRemoveMetadataJPEG);
        /// <summary>
        /// Like the other JPEG settings, the longest dimension is a single int per handle, passed
        /// in by Set and written back through out by Get.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("nxcapi.dll")]
        internal static extern NXErr NXOptSetLongestDimensionJPEG(NXOptSafeHandle handle, int longestDimensionJPEG);
        [System.Runtime.InteropServices.DllImport("nxcapi.dll")]
        internal static extern NXErr NXOptGetLongestDimensionJPEG(NXOptSafeHandle handle, out int longestDimensionJPEG);
        [System.Runtime.InteropServices.DllImport("nxcapi.dll")]
        internal static extern NXErr NXOptSetAllowResizingPDF(NXOptSafeHandle handle, int allowResizingPDF);
        [System.Runtime.InteropServices.DllImport("nxcapi.dll")]
        internal static extern NXErr NXOptGetAllowResizingPDF(NXOptSafeHandle handle, out int allowResizingPDF);
        [System.Runtime.InteropServices.DllImport("nxcapi.dll")]
        internal static extern NXErr NXOptSetAllowJPEGConversionPDF(NXOptSafeHandle handle, int allowJPEGConversionPDF);
        [System.Runtime.InteropServices.DllImport("nxcapi.dll")]
        internal static extern NXErr NXOptGetAllowJPEGConversionPDF(NXOptSafeHandle handle, out int allowJPEGConversionPDF);
        [System.Runtime.InteropServices.DllImport("nxcapi.dll")]
        internal static extern NXErr NXOptSetAllowASCIIToBinaryPDF(NXOptSafeHandle handle, int allowASCIIToBinaryPDF);
        [System.Runtime.InteropServices.DllImport("nxcapi.dll")]
        internal static extern NXErr NXOptGetAllowASCIIToBinaryPDF(NXOptSafeHandle handle, out int allowASCIIToBinaryPDF);
        [System.Runtime.InteropServices.DllImport("nxcapi.dll")]
        internal static extern NXErr NXOptSetAllowRemoveHiddenContentPDF(NXOptSafeHandle handle, int allowRemoveHiddenContentPDF);
        [System.Runtime.InteropServices.DllImport("nxcapi.dll")]
        internal static extern NXErr NXOptGetAllowRemoveHiddenContentPDF(NXOptSafeHandle handle, out int allowRemoveHiddenContentPDF);
        [System.Runtime.InteropServices.DllImport("nxcapi.dll")]
        internal static extern NXErr NXOptSetDotsPerInchPDF(NXOptSafeHandle handle, int dotsPerInchPDF);
        [System.Runtime.InteropServices.DllImport("nxcapi.dll")]
        internal static extern NXErr NXOptGetDotsPerInchPDF(NXOptSafeHandle handle, out int dotsPerInchPDF);
        [System.Runtime.InteropServices.DllImport("nxcapi.dll")]
        internal static extern NXErr NXOptSetJPEGQualityPDF(NXOptSafeHandle handle, int jpegQualityPDF);
        [System.Runtime.InteropServices.DllImport("nxcapi.dll")]
        internal static extern NXErr NXOptGetJPEGQualityPDF(NXOptSafeHandle handle, out int jpegQualityPDF);
        /// <summary>
        /// The extension filter is sent as one null-terminated UTF-16 string, so any list of
        /// extensions must already be joined into that one string by the caller.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("nxcapi.dll")]
        internal static extern NXErr NXOptSetArchiveEntryExtensionFilter(NXOptSafeHandle handle, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string extensionString);
        /// <summary>
        /// With CharSet.Unicode, the StringBuilder is marshaled as a writable UTF-16 buffer.
        /// bufferSize passes by ref, so the caller supplies a size going in and can read back
        /// whatever value the library writes there.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("nxcapi.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern NXErr NXOptGetArchiveEntryExtensionFilter(NXOptSafeHandle handle, System.Text.StringBuilder buffer, ref int bufferSize);
        /// <summary>
        /// Uses the same buffer and size-in/size-out pattern as
        /// NXOptGetArchiveEntryExtensionFilter, so a caller reads both strings the same way.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("nxcapi.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern NXErr NXOptGetSupportedExtensions(NXOptSafeHandle handle, System.Text.StringBuilder buffer, ref int bufferSize);
        /// <summary>
        /// These GetLastFile queries take only the handle and return values through out parameters.
        /// They read state held on that handle rather than taking a file argument.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("nxcapi.dll")]
        internal static extern NXErr NXOptGetLastFileHadHiddenContent(NXOptSafeHandle handle, out int lastFileHadHiddenContent);
        [System.Runtime.InteropServices.DllImport("nxcapi.dll")]
        internal static extern NXErr NXOptGetLastFileHiddenContentRemoved(NXOptSafeHandle handle, out int lastFileHiddenContentRemoved);
        /// <summary>
        /// The file type comes back through out as the NXFileType enum, so its size must match what
        /// the library writes.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("nxcapi.dll")]
        internal static extern NXErr NXOptGetLastFileType(NXOptSafeHandle handle, out NXFileType fileType);
    }

    /// <summary>
    /// Splits the integer space from 0 up to 4000 into four adjacent bands of 1000, named for
    /// general errors, internal errors, status codes and reserved values.
    /// </summary>
    internal static class nxrange
    {
        /// <summary>
        /// Each END equals the next band's START, so the bounds only avoid overlap when read as
        /// half-open, with START included and END excluded. Read that way, a value of 1000 falls
        /// only in the internal band and 2500 falls in the status band.
        /// </summary>
        public const int GENERAL_ERRORS_START = 0;
        public const int GENERAL_ERRORS_END = 1000;
        public const int INTERNAL_ERRORS_START = 1000;
        public const int INTERNAL_ERRORS_END = 2000;
        public const int STATUS_CODES_START = 2000;
        public const int STATUS_CODES_END = 3000;
        /// <summary>
        /// The reserved band, 3000 up to 4000, is the last one defined. A value of 4000 or above,
        /// or below 0, falls in none of the bands.
        /// </summary>
        public const int RESERVED_START = 3000;
        public const int RESERVED_END = 4000;
    }
}
