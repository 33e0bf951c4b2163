/*
 * Lets argument objects carry a settable credentials model between components.
 */
namespace NXExchangeShared.Credentials
{
    public interface IModelArgs
    {
        ICredentialsModel CredentialsModel { get; set; }
    }
}
