namespace Valmeria.NXPowerLite
{
    /// <summary>
    /// Result of every engine call. 0 is success; other codes fall in the bands of nxrange.
    /// </summary>
    public enum NXErr
    {
        NX_OK = nxrange.GENERAL_ERRORS_START,
        NX_ERR_INVALID_ARGUMENT = 1,
        NX_ERR_INVALID_HANDLE = 2,
        NX_ERR_NOT_INITIALIZED = 3,
        NX_ERR_INTERNAL = nxrange.INTERNAL_ERRORS_START
    }
}
