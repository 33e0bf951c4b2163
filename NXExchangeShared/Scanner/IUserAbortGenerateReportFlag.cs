/*
 * Holds one read-write flag recording whether the user aborted report generation.
 */
namespace NXExchangeShared.Scanner
{
        public interface IUserAbortGenerateReportFlag
        {
            bool UserAbortGenerateReport { get; set; }
        }      
}
