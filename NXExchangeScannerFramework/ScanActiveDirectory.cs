/*
 * Lists Active Directory person accounts through a paged directory search and passes their mail
 * addresses, minus those SkipMailbox rejects, to the account list initialiser. DoWork first clears
 * ErrorMessage, ErrorCode and CredentialsFailed. Depending on the flag set by
 * SetDoWorkThrowsException, it then either lets exceptions escape or records them in those
 * properties. Finished only logs an exception that is passed in.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Text.RegularExpressions;
using NXActiveDirectory;
using SharedCS;
using System.Linq;
using NXExchangeShared.Credentials;
using NXExchangeShared.StateModel;

namespace NXExchangeScannerFramework
{
	public class ScanActiveDirectory : BasicScanner
	{
		private IAccountListInitialiser _iAccountListInitialiser;
		private IDirectoryRootOwner _iDirectoryRootOwner;
		private ICredentialsModel _credModel;
		public string ErrorMessage { get; set; }
		public int ErrorCode { get; set; }
		public bool CredentialsFailed { get; set; }
		private bool _doWorkThrowException;

		public ScanActiveDirectory(IStateChangeHandler iStateHandler
			, IAccountListInitialiser iAccountListInitialiser
			, IDirectoryRootOwner iDirectoryRootOwner
			, ICredentialsModel credModel)
			: base(iStateHandler)
		{
			_iAccountListInitialiser = iAccountListInitialiser;
			_iDirectoryRootOwner = iDirectoryRootOwner;
			_credModel = credModel;
		}

		public override void DoWork()
		{
			ErrorMessage = String.Empty;
			ErrorCode = 0;
			CredentialsFailed = false;

			// SetDoWorkThrowsException must be called before DoWork for this path to apply.
			// Exceptions then reach the caller, and the error properties stay at their cleared
			// values.
			if (_doWorkThrowException)
			{
				InternalDoWork();	//this path gives proper stack trace for unhandled exceptions
			}
			else
			{
				try
				{
					InternalDoWork();
				}
				catch (InvalidOperationException e)
				{
					ErrorMessage = e.Message;
				}
				catch (NotSupportedException e)
				{
					ErrorMessage = e.Message;
				}
				catch (DirectoryServicesCOMException e)
				{
					ErrorMessage = e.Message;
					ErrorCode = e.ErrorCode;
					// ErrorCode is an int, while the hex literal is a uint above int.MaxValue.
					// Without the cast, the comparison would widen both values to long and never
					// match.
					CredentialsFailed = ((uint)e.ErrorCode == 0x8007052E);	//ERROR_LOGON_FAILURE
				}
				catch (Exception ex)
				{
					ErrorMessage = ex.Message;
				}
			}
		}

		private void InternalDoWork()
		{
			using (DirectorySearcher directorySearcher = new DirectorySearcher(_iDirectoryRootOwner.ActiveDirectoryCredentials))
			{
				directorySearcher.Filter = @"(&(objectClass=user)(objectCategory=person))";
				directorySearcher.PropertiesToLoad.Add("samaccountname");
				directorySearcher.PropertiesToLoad.Add("mail");
				// A non-zero page size makes FindAll fetch the results page by page rather than
				// stopping at the server's result limit.
				directorySearcher.PageSize = 1000;

				using (SearchResultCollection results = directorySearcher.FindAll())
				{
					if (null != results)
					{
						List<string> emailAddresses = new List<string>();

						foreach (SearchResult result in results)
						{
							if (result.Properties.Contains("samaccountname") && result.Properties.Contains("mail"))
							{
								// Only the first value of the mail attribute is checked and kept.
								if (!SkipMailbox((string)(result.Properties["mail"][0])))
								{
									emailAddresses.Add((string)(result.Properties["mail"][0]));
								}
							}
						}

						_iAccountListInitialiser.InitialiseAccountList(emailAddresses);
					}
				}
			}
		}
		

		public static bool SkipMailbox(string name)
		{
			// A name with no '@', such as "admin", or one starting with '@', such as "@x.com", is
			// skipped.
			if (!name.Contains('@') || name.StartsWith("@"))
			{
				return true;
			}

			// If name looks like a GUID (contains 16 byte hex value)...  might be an Exchange_mailbox_discovery or a mailbox from another domain into which this 
			// server has a  cross domain exchange mailbox access agreement.
			string guidPattern = @"(?i)({|)[a-f0-9]{8}((-|)[a-f0-9]{4}){3}(-|)[a-f0-9]{12}(}|)$";
			string[] emailAddressParts = name.Split('@');
			if (emailAddressParts.Length == 0)
			{
				return true;
			}

			return Regex.IsMatch(emailAddressParts[0], guidPattern);
		}

		public override void Finished(string reportDBLocation, string versionNumber, Exception ex, out bool reportGenerationError)
		{
			// This is always false, because nothing here generates a report.
			reportGenerationError = false;

			if (null != ex)
			{
				NXLogger.LogException(ex, false, @"Unhandled exception on Active Directory scan background thread. Exception message: ", string.Empty);
			}
		}

		public void SetDoWorkThrowsException(bool doWorkThrowsException)
		{
			_doWorkThrowException = doWorkThrowsException;
		}
	}
}
