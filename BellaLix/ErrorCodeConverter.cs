using Valmeria.NXPowerLite;
using SharedCS.Counters;

namespace BellaLix
{
    /// <summary>
    /// Maps compression status values to report codes; any status without a case, including
    /// success, becomes DefaultUnknown.
    /// </summary>
    public class ErrorCodeConverter
    {
        public static ErrorCodes.ErrorCode FromNXStatus(NXStatus nxStatus)
        {
            switch (nxStatus)
            {
                case NXStatus.FILE_IS_PASSWORD_PROTECTED:
                    return ErrorCodes.ErrorCode.FileIsPasswordProtected;
                case NXStatus.FILE_IS_PROTECTED_BY_RMS:
                    return ErrorCodes.ErrorCode.FileIsProtectedbyRMS;

                case NXStatus.FILE_IS_DIGITALY_SIGNED:
                // Both signature statuses are reported as one digitally signed code.
                case NXStatus.WORD_FILE_REMOVE_DIGITAL_SIGNATURE:
                    return ErrorCodes.ErrorCode.FileIsDigitalySigned;

                case NXStatus.FILE_SKIP_INCORRECT_NETWORK_BASED_COMPATIBILITY_MODE:
                    return ErrorCodes.ErrorCode.FileHasIncorrectNetworkBaseCompatibilityMode;

                case NXStatus.UNSUPPORTED_IMAGE_FORMAT:
                // An XLSX whose images would change format is reported the same as an unsupported
                // image format.
                case NXStatus.XLSX_OPTIMIZE_CHANGES_IMAGE_FORMAT:
                    return ErrorCodes.ErrorCode.UnsupportImageFormatFailure;

                case NXStatus.FILE_IS_INVALID_FORMAT:
                    return ErrorCodes.ErrorCode.FileIsInvalidFormatType;

                case NXStatus.FILE_IS_XML_SIGNED:
                    return ErrorCodes.ErrorCode.FileIsXmlSigned;

                case NXStatus.FILE_IS_CORRUPT:
                    return ErrorCodes.ErrorCode.FileIsCorrupt;

                case NXStatus.FILE_IS_REMOTELY_STORED:
                    return ErrorCodes.ErrorCode.FileIsRemotelyStored;

                case NXStatus.OUT_OF_MEMORY:
                    return ErrorCodes.ErrorCode.OutOfMemory;

                case NXStatus.GENERAL_EXCEPTION:
                    return ErrorCodes.ErrorCode.GeneralException;

                case NXStatus.FILE_SKIP_SLIDE_IMAGE_CANNOT_BE_COMPRESSED:
                    return ErrorCodes.ErrorCode.SlideImageCannotBeCompressed;

                case NXStatus.FILE_SKIP_IMAGE_CONVERT_FAILED:
                    return ErrorCodes.ErrorCode.ImageConversionFailed;

                case NXStatus.FILE_IS_SKIPPED:
                    return ErrorCodes.ErrorCode.FileIsSkipped;

                case NXStatus.CUSTOM_TEMP_FOLDER_NOT_ACCESSIBLE:
                    return ErrorCodes.ErrorCode.TempFolderNotAccessible;

                case NXStatus.INCORRECT_PRODUCT_VERSION:
                    return ErrorCodes.ErrorCode.OptimisingFilesGeneratedLaterVersion;

                case NXStatus.FILE_IS_TOO_LARGE:
                    return ErrorCodes.ErrorCode.FileIsTooLarge;

                default:
                    return ErrorCodes.ErrorCode.DefaultUnknown;
            }
        }
    }
}
