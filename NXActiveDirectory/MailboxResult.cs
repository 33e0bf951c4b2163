namespace NXActiveDirectory
{
    /// <summary>
    /// The outcome of scanning one mailbox; a new one is Unprocessed.
    /// </summary>
    public class MailboxResult
    {
        public MailboxStatus Status { get; set; }
        public string ErrorText { get; set; }
    }
}
