using System.Net;
using Microsoft.Exchange.WebServices.Data;

namespace NXExchangeShared.ExchangeService
{
    public static class AuthorisationUtils
    {
        /// <summary>
        /// A request the server refused as unauthorised (HTTP 401) ends the run: the credentials
        /// need the user's attention.
        /// </summary>
        public static void ThrowIfNotAuthorised(ServiceRequestException ex)
        {
            WebException we = ex.InnerException as WebException;
            if (we != null && WebExceptionStatus.ProtocolError == we.Status)
            {
                HttpWebResponse response = we.Response as HttpWebResponse;
                if (null != response && HttpStatusCode.Unauthorized == response.StatusCode)
                {
                    throw new NXExchangeServiceRunRequiresAttentionException();
                }
            }
        }
    }
}
