/*
 * Checks the CSG role's license against the license server over HTTPS and hands the result to the
 * shared grace-mode logic. IsRoleConfigured reads the pipe-separated IntendedRole registry value.
 * GetLicenseStatus sends the customer, site, role, host name and IPv4 address as a query, stores
 * VALID or INVALID in _status, and keeps the HTTP response in _response. ExecuteValidateAction
 * must run after GetLicenseStatus. It passes _status to a GraceModeValidationExecutor, which reads
 * the kept response body on success or starts or checks the implicit grace window on failure, and
 * then closes the response.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Web.Script.Serialization;
using EventLoggerLib;
using LMClientService.Helpers;
using LMClientService.Models;
using Microsoft.Win32;

namespace LMClientService.LicenseValidators
{
    /// <summary>
    /// Represents the license validator for CSG role.
    /// </summary>
    class CSGLicenseValidator : IRoleLicenseValidator
    {
        #region Private Variables

        /// <summary>
        /// Base registry location for the license client.
        /// </summary>
        private const string _baseRegistryLocation = "Software\\Briririo\\LicenseClient";
        
        /// <summary>
        /// _response from LMS.
        /// </summary>
        private HttpWebResponse _response;

        /// <summary>
        /// Current license status.
        /// </summary>
        private LICENSE_STATUS _status = LICENSE_STATUS.ROLE_NOT_CONFIGURED;
        #endregion

        #region Constructor

        /// <summary>
        /// Class constructor.
        /// </summary>
        public CSGLicenseValidator() => Role = CONFIGURED_ROLES.CSG;

        #endregion

        #region Private Methods

        /// <summary>
        /// Resolves the host name through DNS and returns the text form of the last IPv4 address in
        /// the list, because each match overwrites the one before it. The result goes straight into
        /// the ip query parameter, including either fallback value.
        /// </summary>
        private string GetIpv4Address(string hostName)
        {
            // Kept when the lookup succeeds but holds no IPv4 entry.
            string address = "localhost";
            try
            {
                foreach (var a in Dns.GetHostEntry(hostName).AddressList)
                {
                    // Matching the enum name InterNetwork keeps IPv4 entries only; IPv6 entries
                    // report InterNetworkV6 and are skipped.
                    if (a.AddressFamily.ToString() == "InterNetwork")
                    {
                        address = a.ToString();
                    }
                }
            }
            catch (Exception)
            {
                // Any resolution failure, such as an unknown host, is reported to the server as
                // "N.A" instead of ending the license check.
                address = "N.A";
            }

            return address;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Method that determines if the framework is intended for CSG role.
        /// </summary>
        /// <returns>True if the role is configured; otherwise, false.</returns>
        public override bool IsRoleConfigured()
        {
            bool roleOutput = false;
            // Opening the 64-bit view explicitly makes a 32-bit process read the same HKLM key as
            // a 64-bit one, rather than the redirected WOW6432Node copy.
            using (RegistryKey localKey =
                RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                // OpenSubKey returns null when the key is absent, which leaves the result false.
                RegistryKey key = localKey.OpenSubKey(_baseRegistryLocation);
                if (key != null)
                {
                    // Expects IntendedRole to be a string value whenever the key exists. Each
                    // segment must equal the role name ignoring case. For "Core|csg" the segments
                    // are "Core" and "csg", and "csg" matches "CSG".ToLower(), so the method
                    // returns true. Unlike the Core and Edge validators, a "Symmetric" segment
                    // does not count here.
                    roleOutput = Array.Exists(((string)key.GetValue("IntendedRole")).Split('|'),
                                              role =>
                                              role.ToLower() == Role.ToString().ToLower());
                }
            }

            return roleOutput;
        }
        
        /// <summary>
        /// Gets the license status.
        /// </summary>
        /// <returns>Returns the LicenseStatus.</returns>
        public override LICENSE_STATUS GetLicenseStatus()
        {
            // The local host name is sent as is and is also used to look up the IPv4 address.
            var hostName = Dns.GetHostName();
            var ipv4add = GetIpv4Address(hostName);

            // The role is lower-cased, so the query carries role=csg next to the customer, site
            // and machine identity.
            var uri = string.Format("https://{0}:{1}/lms/api/v1/license?custid={2}&siteguid={3}&role={4}&hostname={5}&ip={6}",
                                        ServerIP, ServerPort, CustomerID,
                                        SiteGUID, Role.ToString().ToLower(), hostName, ipv4add);
            Program.log.Information("URL : {0}", uri);

            HttpWebRequest webRequest;

            try
            {
                Program.log.Information("Creating and initializing the web request.");
                // The as-cast gives null for a non-HTTP request object, and in that case the whole
                // check is skipped and _status keeps its earlier value.
                webRequest = WebRequest.Create(uri) as HttpWebRequest;
                if (webRequest != null)
                {
                    webRequest.UserAgent = "License Manager Client";
                    webRequest.KeepAlive = false;
                    // 30 * 1000 = 30000 ms. After 30 seconds without an answer, GetResponse gives
                    // up by throwing a WebException, which the catch below handles.
                    webRequest.Timeout = 30 * 1000;
                    Program.log.Debug("Web Request parameters are : UserAgent -> License Manager Client , KeepAlive-> false , Timeout -> 15 sec.");

                    // GetResponse throws WebException for HTTP error statuses and connection
                    // failures, so this line is reached only with a successful answer. The
                    // response is stored instead of disposed because ExecuteValidateAction later
                    // reads its body.
                    _response = webRequest.GetResponse() as HttpWebResponse;
                    if (webRequest.HaveResponse && _response != null)
                    {
                        _status = LICENSE_STATUS.VALID;
                    }
                    else
                    {
                        Program.EventLogger.WriteToLog("[License Validation] Unable to contact the License Server.", EventLogEntryType.Error,
                                                       CategoryType.None, EventIdType.None);

                        Program.log.Error("[License Validation] Unable to contact the License Server.");
                        _status = LICENSE_STATUS.INVALID;
                    }
                }

            }
            catch (WebException webExp)
            {
                // A socket-level timeout gets an extra log line; other socket errors go only
                // through the general logging below.
                if (webExp.InnerException is SocketException socketEx)
                {
                    var socketExcep = socketEx.SocketErrorCode;
                    if (socketExcep == SocketError.TimedOut)
                    {
                        Program.log.Error("It seems that the LMS has been shut down." + "Kindly start LMS Machine.");
                    }
                }
                
                string serverErr = "None";
                // A WebException has a Response only when the server actually answered, for
                // example with an error status. For DNS or connection failures it is null, and
                // serverErr stays "None".
                if (webExp.Response != null)
                {
                    using (var errorResponse = (HttpWebResponse)webExp.Response)
                    {
                        serverErr = errorResponse.StatusDescription;
                        // When a body stream is available, its text replaces the status
                        // description, so the logged server error is what the server sent with the
                        // error status.
                        Stream dataError = webExp.Response.GetResponseStream();
                        if (dataError != null)
                            serverErr = (new StreamReader(dataError)).ReadToEnd();
                    }
                }

                var exceptionErr = webExp.Message;

                Program.EventLogger.WriteToLog("[License Validation] License validation request returned an error." +
                                               "\n\nException Details:\n" + exceptionErr +
                                               "\n\nServer Error:\n" + serverErr, EventLogEntryType.Error,
                                               CategoryType.None, EventIdType.None);

                Program.log.Error("[License Validation] License validation request returned an error.");
                Program.log.Error("Exception Details : {0}", exceptionErr);
                Program.log.Error("Server Error : {0}", serverErr);
                _status = LICENSE_STATUS.INVALID;
            }

            // Returns the same value it stores, so ExecuteValidateAction acts on the result of the
            // most recent call.
            return _status;
        }

        /// <summary>
        /// Method that executes the license validation action.
        /// </summary>
        public override void ExecuteValidateAction()
        {
            // A new executor is built on every call from the current status, so grace state
            // carries over between runs only through what the executor persists in the
            // configuration file.
            GraceModeValidationExecutor graceExec = new GraceModeValidationExecutor(this, _status);
            // Only INVALID and VALID trigger grace handling. ROLE_NOT_CONFIGURED, the starting
            // value before GetLicenseStatus has run, skips both and only closes any response.
            switch (_status)
            {
                case LICENSE_STATUS.INVALID:
                    graceExec.SetAndCheckImplicitGrace();
                    break;

                case LICENSE_STATUS.VALID:
                    // The executor reads the JSON body from this response, so this call has to
                    // come before the Close below.
                    graceExec.NotifyPreExpiryOrExplicitGraceMode(_response);
                    break;
            }

            //Closing the web connection.
            if (this._response != null)
            {
                // Releases the connection that was kept open since GetLicenseStatus.
                _response.Close();
                Program.log.Information("Closing the HTTP Web Response.");
            }
        }
        #endregion
    }
}
