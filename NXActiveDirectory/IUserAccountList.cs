using System.Collections.Generic;

namespace NXActiveDirectory
{
    /// <summary>
    /// One mailbox of the account list.
    /// </summary>
    public interface IUserAccount
    {
        MailboxStatus EnumStatus { get; }
        string UserPrincipalName { get; }
    }

    /// <summary>
    /// The mailboxes a run scans, each with its state.
    /// </summary>
    public interface IUserAccountList
    {
        int NumAccounts { get; }
        int NumAccountsProcessed { get; }
        List<IUserAccount> AllAccounts();
        IUserAccount GetFirstUnprocessedAccount();
        IUserAccount NthAccount(int nAccount);
        void ResetStatusForAccounts();

        /// <summary>
        /// Gives the first account in startStatus the result's status and error text.
        /// </summary>
        void MoveNext(MailboxStatus startStatus, MailboxResult result);

        void SetScanFatalException();
    }

    /// <summary>
    /// Replaces the account list with the directory's mail addresses.
    /// </summary>
    public interface IAccountListInitialiser
    {
        void InitialiseAccountList(IEnumerable<string> names);
    }

    public interface IAccountTotalProvider
    {
    }
}
