/*
 * Wraps the raw engine optimiser pointer so that SafeHandle releases it through NXOptRelease;
 * IntPtr.Zero marks a handle that was never filled in.
 */
using System;
using System.Runtime.InteropServices;

namespace Valmeria.NXPowerLite
{
    /// <summary>
    /// An engine optimiser handle, released through NXOptRelease.
    /// </summary>
    public class NXOptSafeHandle : SafeHandle
    {
        public NXOptSafeHandle()
            : base(IntPtr.Zero, true)
        {
        }

        public override bool IsInvalid
        {
            get { return handle == IntPtr.Zero; }
        }

        protected override bool ReleaseHandle()
        {
            IntPtr rawHandle = handle;
            // Release counts as successful only when the engine answers NX_OK.
            return NXErr.NX_OK == NativeMethods.NXOptRelease(out rawHandle);
        }
    }
}
