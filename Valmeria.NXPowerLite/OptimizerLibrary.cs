using System;

namespace Valmeria.NXPowerLite
{
    /// <summary>
    /// Initialises the engine for its lifetime; Optimizer objects are created inside it.
    /// </summary>
    public class OptimizerLibrary : IDisposable
    {
        public OptimizerLibrary(int productVersion, int maxOptimizers)
        {
            NXPowerLiteException.ThrowIfFailed(NativeMethods.NXOptInitializeInternal(productVersion, maxOptimizers));
        }

        public void Dispose()
        {
            NativeMethods.NXOptTerminate();
        }
    }
}
