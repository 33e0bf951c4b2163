namespace SharedCS.Counters
{
    public interface IEstimatedReduction
    {
        int GetPercentageReduction(SupportedFileType.Type fileType);
    }

    /// <summary>
    /// The share of its size a file of each type is expected to lose when optimised, for the
    /// projected figures of a count-only scan.
    /// </summary>
    public class EstimatedReduction : IEstimatedReduction
    {
        public int GetPercentageReduction(SupportedFileType.Type fileType)
        {
            switch (fileType)
            {
                case SupportedFileType.Type.PowerPoint:
                    return 60;
                case SupportedFileType.Type.Word:
                case SupportedFileType.Type.TIFF:
                    return 50;
                case SupportedFileType.Type.Excel:
                case SupportedFileType.Type.PDF:
                    return 40;
                case SupportedFileType.Type.JPEG:
                    return 30;
                case SupportedFileType.Type.ZIP:
                    return 20;
                default:
                    return 0;
            }
        }
    }
}
