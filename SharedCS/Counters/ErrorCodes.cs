namespace SharedCS.Counters
{
    public static class ErrorCodes
    {
        /// <summary>
        /// Why an attachment was not optimised. A failure is counted under "Error" + the name, so
        /// every name has a value of its own.
        /// </summary>
        public enum ErrorCode
        {
            NoError,
            FileIsPasswordProtected,
            FileIsProtectedbyRMS,
            FileIsDigitalySigned,
            FileHasIncorrectNetworkBaseCompatibilityMode,
            UnsupportImageFormatFailure,
            FileIsInvalidFormatType,
            FileIsXmlSigned,
            FileIsCorrupt,
            FileIsRemotelyStored,
            OutOfMemory,
            GeneralException,
            SlideImageCannotBeCompressed,
            ImageConversionFailed,
            FileIsSkipped,
            TempFolderNotAccessible,
            OptimisingFilesGeneratedLaterVersion,
            FileIsTooLarge,
            DefaultUnknown
        }
    }
}
