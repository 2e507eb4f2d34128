using System.Threading;

namespace LMClientService.LicenseValidators
{
    /// <summary>
    /// Abstract class representing the role license validator.
    /// </summary>
    abstract class IRoleLicenseValidator
    {
        #region Public
        /// <summary>
        /// Configured role for the validator.
        /// </summary>
        public CONFIGURED_ROLES Role { get; protected set; }

        /// <summary>
        /// IP-Address of the License-Manager-Server
        /// </summary>
        public string ServerIP { get; set; }

        /// <summary>
        /// Port of the LicenseServer.
        /// </summary>
        public string ServerPort { get; set; }

        /// <summary>
        /// Customer-ID of this instance of the client.
        /// </summary>
        public string CustomerID { get; set; }

        /// <summary>
        /// SiteID of this instance of the client.
        /// </summary>
        public string SiteGUID { get; set; }

        /// <summary>
        /// Timer handle for the license server.
        /// </summary>
        public Timer LicenseScheduler { get; set; }
        #endregion

        #region Virtual Methods

        /// <summary>
        /// Method that determines if the framework is intended for respected role.
        /// </summary>
        /// <returns>True if the role is configured; otherwise, false.</returns>
        public abstract bool IsRoleConfigured();

        /// <summary>
        /// Validates the calling role license.
        /// </summary>
        /// <returns>Returns the LicenseStatus.</returns>
        public abstract LICENSE_STATUS GetLicenseStatus();

        /// <summary>
        /// Executes the license validation action depending on the License status respected to the role.
        /// </summary>
        public abstract void ExecuteValidateAction();

        #endregion
    }
}
