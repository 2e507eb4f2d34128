using System.DirectoryServices;
using System.Management;
using System.Management.Automation;

namespace Briririo.Zalvimex.Prime {
    /// <summary>
    /// Holds no state of its own. Each member hands the service name to ServicesHelper, so what
    /// happens on a null, empty or unknown name depends on those helpers.
    /// </summary>
    public class Services :IServices {

        #region IServices Members
        /// <summary>
        /// This function disables the service. Any call to start the service will not work until the service is re-enabled.
        /// </summary>
        /// <param name="sServiceName"></param>
        public void DisableService(string sServiceName) {
            // Disabling should touch only the start mode. The type is passed as
            // SERVICETYPE_NO_CHANGE, the other settings as null, and failure actions are left
            // alone with false.
            ServicesHelper.ServiceConfig.PrimeConfigureService(sServiceName, null, null, null, null, null, ServicesHelper.ServiceType.SERVICETYPE_NO_CHANGE, ServicesHelper.ServiceStartType.SERVICE_DISABLED, null, null, false);
        }
        /// <summary>
        /// This function removes the service
        /// </summary>
        /// <param name="sServiceName"></param>
        public void DeleteService(string sServiceName) {
            ServicesHelper.ServiceConfig.PrimeDeleteService(sServiceName);
        }
        /// <summary>
        /// This function starts the service
        /// </summary>
        /// <param name="sServiceName"></param>
        public void StartService(string sServiceName) {
            ServicesHelper.ServiceControl.SendServiceAction(sServiceName, ServicesHelper.SERVICE_COMMANDS.START);
        }
        /// <summary>
        /// This function stops the service
        /// </summary>
        /// <param name="sServiceName"></param>
        public void StopService(string sServiceName) {
            ServicesHelper.ServiceControl.SendServiceAction(sServiceName, ServicesHelper.SERVICE_COMMANDS.STOP);
        }
        /// <summary>
        /// This function restarts the service
        /// </summary>
        /// <param name="sServiceName"></param>
        public void RestartService(string sServiceName) {
            // Restart goes out as one RESTART command, not as a STOP followed by a START from
            // here.
            ServicesHelper.ServiceControl.SendServiceAction(sServiceName, ServicesHelper.SERVICE_COMMANDS.RESTART);
        }
        /// <summary>
        /// This function allows to change the service Config parameters
        /// </summary>
        /// <param name="sServiceName">Service Name you want to change</param>
        /// <param name="sUserName">user that is allowed to run</param>
        /// <param name="sUserPassword">password of the user specified</param>
        /// <param name="sUserDomain">domain (if any) of the user</param>
        /// <param name="sPath">path of the service</param>
        /// <param name="sDisplayName">Display Name of the service</param>
        /// <param name="stType">Service Type as <see cref="ServicesHelper.ServiceType"/> type</param>
        /// <param name="sstStartType">Service Start Type as <see cref="ServicesHelper.ServiceStartType"/> type</param>
        /// <param name="sDependencies">Service Dependencies as string.</param>
        /// <param name="sDescription">Service description</param>
        /// <param name="bChangeFailureActions">should failure service actions be changed</param>
        public void ConfigureService(string sServiceName, string sUserName, string sUserPassword, string sUserDomain, string sPath, string sDisplayName, ServicesHelper.ServiceType stType, ServicesHelper.ServiceStartType sstStartType, string sDependencies, string sDescription, bool bChangeFailureActions) {
            // Arguments are forwarded in the same order as PrimeConfigureService takes them. Seven
            // of them are strings, so swapping two would still compile but change the wrong
            // setting.
            ServicesHelper.ServiceConfig.PrimeConfigureService(sServiceName, sUserName, sUserPassword, sUserDomain, sPath, sDisplayName, stType, sstStartType, sDependencies, sDescription, bChangeFailureActions);
        }

        #endregion
    }
}
