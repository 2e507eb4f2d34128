/*
 * Declares plain data types for the module: an include/exclude selector and value-type records for
 * a product and for storage or appliance endpoints. None of them hold logic. Callers set the
 * public fields directly, and assigning one of these structs copies all of its fields.
 */
using System;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using Microsoft.PowerShell;
using Briririo.Zalvimex.Prime;

namespace PSModules
{
    public enum ExtensionType
    {
        /// <summary>
        /// NoVal is the first member, so it is the default of any ExtensionType field that is never
        /// assigned.
        /// </summary>
        NoVal,
        Include,
        Exclude
    };

    internal struct ProductInfo
    {
        public string Version;
        public string IPAddress;
        public string UpTime;
        public string ExpriryDate;
        public string SystemID;
    };
    internal struct TALVETRAServer
    {
        public string Server;
        public string LocalPath;
    };

    public struct AzureStorage
    {
        public string StorageAcc;
        public string Username;
        public string Password;
    };
    public struct CoreAppliance
    {
        public string ApplianceID;
        public string IPAddress;
        public int SSL;
    };
    public struct DAS_iSCSIMount
    {
        public string StorageName;
        public string LocalPath;
    };
    public struct GenericSMB
    {
        public string NetBIOS;
        public string Username;
        public string Password;
    };
}
