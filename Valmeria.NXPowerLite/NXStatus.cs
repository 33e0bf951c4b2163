namespace Valmeria.NXPowerLite
{
    /// <summary>
    /// Outcome of one optimisation. Apart from success, the codes lie in the status band of nxrange.
    /// </summary>
    public enum NXStatus
    {
        NX_SUCCESS = 0,
        NX_USER_CANCELLED = nxrange.STATUS_CODES_START,
        FILE_IS_PASSWORD_PROTECTED,
        FILE_IS_PROTECTED_BY_RMS,
        FILE_IS_DIGITALY_SIGNED,
        WORD_FILE_REMOVE_DIGITAL_SIGNATURE,
        FILE_SKIP_INCORRECT_NETWORK_BASED_COMPATIBILITY_MODE,
        UNSUPPORTED_IMAGE_FORMAT,
        XLSX_OPTIMIZE_CHANGES_IMAGE_FORMAT,
        FILE_IS_INVALID_FORMAT,
        FILE_IS_XML_SIGNED,
        FILE_IS_CORRUPT,
        FILE_IS_REMOTELY_STORED,
        OUT_OF_MEMORY,
        GENERAL_EXCEPTION,
        FILE_SKIP_SLIDE_IMAGE_CANNOT_BE_COMPRESSED,
        FILE_SKIP_IMAGE_CONVERT_FAILED,
        FILE_IS_SKIPPED,
        CUSTOM_TEMP_FOLDER_NOT_ACCESSIBLE,
        INCORRECT_PRODUCT_VERSION,
        FILE_IS_TOO_LARGE
    }
}
