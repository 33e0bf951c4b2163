/*
 * Wraps one engine optimiser handle. The constructor creates it through NXOptCreate, the
 * properties push each setting to the engine, OptimizeEx runs one file, and Dispose releases the
 * handle. Every engine call goes through ThrowIfFailed, so a failed call surfaces as
 * NXPowerLiteException, while the outcome for a file comes back as an NXStatus.
 */
using System;

namespace Valmeria.NXPowerLite
{
    /// <summary>
    /// One engine optimiser: its settings, then OptimizeEx for each file.
    /// </summary>
    public class Optimizer : IDisposable
    {
        /// <summary>
        /// The engine calls these during OptimizeEx, so the instances the caller passes must stay
        /// reachable while it runs, and OptimizeEx ensures that.
        /// </summary>
        public delegate void NXProgressCallback(uint total, uint done);
        public delegate bool NXCancelCallback();

        private readonly NXOptSafeHandle _handle;

        public Optimizer()
        {
            // A failed create throws from the constructor, so the caller gets no object to
            // dispose; the marshaller fills the SafeHandle through the out parameter.
            NXPowerLiteException.ThrowIfFailed(NativeMethods.NXOptCreate(out _handle));
        }

        public void Dispose()
        {
            // Disposing the SafeHandle runs its ReleaseHandle, which calls NXOptRelease.
            _handle.Dispose();
        }

        public NXStatus OptimizeEx(string inputFile, string outputFile, NXProgressCallback progressCallback, NXCancelCallback cancelCallback)
        {
            // Seeded with NX_SUCCESS and passed by ref for the engine to overwrite with the file's
            // outcome.
            NXStatus status = NXStatus.NX_SUCCESS;
            // A result other than NX_OK throws before status is returned; otherwise status carries
            // the outcome for this file.
            NXPowerLiteException.ThrowIfFailed(NativeMethods.NXOptOptimizeEx(_handle, inputFile, outputFile, ref status, progressCallback, cancelCallback, IntPtr.Zero));
            // Keeps both delegates alive until the native call has returned; without this, the
            // collector could free them while the engine still holds pointers to them.
            GC.KeepAlive(progressCallback);
            GC.KeepAlive(cancelCallback);
            return status;
        }

        /// <summary>
        /// The engine takes its boolean settings as ints: true becomes 1 and false becomes 0.
        /// </summary>
        private static int ToInt(bool value)
        {
            return value ? 1 : 0;
        }

        /// <summary>
        /// These setters are write-only: each one sends its value to the engine at once and throws
        /// NXPowerLiteException if the engine rejects it.
        /// </summary>
        public bool AllowCroppingOffice { set { NXPowerLiteException.ThrowIfFailed(NativeMethods.NXOptSetAllowCroppingOffice(_handle, ToInt(value))); } }
        public bool AllowResizingOffice { set { NXPowerLiteException.ThrowIfFailed(NativeMethods.NXOptSetAllowResizingOffice(_handle, ToInt(value))); } }
        public bool AllowRemoveHiddenContentOffice { set { NXPowerLiteException.ThrowIfFailed(NativeMethods.NXOptSetAllowRemoveHiddenContentOffice(_handle, ToInt(value))); } }
        public bool AllowJPEGConversionOffice { set { NXPowerLiteException.ThrowIfFailed(NativeMethods.NXOptSetAllowJPEGConversionOffice(_handle, ToInt(value))); } }
        public bool AllowResizingJPEG { set { NXPowerLiteException.ThrowIfFailed(NativeMethods.NXOptSetAllowResizingJPEG(_handle, ToInt(value))); } }
        public bool AllowRemoveMetadataJPEG { set { NXPowerLiteException.ThrowIfFailed(NativeMethods.NXOptSetAllowRemoveMetadataJPEG(_handle, ToInt(value))); } }
        public bool AllowResizingPDF { set { NXPowerLiteException.ThrowIfFailed(NativeMethods.NXOptSetAllowResizingPDF(_handle, ToInt(value))); } }
        public bool AllowJPEGConversionPDF { set { NXPowerLiteException.ThrowIfFailed(NativeMethods.NXOptSetAllowJPEGConversionPDF(_handle, ToInt(value))); } }
        public bool AllowRemoveHiddenContentPDF { set { NXPowerLiteException.ThrowIfFailed(NativeMethods.NXOptSetAllowRemoveHiddenContentPDF(_handle, ToInt(value))); } }
        public bool MSOfficeOnly { set { NXPowerLiteException.ThrowIfFailed(NativeMethods.NXOptSetMSOfficeOnly(_handle, ToInt(value))); } }
        public bool AllowASCIIToBinaryPDF { set { NXPowerLiteException.ThrowIfFailed(NativeMethods.NXOptSetAllowASCIIToBinaryPDF(_handle, ToInt(value))); } }

        public int JPEGQualityOffice { set { NXPowerLiteException.ThrowIfFailed(NativeMethods.NXOptSetJPEGQualityOffice(_handle, value)); } }
        public int DotsPerInchOffice { set { NXPowerLiteException.ThrowIfFailed(NativeMethods.NXOptSetDotsPerInchOffice(_handle, value)); } }
        public int JPEGQualityJPEG { set { NXPowerLiteException.ThrowIfFailed(NativeMethods.NXOptSetJPEGQualityJPEG(_handle, value)); } }
        public int MinPixelSizeJPEG { set { NXPowerLiteException.ThrowIfFailed(NativeMethods.NXOptSetMinPixelSizeJPEG(_handle, value)); } }
        public int DotsPerInchPDF { set { NXPowerLiteException.ThrowIfFailed(NativeMethods.NXOptSetDotsPerInchPDF(_handle, value)); } }
        public int JPEGQualityPDF { set { NXPowerLiteException.ThrowIfFailed(NativeMethods.NXOptSetJPEGQualityPDF(_handle, value)); } }

        public string ArchiveEntryExtensionFilter { set { NXPowerLiteException.ThrowIfFailed(NativeMethods.NXOptSetArchiveEntryExtensionFilter(_handle, value)); } }

        /// <summary>
        /// Unlike the other settings, this one and the width can be read back; each get asks the
        /// engine for its current value.
        /// </summary>
        public int TargetScreenHeightPowerPoint
        {
            get
            {
                int value;
                NXPowerLiteException.ThrowIfFailed(NativeMethods.NXOptGetTargetScreenHeightPowerPoint(_handle, out value));
                return value;
            }
            set { NXPowerLiteException.ThrowIfFailed(NativeMethods.NXOptSetTargetScreenHeightPowerPoint(_handle, value)); }
        }

        public int TargetScreenWidthPowerPoint
        {
            get
            {
                int value;
                NXPowerLiteException.ThrowIfFailed(NativeMethods.NXOptGetTargetScreenWidthPowerPoint(_handle, out value));
                return value;
            }
            set { NXPowerLiteException.ThrowIfFailed(NativeMethods.NXOptSetTargetScreenWidthPowerPoint(_handle, value)); }
        }
    }
}
