using System.ServiceProcess;
using Briririo.Zalvimex.Prime.ServicesHelper;

namespace RFASTSetupWizard.Helper
{
    /// <summary>
    /// Service settings the summary page changes. The start type goes through Prime's ServiceConfig,
    /// which keeps it as the Start value of the service's key; ServiceStartMode has the same numbers.
    /// </summary>
    public static class ServiceHelper
    {
        public static bool ChangeStartMode(ServiceController svc, ServiceStartMode mode)
        {
            return ServiceConfig.PrimeConfigureService(svc.ServiceName, null, null, null, null, null,
                Briririo.Zalvimex.Prime.ServicesHelper.ServiceType.SERVICETYPE_NO_CHANGE, (ServiceStartType)mode, null, null, false);
        }
    }
}
