using Microsoft.Exchange.WebServices.Data;
using NXActiveDirectory;

namespace NXExchangeShared.Scanner
{
    /// <summary>
    /// Don't like the scanner passing strings in exceptions to log messages.
    /// Makes them difficult to localise.
    /// Rather it should pass out the objects of context it was working on when the error occurred.
    /// And then client can localise the message and construct out of these objects.
    /// </summary>
    public interface IContextInfo
    {
        /// <summary>
        /// Sets the current item id scanner is operating on.
        /// </summary>
        ItemId CurrentItemId { set; }

        /// <summary>
        /// Sets the current attachment name scanner is on.
        /// </summary>
        string CurrentAttachmentName { set; }

        /// <summary>
        /// Sets the current folder name the scanner is on.
        /// </summary>
        string CurrentFolderName { set; }

        /// <summary>
        /// Sets the current folder root the scanner is on.
        /// </summary>
        string CurrentFolderRoot { set; }

        /// <summary>
        /// Sets the current user account the scanner is operating on.
        /// </summary>
        IUserAccount CurrentUserAccount { set; }

        /// <summary>
        /// Gets a context record comprising a concatentation of the string representations of all the properties in this object.
        /// </summary>
        string ToString();
    }
}
