using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Net;
using Microsoft.Exchange.WebServices.Data;
using System.Net.Security;
using NXActiveDirectory;
using SharedCS;
using NXExchangeShared.Scanner;

namespace NXExchangeShared.ExchangeService
{
  /// <summary>
  /// Wraps one EWS ExchangeService. SetProperties must run before any other member, because every
  /// call goes through _service. The instance impersonates one mailbox at a time, so calls made for
  /// different users must not overlap.
  /// </summary>
  public class NXExchangeService : INXExchangeService
  {
    private Microsoft.Exchange.WebServices.Data.ExchangeService _service;
    private string _exchangeUrl;
    private string _host;
    private ExchangeCertificateException _certException;

    public bool TraceEnabled
    {
      // Both trace setters need SetProperties to have run first, since _service is null until
      // then.
      set { _service.TraceEnabled = value; }
    }

    public TraceFlags TraceFlags
    {
      set { _service.TraceFlags = value; }
    }

    public NXExchangeService()
    {
    }
    
    public void SetProperties(string exchangeUrl, WebCredentials credentials)
    {
      _exchangeUrl = exchangeUrl;
      // Exchange Web Services uses it's own certificate validation callback.
      ServicePointManager.ServerCertificateValidationCallback = CertificateValidationCallBack;
      // this is the certificate validation used by Exchange Services
      
      _service = new Microsoft.Exchange.WebServices.Data.ExchangeService(ExchangeVersion.Exchange2010_SP1);
      _service.Url = new Uri(_exchangeUrl);
      _service.Credentials = credentials;
      // Only the supplied service-account credentials are sent, never the identity of the running
      // process.
      _service.UseDefaultCredentials = false;
      _service.TraceListener = new TraceListener();
      _service.TraceEnabled = false;

      // Host is cached from the URL here. The Host setter can overwrite it later without changing
      // _service.Url.
      _host = _service.Url.Host;
    }

    /// <summary>
    /// Classifies the result of the test bind in TestExchangeAccount. VerifyImpersonation retries
    /// only ErrorConnectionOther and ErrorOther.
    /// </summary>
    private enum ExchangeConnectionErrorType { NoError, ErrorNoImpersonationRights, ErrorConnectionOther,
                                               ErrorNoMailboxInExchange, ErrorUnsupportedExchangeLocation, ErrorOther }

    /// <summary>
    /// Attempt to bind to a folder in a user's mailbox - if no exceptions, connection to Exchange server is good
    /// </summary>
    /// <param name="strError">return string may contain errors</param>
    /// <param name="strAccountName">Account UPN - used for error logging</param>
    /// <returns>true = no errors</returns>
    private ExchangeConnectionErrorType TestExchangeAccount(out string strError, string strAccountName)
    {
      // strError stays empty on success and is otherwise set to "<exception type>: <message>".
      strError = "";
      ExchangeConnectionErrorType exchangeConnErrType = ExchangeConnectionErrorType.NoError;
      try
      {
        // "Dummy" call to server
        Folder.Bind(_service, WellKnownFolderName.MsgFolderRoot);
      }
      catch (ServiceResponseException sre)
      {
        strError = sre.GetType().FullName + ": " + sre.Message;

        if (ServiceError.ErrorImpersonateUserDenied == sre.ErrorCode ||
            ServiceError.ErrorImpersonationDenied == sre.ErrorCode ||
            ServiceError.ErrorImpersonationFailed == sre.ErrorCode)
        {
          SharedCS.NXLogger.LogError("Impersonation error for account " + strAccountName + ":  " + sre.GetType().FullName + ", " + sre.Message);
          exchangeConnErrType = ExchangeConnectionErrorType.ErrorNoImpersonationRights;
        }
        else if (ServiceError.ErrorNonExistentMailbox == sre.ErrorCode)
        {
          SharedCS.NXLogger.LogError("No Exchange mailbox exists for account " + strAccountName + ":  " + sre.GetType().FullName + ", " + sre.Message);
          exchangeConnErrType = ExchangeConnectionErrorType.ErrorNoMailboxInExchange;
        }
        else if (ServiceError.ErrorIncorrectSchemaVersion == sre.ErrorCode)
        {
          SharedCS.NXLogger.LogError("Mailbox is on an unsupported Exchange server " + strAccountName + ":  " + sre.GetType().FullName + ", " + sre.Message);
          exchangeConnErrType = ExchangeConnectionErrorType.ErrorUnsupportedExchangeLocation;
        }
        else
        {
          SharedCS.NXLogger.LogError("Other ServiceResponseException testing impersonation rights " + strAccountName + ":  " + sre.GetType().FullName + ", " + sre.Message + " ServiceError " + sre.ErrorCode);
          exchangeConnErrType = ExchangeConnectionErrorType.ErrorConnectionOther;
        }
      }
      catch (Exception exOther)
      {
        SharedCS.NXLogger.LogError("Other Exception testing impersonation rights " + strAccountName + ":  " + exOther.GetType().FullName + ", " + exOther.Message);
        strError = exOther.GetType().FullName + ": " + exOther.Message;
        exchangeConnErrType = ExchangeConnectionErrorType.ErrorOther;
      }
      return exchangeConnErrType;
    }

    /// <summary>
    /// Verify that impersonation is performed for all users in user list.
    /// The app.ConvertId("Placeholder", EwsId.IdFormat.EwsId) that was being used was no good here as it was giving 
    /// us false positives.  Use a Folder.Bind instead
    /// 
    /// Microsoft have advised:
    /// Since the Folder.Bind request does not make a request to the backwards-compatible API, this could inadvertently
    /// remove detection of a problem case.  Potential possible issues they have encountered include the impersonated user
    /// does not exist; the service account doesn't have privilege to impersonate; incorrectly configured service account 
    /// group policy; impersonation roles either do not exist or are not configured correctly for the Exchange EWS virtual
    /// directory; wrong SID being passed, bad password, or the service account does not have Local Policy -> User Rights-> 
    /// Act as part of the operating system permissions on the client machine.
    /// </summary>
    /// <param name="iUserAccountList">IUserAccountList containing all users</param>
    /// <param name="strError">string error</param>
    /// <param name="numMailboxesNoImpersonation">Number of mailboxes failing impersonation</param>
    public void VerifyImpersonation(IUserAccountList iUserAccountList,
                                    out string strError, out int numMailboxesNoImpersonation,
                                    out List<IUserAccount> unsupportedAccountList)
    {
      strError = "";
      numMailboxesNoImpersonation = 0;
      unsupportedAccountList = new List<IUserAccount>();

      for (int indexer = 0; indexer < iUserAccountList.NumAccounts; ++indexer)
      {
        // A null entry ends the whole verification early. Accounts after it are never checked, and
        // the counts cover only the accounts checked so far.
        IUserAccount ia = iUserAccountList.NthAccount(indexer);
        if (null == ia)
        {
          strError = String.Format("Bounds error accessing NthAccount of user accounts list! Total count is {0} and index is {1}", iUserAccountList.NumAccounts, indexer);
          SharedCS.NXLogger.LogInfo(strError);
          return;
        }

        // This changes the shared _service, so every later call on this instance acts as this
        // account until SetImpersonation is called again.
        SetImpersonation(ia);

        // At most two attempts per account, one second apart. Only ErrorConnectionOther and
        // ErrorOther lead to a second attempt.
        int numTries = 2;
        bool hadError = false;
        string strErrorTemp = "";
        for (int iTry = 0; iTry < numTries; ++iTry)
        {
          if (0 < iTry)
          {
            // Give exchange server a second to catch it's breath before trying again
            System.Threading.Thread.Sleep(1000);
          }
          ExchangeConnectionErrorType exchangeConnError = TestExchangeAccount(out strErrorTemp, ia.UserPrincipalName);
          hadError = false;

          // ErrorNoImpersonationRights is the only exchangeConnError that it makes any sense to try again
          if (ExchangeConnectionErrorType.ErrorNoImpersonationRights == exchangeConnError)
          {
            // Count up for log
            numMailboxesNoImpersonation += 1;
            // Each account adds at most one to numMailboxesNoImpersonation, because the loop exits
            // on the first such result.
            break;  // break out of 'for' loop since this error wont respond to any sort of try
          }
          else if (ExchangeConnectionErrorType.ErrorNoMailboxInExchange == exchangeConnError ||
                   ExchangeConnectionErrorType.ErrorUnsupportedExchangeLocation == exchangeConnError)
          {
            // Accounts with no mailbox or on an unsupported server are collected for the caller
            // rather than treated as failures. Verification carries on with the next account.
            unsupportedAccountList.Add(ia);
            break;  // break out of 'for' loop since this error wont respond to any sort of try
          }
          else if (ExchangeConnectionErrorType.NoError == exchangeConnError)
          {
            hadError = false;
            break;  // got 'er  - don't need to try more times
          }
          else
          {
            // If this is the last attempt, hadError stays true and strErrorTemp holds the error
            // from that attempt.
            hadError = true;
          }
        }

        if (hadError)
        {
          // Two failed attempts with a connection or other error stop the whole scan. The
          // remaining accounts are not verified, and strError holds the last error.
          strError = strErrorTemp;
          return;
        }
      }

    }

    /// <summary>
    /// Authenticate users server credentials and the 
    /// ability to convert an id. This will throw an error 
    /// if the credentials are not valid.
    /// </summary>
    /// <returns>Returns true if the user has been authenticated.</returns>
    public bool AuthenticateCredentials()
    {
      // Returns false rather than throwing for format, autodiscover and unexpected errors. Request
      // errors are rethrown.
      return AuthenticateConvertId();
    }

    /// <summary>
    /// Set impersonation on Service instance for a user account
    /// </summary>
    /// <param name="account">target account</param>
    public void SetImpersonation(IUserAccount account)
    {
      SharedCS.NXLogger.LogTrace("Setting impersonation on account " + account.UserPrincipalName);
      // The UPN is passed as the SMTP address, so this only works where the two match.
      _service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, account.UserPrincipalName);
    }

    /// <summary>
    /// Returns a list of folders to scan
    /// </summary>
    /// <param name="wkFolderName"></param>
    /// <returns></returns>
    public List<KeyValuePair<FolderId, string>> GetFolderIdsToScan(Microsoft.Exchange.WebServices.Data.WellKnownFolderName rootFolderName, IFolderIdsSkippable iFolderIdsSkippable,
                                                                   out int numFoldersThrewException, IContextInfo context)
    {
      // The root folder always comes first, followed by its descendants in the order the server
      // returns them.
      List<KeyValuePair<FolderId, string>> folderIdsToScan = new List<KeyValuePair<FolderId, string>>();

      // FolderBind returns null when SetProperties has not run; iRootFolder.Id below then throws.
      Folder iRootFolder = FolderBind(rootFolderName);
      folderIdsToScan.Add(new KeyValuePair<FolderId, string>(iRootFolder.Id, iRootFolder.DisplayName));

      List<KeyValuePair<FolderId, string>> childFolders = ScanFolder(iRootFolder, iFolderIdsSkippable, out numFoldersThrewException,
                              (Microsoft.Exchange.WebServices.Data.WellKnownFolderName.ArchiveMsgFolderRoot == rootFolderName), context);
      folderIdsToScan.AddRange(childFolders);

      return folderIdsToScan;
    }
       
    
    // Returns IDs of folders to scan
    private List<KeyValuePair<FolderId, string>> ScanFolder(Microsoft.Exchange.WebServices.Data.Folder folder, IFolderIdsSkippable iFolderIdsSkippable,
                                                            out int numFoldersThrewException, bool isArchiveFolder, IContextInfo context)
    {
      // With a single root this count is only ever 0 or 1, because any error ends the enumeration.
      numFoldersThrewException = 0;
      List<KeyValuePair<FolderId, string>> folderIds = new List<KeyValuePair<FolderId, string>>();

      int offSet = 0;
      bool moreFoldersToFind = true;
      FolderView folderView = new FolderView(100, offSet);
      // Deep traversal returns the whole subtree in pages, so no recursion is needed. Up to 100
      // folders come back per call.
      folderView.Traversal = FolderTraversal.Deep;

      while (moreFoldersToFind)
      {
        try
        {
          FindFoldersResults findFolderResults = folder.FindFolders(folderView);
          foreach (Folder f in findFolderResults.Folders)
          {
            // Skipping is decided per folder. Under deep traversal, skipping a parent does not
            // exclude its children, because they are returned as separate entries.
            if (false == iFolderIdsSkippable.Skip(f.Id, isArchiveFolder))
            {
              folderIds.Add(new KeyValuePair<FolderId, string>(f.Id, f.DisplayName));
            }
            else
            {
              NXLogger.LogInfo("\t" + f.DisplayName + " - Skipped.");
            }
          }
          moreFoldersToFind = findFolderResults.MoreAvailable;
          if (moreFoldersToFind)
          {
            // Advances by the number actually returned. For example, pages of 100 and 100 give
            // offsets 0, 100 and then 200.
            folderView.Offset += findFolderResults.Folders.Count;
          }
        }
        catch (ServiceResponseException e)
        {
          var msg = String.Format("An error occurred trying to find child folders in folder '{0}', ServiceError {1}.  Ignoring this folder. ",
                                  folder.DisplayName, e.ErrorCode);
          NXLogger.LogException(e, false, msg, context.ToString());
          // An error abandons the rest of the subtree but keeps the folders already collected, so
          // a partial list is returned rather than an exception.
          moreFoldersToFind = false;  // Cancel enumeration
          numFoldersThrewException += 1; // Count up so can log for Summary
        }
        catch (Exception e)
        {
          var msg = String.Format("An error occurred trying to find child folders in folder '{0}'.  Ignoring this folder. ", folder.DisplayName);
          NXLogger.LogException(e, false, msg, context.ToString());
          moreFoldersToFind = false;  // Cancel enumeration
          numFoldersThrewException += 1; // Count up so can log for Summary
        }
      }

      return folderIds;
    }
    public FolderId GetIdOfWellKnownFolderName(Microsoft.Exchange.WebServices.Data.WellKnownFolderName wkfn)
    {
      try
      {
        Folder iFolder = FolderBind(wkfn);
        return iFolder.Id;
      }
      catch (ServiceResponseException sre)
      {
        // ErrorFolderNotFound arises if mail folder has been removed - this is OK so bail w/ no error log
        if (ServiceError.ErrorFolderNotFound != sre.ErrorCode)
        {
          SharedCS.NXLogger.LogError(String.Format("Problem in method NXExchangeService.GetIdOfWellKnownFolderName getting id for WellKnownFolderName {0}, ServiceError {1}", wkfn, sre.ErrorCode));
          throw;
        }
      }
      catch (Exception)
      {
        SharedCS.NXLogger.LogError(String.Format("Problem in method NXExchangeService.GetIdOfWellKnownFolderName getting id for WellKnownFolderName {0}", wkfn));
        throw;
      }

      // A null result means the well-known folder does not exist in this mailbox.
      return null;
    }

    /// <summary>
    /// Calls to the Exchange server for the paging function in NX have been problematic.
    /// It seems the server is not always responsive for a variety of reasons, network traffic, server load activity 
    /// or because there are also multiple NX servers for a given Exchange server. When the method is called the first
    /// time after the call to the server times out it always works the second time so wrap the call to 
    /// FindItems in a retry loop which will wait a second between the calls. I also added the service call 
    /// in a try catch block.
    /// </summary>
    /// <param name="folderId"></param>
    /// <param name="itemView"></param>
    /// <returns></returns>
    public FindItemsResults<Item> FindItems(Microsoft.Exchange.WebServices.Data.FolderId folderId, ItemView itemView)
    {
      try
      {
        // One retry after one second. The second call is not guarded, so its exception reaches the
        // caller.
        return FindItemsInFolder(folderId, itemView);
      }
      catch (Exception ex)
      {
        SharedCS.NXLogger.LogException(ex, false, "First call to server for FindItems failed, trying again. ", string.Empty);
        System.Threading.Thread.Sleep(1000);
      }
      return FindItemsInFolder(folderId, itemView);
    }

    #region FindItems Private Methods

    /// <summary>
    /// Gets the Service items in a users mail box that need to be scanned. 
    /// </summary>
    /// <param name="folderId">Folder Id of the folder the Service items reside.</param>
    /// <param name="itemView">The paging interator</param>
    /// <returns></returns>
    private Microsoft.Exchange.WebServices.Data.FindItemsResults<Item> FindItemsInFolder(Microsoft.Exchange.WebServices.Data.FolderId folderId, ItemView itemView)
    {
      return _service.FindItems(folderId, itemView); 
    }

    #endregion

    private bool CertificateValidationCallBack(object sender,
                                    X509Certificate certificate,
                                    X509Chain chain,
                                    SslPolicyErrors sslPolicyErrors)
    {
      // Cleared on each validation so that an error from an earlier handshake is never reported
      // against a later one.
      _certException = null;

      // strip out too much information, so we just have the basic client certificate name 
      string subject = certificate.Subject;
      // The stripped subject is used only in the exception passed to the UI. The log messages use
      // the full Subject.
      if (subject.StartsWith("CN="))
      {
        subject = subject.Substring(3).Trim();
      }

      // If no errors, then the certificate is valid.
      if (sslPolicyErrors == SslPolicyErrors.None)
      {
        return true;
      }

      // note — chain errors may be a sign of something dodgy, depending on the circumstances.

      // check specific error conditions         
      if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateNameMismatch) != 0)
      {
        // sender is the HttpWebRequest for HTTP calls. For anything else the host is logged as
        // "*unknown*".
        var request = sender as HttpWebRequest;

        string host = "*unknown*";
        if (request != null && null != request.RequestUri)
        {
          host = request.RequestUri.Host;
        }

        NXLogger.LogError(string.Format("The certificate subject '{0}' does not match the host name '{1}'", certificate.Subject, host));
        // A name mismatch is rejected even when the chain is otherwise valid, because this check
        // runs before the chain check.
        _certException = new ExchangeCertificateException("Certificate name mismatch", ExchangeCertificateException.Status.NameMismatch, subject);
        return false;
      }

      // There are errors in the certificate chain. Look at each error to determine the cause.
      if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateChainErrors) != 0)
      {
        if (chain != null && chain.ChainStatus != null)
        {
          foreach (X509ChainStatus status in chain.ChainStatus)
          {
            // A certificate whose Subject equals its Issuer and whose root is untrusted is treated
            // as self-signed. It is the only chain case that sets _certException for the caller.
            if ((certificate.Subject == certificate.Issuer) &&
                (status.Status == X509ChainStatusFlags.UntrustedRoot))
            {
              // Self signed certificates with an untrusted root are rejected. 
              NXLogger.LogError(string.Format("The certificate is untrusted and self-signed.  If you trust the certificate, please add the certificate to the trusted certificates store on your local machine. Certificate subject: {0}", certificate.Subject));
              _certException = new ExchangeCertificateException("Untrusted certificate", ExchangeCertificateException.Status.Untrusted, subject);
              return false;
            }
            else
            {
              if (status.Status != X509ChainStatusFlags.NoError)
              {
                // If there are any other errors in the certificate chain, the certificate is invalid,
                // so the method returns false.
                NXLogger.LogError(string.Format("The certificate is invalid. Certificate name: {0}", certificate.Subject));
                // Other chain errors are rejected without setting _certException, so
                // AttemptAuthentication rethrows the original request exception instead.
                return false;
              }
            }
          }
        }
        // When processing reaches this line, no chain status has reported an error.
        return true;
      }
      else
      {
        // In all other cases, return false.
        return false;
      }
    }

    public string Host
    {
      get { return _host; }
      set { _host = value; }
    }

    /// <summary>
    /// Gets the Service item and any attachments
    /// </summary>
    /// <param name="itemId">Item Id</param>
    /// <returns></returns>
    public IServiceItem LoadItemPropertiesAndAttachmentsCollection(INXExchangeServiceProxy serviceProxy, ItemId itemId, params ExtendedPropertyDefinition[] customPropertyDefs)
    {
      IServiceItem item = null;
      bool needToRetryNetworkCall = false;
      List<PropertyDefinitionBase> propertiesList = new List<PropertyDefinitionBase>();
      // The Attachments collection is always requested alongside any custom extended properties.
      propertiesList.Add(ItemSchema.Attachments);
      propertiesList.AddRange(customPropertyDefs);
      PropertyDefinitionBase[] properties = propertiesList.ToArray();
      try
      {
        // Bind to the item
        item = serviceProxy.ItemBind(_service, itemId, new PropertySet(BasePropertySet.FirstClassProperties, properties));
      }
      catch (Exception ex)
      {
        NXLogger.LogException(ex, false, "First call to server for Item.Bind failed, trying again.", string.Empty);
        needToRetryNetworkCall = true;
      }

      if (needToRetryNetworkCall)
      {
        System.Threading.Thread.Sleep(1000);

        item = serviceProxy.ItemBind(_service, itemId, new PropertySet(BasePropertySet.FirstClassProperties, properties));
      }

      return item;
    }

    /// <summary>
    /// Gets a batch of items with their attachments collections, trying again once if the first call fails
    /// </summary>
    public ServiceResponseCollection<GetItemResponse> LoadItems(IEnumerable<ItemId> itemIds, IScanStopPause scanStopPause,
                                                                ExtendedPropertyDefinition[] customPropertyDefs)
    {
      List<PropertyDefinitionBase> propertiesList = new List<PropertyDefinitionBase>();
      propertiesList.Add(ItemSchema.Attachments);
      propertiesList.AddRange(customPropertyDefs);
      PropertyDefinitionBase[] properties = propertiesList.ToArray();
      try
      {
        return _service.BindToItems(itemIds, new PropertySet(BasePropertySet.FirstClassProperties, properties));
      }
      catch (Exception ex)
      {
        ServiceRequestException sre = ex as ServiceRequestException;
        if (null != sre)
        {
          // Authorisation failures are thrown at once, because waiting a second will not fix them.
          AuthorisationUtils.ThrowIfNotAuthorised(sre);
        }
        NXLogger.LogException(ex, false, "First call to server for BindToItems failed, trying again. ", string.Empty);
        // Lets a stop or pause request take effect before the retry is made.
        scanStopPause.HandleStoppedOrPaused();
        System.Threading.Thread.Sleep(1000);

        return _service.BindToItems(itemIds, new PropertySet(BasePropertySet.FirstClassProperties, properties));
      }
    }


    private Folder FolderBind(WellKnownFolderName name)
    {
      // Returns null without any network call if SetProperties has not run.
      if (_service == null)
      {
        return null;
      }
      bool needToRetryNetworkCall = false;
      try
      {
        return Folder.Bind(_service, name);
      }
      catch (ServiceResponseException sre)
      {
        // Folder-not-found, missing-mailbox, schema and impersonation errors are rethrown without
        // retry, because a second identical bind would fail the same way.
        if (sre.ErrorCode == ServiceError.ErrorFolderNotFound)
        {
          throw sre;
        }
        else if (sre.ErrorCode == ServiceError.ErrorNonExistentMailbox)
        {
          SharedCS.NXLogger.LogError("Mailbox not found for " + _service.ImpersonatedUserId);
          throw sre;
        }
        else if (sre.ErrorCode == ServiceError.ErrorIncorrectSchemaVersion)
        {
          SharedCS.NXLogger.LogError("Unsupported Exchange server schema version for folder " + name.ToString());
          throw sre;
        }
        else if (ServiceError.ErrorImpersonateUserDenied == sre.ErrorCode ||
                 ServiceError.ErrorImpersonationDenied == sre.ErrorCode ||
                 ServiceError.ErrorImpersonationFailed == sre.ErrorCode)
        {
          throw sre;
        }
        else
        {
          needToRetryNetworkCall = true;
          SharedCS.NXLogger.LogException(sre, false, "First call to Folder.Bind(...) failed, trying again.", string.Empty);
        }
      }
      catch (ServiceRequestException sre)
      {
        SharedCS.NXLogger.LogException(sre, false, "ServiceRequestException has been caught", string.Empty);
        // If this does not throw, the bind gets one retry like any other failure.
        AuthorisationUtils.ThrowIfNotAuthorised(sre);
        needToRetryNetworkCall = true;
      }
      catch (Exception e)
      {
        // Any other failure gets one retry after a one-second wait. That second bind is not
        // guarded.
        needToRetryNetworkCall = true;
        SharedCS.NXLogger.LogException(e, false, "First call to Folder.Bind(...) failed, trying again.", string.Empty);
      }

      if (needToRetryNetworkCall)
      {
        System.Threading.Thread.Sleep(1000);

        return Folder.Bind(_service, name);
      }
      return null;
    }

    /// <summary>
    /// Attempt a network call to authenticate the credentials
    /// supplied when setting up the service. Check for format
    /// exception received if user corp and username are passed
    /// corp\\username as this isn't supported by this exchange 
    /// API.
    /// </summary>
    /// <returns>True if the server answers the call with a response error, false otherwise</returns>
    private bool AttemptAuthentication()
    {
      bool isAuthenticated = false;

      try
      {
        // ConvertId with a dummy id is used as a cheap authenticated round trip. The server is
        // expected to reject the id itself.
        _service.ConvertId(new AlternateId(IdFormat.EwsId, "Placeholder", "x@x.x"), IdFormat.EwsId);
      }
      catch (System.FormatException fex)
      {
        NXLogger.LogException(fex, false, "Call to service in AuthenticateConvertId(...) failed. ", string.Empty); 
      }
      catch (Microsoft.Exchange.WebServices.Data.AutodiscoverLocalException alex)
      {
        NXLogger.LogException(alex, false, "Call to service in AuthenticateConvertId(...) failed. ", string.Empty); 
      }
      catch (Microsoft.Exchange.WebServices.Data.ServiceResponseException)
      {
        // A ServiceResponseException means the server processed the request, which shows the
        // credentials were accepted even though the id was refused.
        isAuthenticated = true;
      }
      catch (Microsoft.Exchange.WebServices.Data.ServiceRequestException sre)
      {
        NXLogger.LogException(sre, false, "Call to service in AuthenticateConvertId(...) failed. ", string.Empty); 

        WebException we = sre.InnerException as WebException;
        // TrustFailure together with a recorded certificate problem is surfaced as
        // ExchangeCertificateException, so the caller can report the certificate cause rather than
        // a generic request error.
        if (we != null && WebExceptionStatus.TrustFailure == we.Status && null != _certException)
        {
          throw _certException;
        }
        else
        {
          throw;
        }
      }
      catch (Exception ex)
      {
        NXLogger.LogException(ex, false, "Call to service in AuthenticateConvertId(...) failed. ", string.Empty); 
      }

      return isAuthenticated;
    }

    /// <summary>
    /// Dummy call to server, if credentials fail it will throw an error
    /// </summary>
    /// <returns>Bound to Exchange server?</returns>
    private bool AuthenticateConvertId()
    {
      // Test Web Service connection. If it fails, stop here.
      bool isAuthenticated = false;

      //try twice - once in case of a dodgy network call
      int numRetries = 2;
      // Two attempts, one second apart. A ServiceRequestException from AttemptAuthentication ends
      // the loop at once by propagating.
      for (int i = 0; i < numRetries; i++)
      {
        if (0 < i)
        {
          // Give exchange server a second to catch it's breath before trying again
          System.Threading.Thread.Sleep(1000);
        }
        isAuthenticated = AttemptAuthentication();
        if (isAuthenticated)
        {
          break;
        }
      }

      if (!isAuthenticated)
      {
        NXLogger.LogError("The name of the user is not recognised by the server.");
      }

      return isAuthenticated;
    }

    /// <summary>
    /// Performs the update call and attempts it a second time if there is a
    /// network exception. The first attempt for adding new attachments and 
    /// deleting existing ones can throw a network exception.
    /// </summary>
    public void ItemTaggingUpdateItem(Item boundItem, IContextInfo context)
    {
      int numTries = 2;
      for (var iTry = 0; iTry < numTries; ++iTry)
      {
        // With two tries, the second attempt is the final one. Only that failure is rethrown to
        // the caller.
        bool finalAttempt = (iTry == (numTries - 1));
        if (0 < iTry)
        {
          // Give exchange server a second to catch it's breath before trying again
          System.Threading.Thread.Sleep(1000);
        }

        try
        {
          // Make the network call to update the item with the new properties
          boundItem.Update(ConflictResolutionMode.AutoResolve);
        }
        catch (Exception e)
        {
          // Log any and all exceptions and throw on the final attempt
          SharedCS.NXLogger.LogException(e, false, $"Error occurred when updating item tagging. Attempt count: {iTry + 1}",
                                         ItemErrorInfo(new ServiceItem(boundItem)));
          if (!finalAttempt)
          {
            continue;
          }
          // A bare throw keeps the original stack trace of the last failure.
          throw;
        }
        // Reached only after a successful update.
        break;
      }
    }

    #region CUSTOM ROUTINES FOR CREATING AND DELETING ATTACHMENTS

    /// <summary>
    /// Performs the update call and handles the potential for failure. Suggested in MS exchange documentation (See page 37):
    /// https://www.microsoft.com/en-gb/download/details.aspx?id=42951
    /// </summary>
    public Microsoft.Exchange.WebServices.Data.Item CreateAttachmentsUpdateItem(Microsoft.Exchange.WebServices.Data.Item item,
                                                                                 int attchCountBeforeItemInMemoryUpdated,
                                                                                 ExtendedPropertyDefinition[] customPropertyDefs,
                                                                                 IContextInfo context)
    {
      string msgPrefix = "Error updating for newly-created attachments (the optimised attachments). ";
      IServiceItem serviceItem = null;
      bool oneOrMoreSuccessfulResponsesReceived = false;
      // A fresh proxy is used for the re-bind after the update, independent of any proxy the
      // caller holds.
      INXExchangeServiceProxy clsProxy = new NXExchangeServiceProxy();
      // Built before the update so that it lists the attachments added in memory past the
      // pre-update count.
      string addedAttachmentsInfo = AddedAttachmentsInfo(attchCountBeforeItemInMemoryUpdated, item);

      int numTries = 2;
      for (var iTry = 0; iTry < numTries; ++iTry)
      {
        // Equivalent to iTry == numTries - 1 for two tries.
        bool finalAttempt = (1 == iTry);
        if (0 < iTry)
        {
          // Give exchange server a second to catch it's breath before trying again
          System.Threading.Thread.Sleep(1000);
        }

        try
        {
          // Make the network call to update the item with the new attachments
          // If this update succeeds then the thinking is that any incompleteness or inconsistency in the state of the item/its attachments can be detected
          // in follow-up work to make the whole thing between ACID (or at least avoid having to worry about concurrency)
          item.Update(ConflictResolutionMode.AutoResolve);
        }
        catch (CreateAttachmentException caEx)
        {
          var serviceItemCheck = new ServiceItem(item);

          // Error overall means the server rejected at least one attachment. Each response is
          // logged, and any individual successes are noted for the final-attempt decision.
          if (null != caEx.ServiceResponses && ServiceResult.Error == caEx.ServiceResponses.OverallResult)
          {
            foreach (var response in caEx.ServiceResponses)
            {
              LogResponseDetails(response, msgPrefix, ref oneOrMoreSuccessfulResponsesReceived);
            }
            NXLogger.LogError(msgPrefix + addedAttachmentsInfo);
          }
          else if (null != caEx.ServiceResponses && ServiceResult.Success == caEx.ServiceResponses.OverallResult)
          {
            SharedCS.NXLogger.LogException(caEx, false,
               $"Failure creating item attachments. Attempt count: {iTry + 1}", ItemErrorInfo(serviceItemCheck) + " " + context.ToString());
            NXLogger.LogError(msgPrefix + addedAttachmentsInfo + "Call to CreateAttachmentsUpdateItem updated item on server successfully.");
            break;
          }

          if (!finalAttempt)
          {
            SharedCS.NXLogger.LogException(caEx, false,
              $"Failure creating item attachments. Attempt count: {iTry + 1}", ItemErrorInfo(serviceItemCheck) + " " + context.ToString());
            continue;
          }
          else if (finalAttempt && null != caEx.ServiceResponses && ServiceResult.Error == caEx.ServiceResponses.OverallResult)
          {
            SharedCS.NXLogger.LogException(caEx, false,
              $"Failure creating item attachments on final attempt.", ItemErrorInfoAtt(serviceItemCheck, attchCountBeforeItemInMemoryUpdated) + " " + context.ToString());

            // Some attachments were created and others were not, so the server item is in a mixed
            // state and this becomes fatal. If none succeeded, null is returned instead.
            if (oneOrMoreSuccessfulResponsesReceived)
            {
              ThrowFatalErrorWithItemDetailsAtt(serviceItemCheck, NXPowerLiteFatalException.FatalExceptionType.General,
                msgPrefix, "Failure creating item attachments.", context, attchCountBeforeItemInMemoryUpdated);
            }
            else
            {
              return null;
            }
          }
          // On the final attempt with null responses, this ends the loop and the item is re-bound
          // as if the update had worked.
          continue;
        }
        catch (Microsoft.Exchange.WebServices.Data.ServiceResponseException sre)
        {
          var serviceItemCheck = new ServiceItem(item);
          SharedCS.NXLogger.LogException(sre, false, $"ServiceResponseException when creating item attachments. Attempt count: {iTry + 1}",
                                         ItemErrorInfo(serviceItemCheck) + " " + context.ToString());
          if (finalAttempt)
          {
            // A response error on both attempts yields null rather than a fatal error.
            return null;
          }
          continue;
        }
        catch (ServiceRequestException reqEx)
        {
          // Authorisation loss is reported through its own exception before any fatal handling.
          AuthorisationUtils.ThrowIfNotAuthorised(reqEx);

          var serviceItemCheck = new ServiceItem(item);

          SharedCS.NXLogger.LogException(reqEx, true,
            $"ServiceRequestException thrown when calling 'Update' on item when creating new attachments. ",
                                         ItemErrorInfoAtt(serviceItemCheck, attchCountBeforeItemInMemoryUpdated) + " " + context.ToString());

          // Captured immediately after LogException so that it is that message which goes to the
          // event log.
          string errorMsg = NXLogger.GetLastMessage();

          WebException we = reqEx.InnerException as WebException;
          if (we != null && WebExceptionStatus.ProtocolError == we.Status)
          {
            HttpWebResponse errResp = we.Response as HttpWebResponse;
            if (null != errResp &&
                (HttpStatusCode)507 == errResp.StatusCode) // Unfortunate that this is not defined as a named constant in .net but it's not so we have to use the magic value
            {
              throw new NXUnknownStateException(reqEx);
            }
          }

          NXEventLogger.LogDetectFatal(errorMsg);
          var exType = NXPowerLiteFatalException.FatalExceptionType.ServiceRequest;
          // Timeouts get their own fatal type so callers can tell them apart from other request
          // failures.
          if (reqEx.InnerException is WebException && WebExceptionStatus.Timeout == ((WebException)reqEx.InnerException).Status)
          {
            exType = NXPowerLiteFatalException.FatalExceptionType.ServiceRequestTimeout;
          }
          ThrowFatalErrorWithItemDetailsAtt(serviceItemCheck, exType, msgPrefix,
            "Failed to update item for createAttachment.", context, attchCountBeforeItemInMemoryUpdated);
          continue;
        }
        catch (Exception ex)
        {
          var serviceItemCheck = new ServiceItem(item);
          SharedCS.NXLogger.LogException(ex, true,
            $"General Exception thrown when calling 'Update' on item when creating new attachments.. ",
                                         ItemErrorInfoAtt(serviceItemCheck, attchCountBeforeItemInMemoryUpdated) + " " + context.ToString());
          NXEventLogger.LogDetectFatal(NXLogger.GetLastMessage());
          ThrowFatalErrorWithItemDetailsAtt(serviceItemCheck, NXPowerLiteFatalException.FatalExceptionType.General, msgPrefix,
            "Failed to create attachments.", context, attchCountBeforeItemInMemoryUpdated);
          continue;
        }
        break;
      }

      try
      {
        // Re-binding fetches the server's current attachments. Failure here is fatal, because the
        // item may have changed on the server.
        serviceItem = LoadItemPropertiesAndAttachmentsCollection(clsProxy, item.Id, customPropertyDefs);
      }
      catch (Exception ex)
      {
        var serviceItemCheck = new ServiceItem(item);
        SharedCS.NXLogger.LogException(ex, true,
           "General Exception thrown when re-binding to item after calling 'Update' on item when creating new attachments. ",
                                       ItemErrorInfoAtt(serviceItemCheck, attchCountBeforeItemInMemoryUpdated) + " " + context.ToString());
        NXEventLogger.LogDetectFatal(NXLogger.GetLastMessage());
        ThrowFatalErrorWithItemDetailsAtt(serviceItemCheck, NXPowerLiteFatalException.FatalExceptionType.General,
          msgPrefix, "Failed to create attachments.", context, attchCountBeforeItemInMemoryUpdated);
      }
      return serviceItem.ExchangeItem;
    }

    /// <summary>
    /// Lists attachments at indexes from the pre-update count onward. For example, a pre-update
    /// count of 2 with 4 in memory lists indexes 2 and 3. The result is null when nothing was
    /// added.
    /// </summary>
    private string AddedAttachmentsInfo(int attchCountBeforeItemInMemoryUpdated, Microsoft.Exchange.WebServices.Data.Item item)
    {
      string addedAttachmentsInfo = null;

      // If the pre-update count is at or above the current count, the loop body never runs.
      for (int c = attchCountBeforeItemInMemoryUpdated; c < item.Attachments.Count; c++)
      {
        if (null != item.Attachments[c] && null != item.Attachments[c].Name)
        {
          addedAttachmentsInfo += string.Format("Attachment Name: {0}, Attachment Size: {1} ", item.Attachments[c].Name, item.Attachments[c].Size);
        }
      }
      return addedAttachmentsInfo;
    }

    /// <summary>
    /// Performs the update call and handles the potential for failure. Suggested in MS exchange documentation (See page 37):
    /// https://www.microsoft.com/en-gb/download/details.aspx?id=42951
    /// </summary>
    public Microsoft.Exchange.WebServices.Data.Item DeleteAttachmentsUpdateItem(Microsoft.Exchange.WebServices.Data.Item item,
                                                                                 int attchCountBeforeItemInMemoryUpdated,
                                                                                 ExtendedPropertyDefinition[] customPropertyDefs,
                                                                                 IContextInfo context)
    {
      int numTries = 2;
      string msgPrefix = "Error updating for deleted attachments. ";
      IServiceItem serviceItem = null;
      INXExchangeServiceProxy clsProxy = new NXExchangeServiceProxy();
      // Despite its name, this records the attachments past the pre-update count, as in the create
      // path.
      string addedAttachmentsInfo = AddedAttachmentsInfo(attchCountBeforeItemInMemoryUpdated, item);

      for (var iTry = 0; iTry < numTries; ++iTry)
      {
        bool finalAttempt = (iTry == (numTries - 1));
        if (0 < iTry)
        {
          // Give exchange server a second to catch it's breath before trying again
          System.Threading.Thread.Sleep(1000);
        }

        try
        {
          // Make the network call to update the item with the new attachments
          // If this update succeeds then the thinking is that any incompleteness or inconsistency in the state of the item/its attachments can be detected
          // in follow-up work to make the whole thing between ACID (or at least avoid having to worry about concurrency)
          item.Update(ConflictResolutionMode.AutoResolve);
        }
        catch (DeleteAttachmentException extEx)
        {
          var serviceItemCheck = new ServiceItem(item);
          if (null != extEx.ServiceResponses && ServiceResult.Error == extEx.ServiceResponses.OverallResult)
          {
            foreach (var response in extEx.ServiceResponses)
            {
              // Unlike the create path, individual successes are not tracked here. A final-attempt
              // error is always fatal.
              LogResponseDetails(response, msgPrefix);
            }
            NXLogger.LogError(msgPrefix + addedAttachmentsInfo);
          }
          else if (null != extEx.ServiceResponses && ServiceResult.Success == extEx.ServiceResponses.OverallResult)
          {
            SharedCS.NXLogger.LogException(extEx, false,
              $"Failure deleting item attachments. Attempt count: {iTry + 1}", ItemErrorInfo(serviceItemCheck) + " " + context.ToString());
            NXLogger.LogError(msgPrefix + addedAttachmentsInfo + "Call to DeleteAttachmentsUpdateItem updated item on server successfully.");
            // Success overall means the deletion took effect, so the item is re-bound without
            // retrying.
            break;
          }

          if (!finalAttempt)
          {
            SharedCS.NXLogger.LogException(extEx, false,
              $"Failure deleting item attachments. Attempt count: {iTry + 1}", ItemErrorInfo(serviceItemCheck) + " " + context.ToString());
          }
          else if (finalAttempt && null != extEx.ServiceResponses && ServiceResult.Error == extEx.ServiceResponses.OverallResult)
          {
            SharedCS.NXLogger.LogException(extEx, true,
              $"Failure deleting item attachments on final attempt.", ItemErrorInfoAtt(serviceItemCheck, attchCountBeforeItemInMemoryUpdated) + " " + context.ToString());
            NXEventLogger.LogDetectFatal(NXLogger.GetLastMessage());
            ThrowFatalErrorWithItemDetailsAtt(serviceItemCheck, NXPowerLiteFatalException.FatalExceptionType.General,
              msgPrefix, "Failure deleting item attachments.", context, attchCountBeforeItemInMemoryUpdated);
          }
          // On the first attempt this retries. On the final attempt with a non-Error result, it
          // ends the loop and the item is re-bound.
          continue;
        }
        catch (Microsoft.Exchange.WebServices.Data.ServiceResponseException sre)
        {
          var serviceItemCheck = new ServiceItem(item);
          SharedCS.NXLogger.LogException(sre, false, $"ServiceResponseException when deleting item attachments. Attempt count: {iTry + 1}",
                                                       ItemErrorInfo(serviceItemCheck) + " " + context.ToString());
          if (finalAttempt)
          {
            return null;
          }
          continue;
        }
        catch (ServiceRequestException reqEx)
        {
          // Check for insufficient rights/no impersonation in standard manner in case we are in corner case where
          // NX has its rights removed in the short time window in between the call to create attachments and the call
          // to remove attachments
          try
          {
            // The authorisation exception is caught and logged here so that the fatal error below,
            // which carries the item details, is what reaches the caller.
            AuthorisationUtils.ThrowIfNotAuthorised(reqEx);
          }
          catch (NXExchangeServiceRunRequiresAttentionException)
          {
            NXLogger.LogError("User credentials have become invalid between adding the optimized and removing the original attachments.");
          }

          var serviceItemCheck = new ServiceItem(item);
          var exType = NXPowerLiteFatalException.FatalExceptionType.ServiceRequest;
          SharedCS.NXLogger.LogException(reqEx, true,
            "ServiceRequestException thrown when calling 'Update' on item when attempting to delete attachments. ",
                                         ItemErrorInfoAtt(serviceItemCheck, attchCountBeforeItemInMemoryUpdated) + " " + context.ToString());
          NXEventLogger.LogDetectFatal(NXLogger.GetLastMessage());

          if (reqEx.InnerException is WebException && WebExceptionStatus.Timeout == ((WebException)reqEx.InnerException).Status)
          {
            exType = NXPowerLiteFatalException.FatalExceptionType.ServiceRequestTimeout;
          }
          ThrowFatalErrorWithItemDetailsAtt(serviceItemCheck, exType, msgPrefix,
            "Failed to delete attachments.", context, attchCountBeforeItemInMemoryUpdated);
          continue;
        }
        catch (Exception ex)
        {
          var serviceItemCheck = new ServiceItem(item);
          SharedCS.NXLogger.LogException(ex, true,
            "General Exception thrown when calling 'Update' on item when attempting to delete attachments. ",
                                         ItemErrorInfoAtt(serviceItemCheck, attchCountBeforeItemInMemoryUpdated) + " " + context.ToString());
          NXEventLogger.LogDetectFatal(NXLogger.GetLastMessage());
          ThrowFatalErrorWithItemDetailsAtt(serviceItemCheck, NXPowerLiteFatalException.FatalExceptionType.General, msgPrefix,
            "Failed to delete attachments.", context, attchCountBeforeItemInMemoryUpdated);
          continue;
        }
        break;
      }

      try
      {
        serviceItem = LoadItemPropertiesAndAttachmentsCollection(clsProxy, item.Id, customPropertyDefs);
      }
      catch (Exception ex)
      {
        var serviceItemCheck = new ServiceItem(item);
        SharedCS.NXLogger.LogException(ex, false,
           "General Exception thrown when re-binding to item after calling 'Update' on item when deleting attachments. ",
                                       ItemErrorInfo(serviceItemCheck) + " " + context.ToString());
        // Unlike the create path, a failed re-bind after deleting returns null instead of raising
        // a fatal error.
        return null;
      }
      return serviceItem.ExchangeItem;
    }

    public bool CheckForSuccessAfterCreatingAttachments(INXExchangeServiceProxy serviceProxy, IServiceItem serviceItem,
                                                        int attchCountBeforeItemInMemoryUpdated, ExtendedPropertyDefinition[] customPropertyDefs,
                                                        string errorMsgPrefix, IContextInfo context)
    {
      // Cross-check item attachments on server vs in-memory to determine whether new attachments creation succeeded
      // Best to bind to new copy of item here as the item in memory may not have properties populated beyond what was retrieved in inital FindItems
      IServiceItem serviceItemCheck = null;
      int itemServerAttachCount = 0;
      int itemMemAttachCount = 0;
      try
      {
        // A fresh bind is used because the in-memory item may lack properties beyond those loaded
        // by FindItems.
        serviceItemCheck = LoadItemPropertiesAndAttachmentsCollection(serviceProxy, serviceItem.Id, customPropertyDefs);
      }
      catch (Exception ex)
      {
        SharedCS.NXLogger.LogException(ex, true, "Error trying to get information about item from server for fatal exception message.",
                                       ItemErrorInfo(serviceItem) + " " + context.ToString());
        NXEventLogger.LogDetectFatal(NXLogger.GetLastMessage());
      }

      // Throw error exception if we move onto else clause (unable to rebind to get updated item) or condition below
      if (null != serviceItemCheck)
      {
        itemServerAttachCount = serviceItemCheck.AttachmentsCount;
        // A server count equal to the pre-update count means nothing was added, and false asks for
        // the creation to be redone. For example: before 2, server 2.
        if (itemServerAttachCount == attchCountBeforeItemInMemoryUpdated)
        {
          // Attachments appear not to have been added to item.  Requires going back and trying new attachment creation again from scratch
          NXLogger.LogError("Item on server is unchanged after update.");
          return false;
        }
        else
        {
          itemMemAttachCount = serviceItem.AttachmentsCount;
          // Success requires the server to match memory. For example, with 2 before and 3 in
          // memory: server 3 returns true, while server 4 is fatal and reports 3, 2 and 4.
          if (itemMemAttachCount == itemServerAttachCount)
          {
            NXLogger.LogError("Item on server has updated successfully.");
            return true;
          }
          else
          {
            ThrowFatalErrorWithItemDetailsEx(serviceItem, errorMsgPrefix, "Failed to update item for createAttachment.", context,
                                             itemMemAttachCount, attchCountBeforeItemInMemoryUpdated, itemServerAttachCount);
          }
        }
      }
      else
      {
        // Failing to re-bind is fatal, because the server state cannot be confirmed.
        ThrowFatalErrorWithItemDetails(serviceItem, NXPowerLiteFatalException.FatalExceptionType.General,
           errorMsgPrefix, "Failed to update item for createAttachment.", context);
      }

      return false;
    }

    public bool CheckForSuccessAfterDeletingAttachments(INXExchangeServiceProxy serviceProxy, IServiceItem serviceItem,
                                                        int attchCountBeforeItemInMemoryUpdated, bool isLastAttempt, 
                                                        ExtendedPropertyDefinition[] customPropertyDefs,
                                                        string errorMsgPrefix, IContextInfo context)
    {
      // Cross-check item attachments on server vs in-memory to determine whether attachments deletion succeeded
      // Best to bind to new copy of item here as the item in memory may not have properties populated beyond what was retrieved in inital FindItems
      IServiceItem serviceItemCheck = null;
      int itemServerAttachCount = 0;
      int itemMemAttachCount = 0;
      try
      {
        serviceItemCheck = LoadItemPropertiesAndAttachmentsCollection(serviceProxy, serviceItem.Id, customPropertyDefs);
      }
      catch (Exception ex)
      {
        SharedCS.NXLogger.LogException(ex, true, "Error trying to get information about item from server for fatal exception message.",
                                       ItemErrorInfo(serviceItem) + " " + context.ToString());
        NXEventLogger.LogDetectFatal(NXLogger.GetLastMessage());
      }

      // Throw error exception if we move onto else clause (unable to rebind to get updated item) or condition below
      if (null != serviceItemCheck)
      {
        itemServerAttachCount = serviceItemCheck.AttachmentsCount;
        // An unchanged count allows another try only before the last attempt. On the last attempt
        // it falls through to the memory comparison and is fatal unless memory also still shows
        // that count.
        if (itemServerAttachCount == attchCountBeforeItemInMemoryUpdated && !isLastAttempt)
        {
          // Attachments appear not to have been deleted from item.
          NXLogger.LogError("Item on server is unchanged after update, try again to delete attachments.");
          return false;
        }
        else
        {
          itemMemAttachCount = serviceItem.AttachmentsCount;
          if (itemMemAttachCount == itemServerAttachCount)
          {
            NXLogger.LogError("Item on server has updated successfully.");
            return true;
          }
          else
          {
            ThrowFatalErrorWithItemDetailsEx(serviceItem, errorMsgPrefix, "Failed to update item for deleteAttachments.", context,
                                             itemMemAttachCount, attchCountBeforeItemInMemoryUpdated, itemServerAttachCount);
          }
        }
      }
      else
      {
        ThrowFatalErrorWithItemDetails(serviceItem, NXPowerLiteFatalException.FatalExceptionType.General,
           errorMsgPrefix, "Failed to update item for deleteAttachments.", context);
      }

      return false;
    }

    private string ItemErrorInfo(IServiceItem serviceItem)
    {
      return string.Format("ITEM DETAILS: Subject: {0}, Creation Date: {1}, Sent Date: {2}, Received Date: {3}, Sender: {4}, Recipient: {5}.", serviceItem.MessageSubject, 
                                       serviceItem.MessageDateTimeCreated, serviceItem.MessageDateTimeSent, serviceItem.MessageDateTimeReceived, serviceItem.MessageSender, 
                                       serviceItem.MessageReceivedBy);
    }

    private string ItemErrorInfoAtt(IServiceItem serviceItem, int originalAttachmentsCount)
    {
      return string.Format("ITEM DETAILS: Subject: {0}, Creation Date: {1}, Sent Date: {2}, Received Date: {3}, Sender: {4}, Recipient: {5}, " +
                           "Original number of attachments: {6}.", 
                                       serviceItem.MessageSubject, serviceItem.MessageDateTimeCreated, serviceItem.MessageDateTimeSent, serviceItem.MessageDateTimeReceived, 
                                       serviceItem.MessageSender, serviceItem.MessageReceivedBy, originalAttachmentsCount);
    }

    private string ItemErrorInfoEx(IServiceItem serviceItem, int expectedSuccessAttachCount, int expectedUnchangedAttachCount, int actualAttachCount)
    {
      return string.Format("ITEM DETAILS: Subject: {0}, Creation Date: {1}, Sent Date: {2}, Received Date: {3}, Sender: {4}, Recipient: {5}, " +
                           "Expected number of attachments on server for success: {6}, Expected number of attachments on server for item to remain " +
                           "unchanged: {7}, Actual number of Attachments on server: {8}.", 
                                       serviceItem.MessageSubject, serviceItem.MessageDateTimeCreated, serviceItem.MessageDateTimeSent, 
                                       serviceItem.MessageDateTimeReceived, serviceItem.MessageSender, serviceItem.MessageReceivedBy,
                                       expectedSuccessAttachCount, expectedUnchangedAttachCount, actualAttachCount);
    }

    private void ThrowFatalErrorWithItemDetails(IServiceItem serviceItem, NXPowerLiteFatalException.FatalExceptionType exType,
                                                string errorMsgPrefix, string errorMsg, IContextInfo context)
    {
      throw new NXPowerLiteFatalException(errorMsgPrefix + errorMsg + " " + ItemErrorInfo(serviceItem) + " " + context.ToString(), exType);
    }

    private void ThrowFatalErrorWithItemDetailsAtt(IServiceItem serviceItem, NXPowerLiteFatalException.FatalExceptionType exType,
                                                   string errorMsgPrefix, string errorMsg, IContextInfo context, int originalAttachmentsCount)
    {
      throw new NXPowerLiteFatalException(errorMsgPrefix + errorMsg + " " + ItemErrorInfoAtt(serviceItem, originalAttachmentsCount) + " " + context.ToString(), exType);
    }

    private void ThrowFatalErrorWithItemDetailsEx(IServiceItem serviceItem, string errorMsgPrefix, string errorMsg, IContextInfo context,
                                                  int expectedSuccessAttachCount, int expectedUnchangedAttachCount, int actualAttachCount)
    {
      throw new NXPowerLiteFatalException(errorMsgPrefix + errorMsg + " " + ItemErrorInfoEx(serviceItem, expectedSuccessAttachCount, 
                                          expectedUnchangedAttachCount, actualAttachCount) + " " + context.ToString());
    }

    private void LogResponseDetails(ServiceResponse response, string msgPrefix, ref bool oneOrMoreSuccessfulResponsesReceived)
    {
      if (null != response)
      {
        // The flag only ever goes from false to true, so one success anywhere in the collection is
        // remembered.
        if (ServiceResult.Success == response.Result && !oneOrMoreSuccessfulResponsesReceived)
        {
          oneOrMoreSuccessfulResponsesReceived = true;
        }
        LogResponseDetails(response, msgPrefix);
      }
    }

    private void LogResponseDetails(ServiceResponse response, string msgPrefix)
    {
      if (null != response)
      {
        // Build log message
        string msg = msgPrefix;
        msg += string.Format("Error code: {0}", response.ErrorCode);
        if (null != response.ErrorDetails && 0 < response.ErrorDetails.Count)
        {
          msg += ", Error details: [";
          foreach (KeyValuePair<string, string> kvp in response.ErrorDetails)
          {
            // Doubled braces produce literal braces in the output, for example "{Key: a, Value: b}
            // ".
            msg += string.Format("{{Key: {0}, Value: {1}}} ", kvp.Key, kvp.Value);
          }
          msg += "]";
        }
        if (null != response.ErrorMessage)
        {
          msg += string.Format(", Error message: {0}", response.ErrorMessage);
        }
        if (null != response.ErrorProperties && 0 < response.ErrorProperties.Count)
        {
          msg += string.Format(", Error error properties: [", response.ErrorProperties);
          foreach (PropertyDefinitionBase pDefBase in response.ErrorProperties)
          {
            msg += string.Format("{{Property type: {0}, PropToString: {1}}} ", pDefBase.Type, pDefBase.ToString());
          }
          msg += "]";
        }

        NXLogger.LogError(msg);
      }
    }

    /// <summary>
    /// Builds and throws a CreateAttachmentException containing a single attachment response, for testing the error handling.
    /// </summary>
    private void TestThrowCreateAttachmentException()
    {
      // A service is required because the private Item constructor is given it, and enumerating
      // Attachments needs a non-null service.
      var service = new Microsoft.Exchange.WebServices.Data.ExchangeService(); // Cannot call below with a null service (1st parameter below) as empty object generated in the constructor .ctor avoids an exception when enumerating the Attachments property below

      // Create an empty item, cannot be created by 'new Item()' so call private constructor
      var constr1 = typeof(Item).GetConstructor(
              System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic,
              null, new Type[] { typeof(Microsoft.Exchange.WebServices.Data.ExchangeService) }, null);
      var item = (Item)constr1.Invoke(new object[] { service });

      // Create an attachment, can't be done simply by 'new FileAttachment(new Item())' so call the private constructor
      var constr2 = typeof(FileAttachment).GetConstructor(
              System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic,
              null, new Type[] { typeof(Item) }, null);
      var fatt = (FileAttachment)constr2.Invoke(new object[] { item });

      // Create a service response containing the attachment, via private constructor as above
      var constr3 = typeof(CreateAttachmentResponse).GetConstructor(
              System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic,
              null, new Type[] { typeof(Attachment) }, null);
      var attResp = (CreateAttachmentResponse)constr3.Invoke(new object[] { fatt });

      // Create a service response collection, via private constructor as above
      var constr4 = typeof(ServiceResponseCollection<CreateAttachmentResponse>).GetConstructor(
              System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic,
              null, new Type[] { }, null);
      var attRespColl = (ServiceResponseCollection<CreateAttachmentResponse>)constr4.Invoke(new object[] { });

      // Add the service response
      var addMethodInfo = typeof(ServiceResponseCollection<CreateAttachmentResponse>).GetMethod("Add",
              System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic,
              null, new Type[] { typeof(CreateAttachmentResponse) }, null);
      addMethodInfo.Invoke(attRespColl, new object[] { attResp });

      // Create the exception
      var constr5 = typeof(CreateAttachmentException).GetConstructor(
              System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic,
              null, new Type[] { typeof(ServiceResponseCollection<CreateAttachmentResponse>), typeof(string) }, null);
      // The resulting exception holds one response built from an attachment with no server data,
      // which exercises the CreateAttachmentException branches in CreateAttachmentsUpdateItem.
      var attCrEx = (CreateAttachmentException)constr5.Invoke(new object[] { attRespColl, "Create Attachments failed." });
      throw attCrEx;
    }

    #endregion
  }
}
