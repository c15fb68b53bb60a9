/*
 * WCF contract for the remote license check; the memento is passed by ref so the server's updates
 * return to the caller.
 */
using System.ServiceModel;

namespace Rendario.Applications.Licensing {
    [ServiceContract]
    public interface ILicenseService {
        [OperationContract]
        LicenseResult IsLicensed(ref TraceMemento memento, string productId, string applicationName, string machineName);
    }
}
