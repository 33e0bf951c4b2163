namespace Valmeria.NXPowerLite
{
    /// <summary>
    /// The type the engine found for the last file it optimised.
    /// </summary>
    public enum NXFileType
    {
        NX_FILE_TYPE_UNKNOWN = 0
    }
}
