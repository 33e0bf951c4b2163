/*
 * Turns any engine result other than NX_OK into an exception whose message names the NXErr value,
 * so wrappers can check each call with ThrowIfFailed.
 */
using System;

namespace Valmeria.NXPowerLite
{
    /// <summary>
    /// An engine call returned an error.
    /// </summary>
    public class NXPowerLiteException : Exception
    {
        public NXPowerLiteException(NXErr error)
            : base("Optimiser engine call failed: " + error)
        {
        }

        internal static void ThrowIfFailed(NXErr error)
        {
            if (NXErr.NX_OK != error)
            {
                throw new NXPowerLiteException(error);
            }
        }
    }
}
