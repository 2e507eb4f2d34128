/*
 * Registers a backend storage server through IServer from PowerShell. The helper cmdlets further
 * down each build one config object (GenericSMB, AzureStorage or DAS_iSCSIMount) and write it to
 * the pipeline. The caller passes that object as -Config together with a -Type that names its
 * kind. ProcessRecord casts Config to the type chosen by -Type, pulls out a server name, local
 * folder and credentials, and makes one AddBackendServer call. Errors raised inside ProcessRecord,
 * such as a null config or a Config object of the wrong kind, are caught and reported as a warning
 * rather than a terminating error.
 */
using System;
using System.Management.Automation;
using Briririo.Zalvimex.Prime;

namespace PSModules
{
    [Cmdlet(VerbsCommon.Add, "TALVETRABackendServer")]
    public class AddTALVETRABackendServer : PSCmdlet
    {
        /// <summary>
        /// Each cmdlet instance builds its own Server in the constructor, so nothing is shared
        /// between invocations.
        /// </summary>
        IServer m_server;
        string _ServerType;
        object _config;

        public AddTALVETRABackendServer()
        {
            m_server = new Briririo.Zalvimex.Prime.Server();
        }

        [Parameter(Mandatory = true,
            Position = 0,
            HelpMessage = "Enter Backend Server type one of below: \n1. Generic SMB, \n2. Azure File Storage, \n3. DAS / iSCSI Mount.")]
        public string Type
        {
            get { return _ServerType; }
            set { _ServerType = value; }
        }

        [Parameter(Mandatory = true,
            Position = 1,
            HelpMessage = "Accepts an object of any one of the backend server type.")]
        public object Config
        {
            get { return _config; }
            set { _config = value; }
        }

        protected override void BeginProcessing()
        {
            this.WriteVerbose("Enter Backend Server type : \n1. Generic SMB, \n2. Azure File Storage, \n3. DAS / iSCSI Mount ");
        }

        protected override void ProcessRecord()
        {

            GenericSMB GenericSMB_Obj = new GenericSMB();
            string ServerName = string.Empty;
            string localFolder = string.Empty;
            string username = string.Empty;
            string password = string.Empty;

            try
            {
                // A null config throws a bare exception only so that the catch below turns it into
                // the generic warning; nothing is added.
                if (_config == null)
                {
                    throw new Exception();
                }
                // Each type is accepted by its label or its number, as the help text lists them.
                switch (_ServerType.Trim())
                {
                    case "Generic SMB":
                    case "1":
                        // The cast throws InvalidCastException when Config holds a different type
                        // than -Type names, for example -Type 1 with an AzureStorage object, and
                        // the catch reports that as the warning.
                        GenericSMB_Obj = (GenericSMB)_config;
                        ServerName = GenericSMB_Obj.NetBIOS;

                        // Credentials are copied only as a pair: if either is null, username and
                        // password both stay empty strings.
                        if ((GenericSMB_Obj.Username != null) && (GenericSMB_Obj.Password != null))
                        {
                            username = GenericSMB_Obj.Username;
                            password = GenericSMB_Obj.Password;
                        }
                        break;

                    case "Azure File Storage":
                    case "2":
                        AzureStorage AzureStorage_Obj = (AzureStorage)_config;
                        ServerName = AzureStorage_Obj.StorageAcc;
                        username = AzureStorage_Obj.Username;
                        password = AzureStorage_Obj.Password;
                        break;

                    case "DAS / iSCSI Mount":
                    case "3":
                        // A DAS / iSCSI mount carries no credentials, so username and password
                        // stay empty and only the name and local path are passed on.
                        DAS_iSCSIMount DAS_iSCSIMount_Obj = (DAS_iSCSIMount)_config;
                        ServerName = DAS_iSCSIMount_Obj.StorageName;
                        localFolder = DAS_iSCSIMount_Obj.LocalPath;
                        break;
                    default:
                        // An unrecognised type changes none of the four values, which are all
                        // still empty, so the check below skips the add and only this message is
                        // written.
                        WriteObject("Please enter correct type.");
                        break;

                }

                // The add runs when at least one value is non-empty, and each value is trimmed
                // first, so " srv01 " is passed as "srv01".
                if (!string.IsNullOrEmpty(ServerName) || !string.IsNullOrEmpty(localFolder) || !string.IsNullOrEmpty(username)
                    || !string.IsNullOrEmpty(password))
                {
                    m_server.AddBackendServer(ServerName.Trim(), localFolder.Trim(), username.Trim(), password.Trim());
                    // Written only after AddBackendServer returns without throwing.
                    WriteObject("Backend Server added successfully.");
                }
            }
            catch (Exception)
            {
                this.WriteWarning("Error occurred while adding backend server.");
            }


        }
    }



    /// <summary>
    /// Emits a GenericSMB config object to pass as -Config to Add-TALVETRABackendServer.
    /// </summary>
    [Cmdlet(VerbsCommon.Add, "TALVETRAGenericSMBEntry")]
    public class AddTLNSMBEntry:PSCmdlet
    {
        private string _NetBIOS;
        private string _username;
        private string _password;

        [Parameter(Mandatory = true,
     Position = 0,
     HelpMessage = "Enter NetBIOS / FQDN.")]
        public string NetBIOS
        {
            get { return _NetBIOS; }
            set { _NetBIOS = value; }
        }

        [Parameter(Mandatory = false,
    Position = 1,
    HelpMessage = "Enter local username of the backend.")]
        public string UserName
        {
            get { return _username; }
            set { _username = value; }
        }

        [Parameter(Mandatory = false,
            Position = 2,
            HelpMessage = "Enter local password of the backend.")]
        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }
        public GenericSMB smbObj;
        protected override void ProcessRecord()
        {
            smbObj.NetBIOS = _NetBIOS.Trim();
            // Credentials are set only when both are given, so passing just -UserName or just
            // -Password leaves both unset on the emitted object.
            if((!string.IsNullOrEmpty(_username)) && (!string.IsNullOrEmpty(_password)))
            {
                smbObj.Username = _username.Trim();
                smbObj.Password = _password.Trim();
            }
            WriteObject(smbObj);
        }
    }

    /// <summary>
    /// Emits an AzureStorage config for -Type 2 of Add-TALVETRABackendServer. All three values are
    /// mandatory and are trimmed before they are stored on objAzure.
    /// </summary>
    [Cmdlet(VerbsCommon.Add, "TALVETRAAzureFileStorage")]
    public class AddTALVETRAAzureFileStorage: PSCmdlet
    {
        private string _storageAcc;
        private string _username;
        private string _password;

        [Parameter(Mandatory =true,
            Position =0,
            HelpMessage ="Enter Storage Account information.")]
        public string StorageAccount
        {
            get { return _storageAcc; }
            set { _storageAcc = value; }
        }

        [Parameter(Mandatory = true,
           Position = 1,
           HelpMessage = "Enter Azure account username.")]
        public string UserName
        {
            get { return _username; }
            set { _username = value; }
        }

        [Parameter(Mandatory = true,
          Position = 2,
          HelpMessage = "Enter Azure account password.")]
        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }
        public AzureStorage objAzure;
        protected override void ProcessRecord()
        {
            objAzure.StorageAcc = _storageAcc.Trim();
            objAzure.Username = _username.Trim();
            objAzure.Password = _password.Trim();
            WriteObject(objAzure);
        }
    }


    /// <summary>
    /// Emits a DAS_iSCSIMount config, which the add cmdlet accepts under type "3".
    /// </summary>
    [Cmdlet(VerbsCommon.Add, "TLNDAS_iSCSI_Mount")]
    public class AddTLNDAS_iSCSI_Mount: PSCmdlet
    {
        private string _storageName;
        private string _localPath;

        [Parameter(Mandatory = true,
            Position = 0,
            HelpMessage = "Enter Storage Name.")]
        public string StorageName
        {
            get { return _storageName; }
            set { _storageName = value; }
        }

        [Parameter(Mandatory = true,
           Position = 1,
           HelpMessage = "Enter local path.")]
        public string LocalPath
        {
            get { return _localPath; }
            set { _localPath = value; }
        }
        public DAS_iSCSIMount objMount;
        protected override void ProcessRecord()
        {
            // Both values are trimmed here, so the add cmdlet receives them without surrounding
            // spaces.
            objMount.StorageName = _storageName.Trim();
            objMount.LocalPath = _localPath.Trim();
            WriteObject(objMount);
        }
    }
}
