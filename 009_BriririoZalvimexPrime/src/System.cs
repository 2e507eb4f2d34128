/*
 * Gathers machine-level operations behind one class: domain-join status via Netapi32, DPAPI
 * encryption and decryption of strings and bytes, disk clearing by running a helper executable
 * while drivers and services are held disabled, and Ethernet adapter enumeration. Feature health,
 * install version and display texts are read from the registry through RegistryBackend, and many
 * public methods only create a PrimeHelper or PrimeCabinet per call and forward their arguments.
 * The DPAPI path is the most involved: overloads narrow to one byte-array method that copies
 * inputs into unmanaged blobs, calls crypt32, copies the result back into a managed array and
 * frees every blob in a finally block.
 */
using System;
using System.ComponentModel;
using System.DirectoryServices;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text;
using System.Linq;
using static Briririo.Zalvimex.Prime.PrimeHelper;

namespace Briririo.Zalvimex.Prime
{
	/// <summary>
	/// The class has no instance fields, so each public method stands alone; shared values are
	/// static constants and settings, and helper objects are created per call.
	/// </summary>
	public class PrimeSystem : ISystem
	{
		//  From  WinBase.h
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]  //Unicode for *Ex method
		struct STARTUPINFO
		{
			//  DWORD
			public Int32 cb;
			//  LPTSTR
			public string lpReserved, lpDesktop, lpTitle;
			//  DWORD
			public Int32 dwX, dwY, dwXSize, dwYSize, dwXCountChars, dwYCountChars, dwFillAttribute, dwFlags;
			//  WORD
			public Int16 wShowWindow, cbReserved2;
			//  LPBYTE
			public IntPtr lpReserved2;
			//  HANDLE
			public IntPtr hStdInput, hStdOutput, hStdError;
		}
		//  From  WinBase.h
		private struct PROCESS_INFORMATION
		{
			//  HANDLE
			public IntPtr hProcess, hThread;
			//  DWORD
			public Int32 dwProcessId, dwThreadId;
		}
		/// <summary>
		/// scDiskHelper compares these values with ==, so exactly one is passed at a time;
		/// opScrubDisk is zero and leaves CleanDiskType unwritten.
		/// </summary>
		[Flags]
		public enum CLEARDISKOPERATION
		{
			opScrubDisk = 0x00000000,
			opClearDisk = 0x00000001,
			opClearDiskForEncryption = 0x00000002
		};
		/// <summary>
		/// Passed to WaitForSingleObject as the Win32 INFINITE timeout, so scDiskHelper blocks
		/// until the scrub process exits, however long it runs.
		/// </summary>
		public static UInt32 INFINITE = 0xFFFFFFFF;
		/// <summary>
		/// IsInDomain compares the NetGetJoinInformation result with this value; any other result
		/// makes it throw.
		/// </summary>
		public const Int32 ErrorSuccess = 0; //returned by NetJoinDomain when successful.
		//  Get exit code of a process
		[DllImport("kernel32.dll", SetLastError = true)]
		static extern bool GetExitCodeProcess(IntPtr hProcess, out UInt32 lpExitCode);
		//  Create a process
		[DllImport("kernel32.dll")]
		static extern bool CreateProcess(string lpApplicationName,
			   string lpCommandLine, string sNullString, string sNullString2, bool bInheritHandles,
				   UInt32 dwCreationFlags, IntPtr lpEnvironment, string lpCurrentDirectory, [In] ref STARTUPINFO lpStartupInfo,
			   out PROCESS_INFORMATION lpProcessInformation);
		//  Wait for a process to exit
		[DllImport("kernel32", SetLastError = true, ExactSpelling = true)]
		internal static extern Int32 WaitForSingleObject(
			IntPtr handle, // handle to object
			UInt32 milliseconds   // time-out interval
			);
		//  Close an object handle
		[DllImport("kernel32.dll", SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		static extern bool CloseHandle(IntPtr hObject);

		// hard-code CRYPTPROTECT_UI_FORBIDDEN
		// do not allow any interface during crypt operations
		private const int CRYPTPROTECT_UI_FORBIDDEN = 0x1;
		/// <summary>
		/// Added to the flags only for KeyType.MachineKey, so the data is protected with the
		/// machine key instead of the calling user's key.
		/// </summary>
		private const int CRYPTPROTECT_LOCAL_MACHINE = 0x4;
		/// <summary>
		/// Equal to IntPtr.Zero; InitPrompt uses it as the owner window handle, meaning no window.
		/// </summary>
		static IntPtr NullPtr = ((IntPtr)((Int32)(0)));

		//  network status for machine.
		public enum NetJoinStatus
		{
			/// <summary>
			/// Values start at 0 in the native join-status order, so the marshalled integer maps
			/// straight onto these names; IsInDomain counts only NetSetupDomainName as joined.
			/// </summary>
			NetSetupUnknownStatus = 0,
			NetSetupUnjoined,
			NetSetupWorkgroupName,
			NetSetupDomainName
		}

		/// <summary>
		/// A null server name asks about the local machine; the domain buffer is allocated by the
		/// API and has to be released with NetApiBufferFree.
		/// </summary>
		[DllImport("Netapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern int NetGetJoinInformation(
			string server,
			out IntPtr domain,
			out NetJoinStatus status);

		[DllImport("Netapi32.dll")]
		public static extern int NetApiBufferFree(IntPtr Buffer);
		//	checks if machine is in domain or not.
		public static bool IsInDomain()
		{
			NetJoinStatus status = NetJoinStatus.NetSetupUnknownStatus;
			IntPtr pDomain = IntPtr.Zero;
			int result = NetGetJoinInformation(null, out pDomain, out status);
			// The name buffer is freed whenever one came back, before the result is checked,
			// because its text is never read here.
			if (pDomain != IntPtr.Zero)
			{
				NetApiBufferFree(pDomain);
			}
			// A failed lookup throws instead of returning false, so false always means the lookup
			// worked and the machine is in a workgroup or unjoined.
			if (result == ErrorSuccess)
			{
				if (status == NetJoinStatus.NetSetupDomainName)
				{
					return true;
				}
				else return false;

			}
			else
			{
				throw new Exception("Domain Info Get Failed");
			}
		}

		public void ClearDiskForEncryption()
		{
			// The first two characters of the cache mount point are taken as the drive, e.g.
			// "D:\cache" gives "D:"; a mount point shorter than two characters makes Substring
			// throw.
			string sDriveLetter = PrimeHelper.GetCacheMountPoint().Substring(0, 2);
			scDiskHelper(sDriveLetter, CLEARDISKOPERATION.opClearDiskForEncryption);
		}
		public void ScrubDisk()
		{
			string sDriveLetter = PrimeHelper.GetCacheMountPoint().Substring(0, 2);
			scDiskHelper(sDriveLetter, CLEARDISKOPERATION.opScrubDisk);
		}

		/// <summary>
		/// Forwards the group name and the add/remove code unchanged to PrimeHelper.
		/// </summary>
		public void AddRemoveLocalGroup(string sGroup, int iAddRemove)
		{
			PrimeHelper oHelper = new PrimeHelper();
			oHelper.AddRemoveLocalGroup(sGroup, iAddRemove);
		}

		/// <summary>
		/// Forwards domain, credentials, OU and the add/remove code unchanged to
		/// PrimeHelper.AddRemoveServerToDomain.
		/// </summary>
		public void AddRemoveServerFromDomain(string sDomainName, string sDomainAdminName, string sDomainAdminPword, string sOU, int iAddRemove)
		{
			PrimeHelper oHelper = new PrimeHelper();
			oHelper.AddRemoveServerToDomain(sDomainName, sDomainAdminName, sDomainAdminPword, sOU, iAddRemove);
		}

		public void ClearDisk()
		{
			string sDriveLetter = PrimeHelper.GetCacheMountPoint().Substring(0, 2);
			scDiskHelper(sDriveLetter, CLEARDISKOPERATION.opClearDisk);
		}

		/// <summary>
		/// cbSize must hold the marshalled size of the struct; with no flags, no window and no
		/// prompt text, together with CRYPTPROTECT_UI_FORBIDDEN, DPAPI shows no dialog.
		/// </summary>
		private static void InitPrompt(ref CRYPTPROTECT_PROMPTSTRUCT ps)
		{
			ps.cbSize = Marshal.SizeOf(typeof(CRYPTPROTECT_PROMPTSTRUCT));
			ps.dwPromptFlags = 0;
			ps.hwndApp = NullPtr;
			ps.szPrompt = null;
		}

		/// <summary>
		/// Copies the managed bytes into a new unmanaged buffer; the blob owns that memory
		/// afterwards and Encrypt and Decrypt free it in their finally blocks, with null input
		/// treated as zero bytes.
		/// </summary>
		private static void InitBLOB(byte[] data, ref DATA_BLOB blob)
		{
			// use empty array for null parameter
			if (data == null)
				data = new byte[0];
			// allocate memory inside data BLOB
			blob.pbData = Marshal.AllocHGlobal(data.Length);
			// validate return pointer
			if (blob.pbData == IntPtr.Zero)
				throw new Exception("Unable to allocate data buffer for BLOB structure.");
			// record length
			blob.cbData = data.Length;
			// copy data from original source
			Marshal.Copy(data, 0, blob.pbData, data.Length);
		}

		/// <summary>
		/// Selects whose DPAPI key protects the data; only MachineKey changes the flags, UserKey
		/// keeps the default per-user protection.
		/// </summary>
		public enum KeyType
		{
			UserKey = 1, MachineKey = 2
		}
		/// <summary>
		/// Used by the one-argument Encrypt, so Encrypt(plainText) protects with the machine key.
		/// </summary>
		private static KeyType defaultKeyType = KeyType.MachineKey;

		/// <summary>
		/// Each shorter overload fills the missing arguments with empty strings and forwards,
		/// ending in the byte-array overload.
		/// </summary>
		public static byte[] Encrypt(string plainText)
		{
			return Encrypt(defaultKeyType, plainText, string.Empty, string.Empty);
		}

		public static byte[] Encrypt(KeyType keyType, string plainText)
		{
			return Encrypt(keyType, plainText, string.Empty, string.Empty);
		}

		public static byte[] Encrypt(KeyType keyType, string plainText, string entropy)
		{
			return Encrypt(keyType, plainText, entropy, string.Empty);
		}

		/// <summary>
		/// Null text or entropy becomes empty before UTF-8 encoding, e.g. "abc" becomes bytes 61 62
		/// 63; a null description is replaced in the byte-array overload.
		/// </summary>
		public static byte[] Encrypt(KeyType keyType, string plainText, string entropy, string description)
		{
			if (plainText == null)
				plainText = string.Empty;
			if (entropy == null)
				entropy = string.Empty;
			return Encrypt
			(
			keyType,
			Encoding.UTF8.GetBytes(plainText),
			Encoding.UTF8.GetBytes(entropy),
			description
			);
		}

		/// <summary>
		/// Allocates plaintext and entropy blobs, calls CryptProtectData, copies the cipher blob
		/// into a managed array and frees all three blobs whether or not it succeeds.
		/// </summary>
		public static byte[] Encrypt(KeyType keyType, byte[] plainTextBytes, byte[] entropyBytes, string description)
		{
			// use empty array for null parameters
			if (plainTextBytes == null)
				plainTextBytes = new byte[0];
			if (entropyBytes == null)
				entropyBytes = new byte[0];
			if (description == null)
				description = string.Empty;
			// first use DPAPI to encrypt data
			DATA_BLOB plainTextBlob = new DATA_BLOB();
			DATA_BLOB cipherTextBlob = new DATA_BLOB();
			DATA_BLOB entropyBlob = new DATA_BLOB();
			CRYPTPROTECT_PROMPTSTRUCT prompt = new CRYPTPROTECT_PROMPTSTRUCT();
			// The prompt is set up before the try block because it holds no unmanaged memory and
			// needs no cleanup.
			InitPrompt(ref prompt);
			try
			{
				// create BLOB to hold plaintext
				try
				{
					InitBLOB(plainTextBytes, ref plainTextBlob);
				}
				catch (Exception ex)
				{
					throw new Exception("Cannot initialize plaintext BLOB.", ex);
				}
				// create BLOB to hold entropy
				try
				{
					InitBLOB(entropyBytes, ref entropyBlob);
				}
				catch (Exception ex)
				{
					throw new Exception("Cannot initialize entropy BLOB.", ex);
				}
				// identify key type
				int dwFlags = CRYPTPROTECT_UI_FORBIDDEN;
				// For MachineKey the flags become 0x1 | 0x4 = 0x5; for UserKey they stay 0x1.
				if (keyType == KeyType.MachineKey)
					dwFlags |= CRYPTPROTECT_LOCAL_MACHINE;
				// call CryptProtectData to encrypt plaintext
				if (!CryptProtectData
				(
					ref plainTextBlob, // pointer to DATA_BLOB structure 
					description, // description
					ref entropyBlob, // optional entropy
					IntPtr.Zero, // reserved
					ref prompt, // pointer to CRYPTPROTECT_PROMPTSTRUCT
					dwFlags,
					ref cipherTextBlob // pointer to DATA_BLOB structure that receives data
				))
				{
					// The import sets SetLastError = true, so this reads the error code left by
					// CryptProtectData itself.
					int hr = Marshal.GetLastWin32Error();
					throw new Exception("CryptProtectData failed.", new Win32Exception(hr));
				}
				// return copy of encrypted data
				byte[] cipherTextBytes = new byte[cipherTextBlob.cbData];
				// The finally block frees the native cipher buffer, so its bytes must be copied
				// into managed memory before returning.
				Marshal.Copy(cipherTextBlob.pbData, cipherTextBytes, 0, cipherTextBlob.cbData);
				return cipherTextBytes;
			}
			catch (Exception ex)
			{
				// Every failure, including the already wrapped blob errors, is wrapped again, e.g.
				// "DPAPI was unable to encrypt data." containing "Cannot initialize plaintext
				// BLOB." containing the original error.
				throw new Exception("DPAPI was unable to encrypt data.", ex);
			}
			// free all BLOBs
			finally
			{
				// Pointers still zero belong to blobs never filled, e.g. when the plaintext
				// allocation failed, and are skipped.
				if (plainTextBlob.pbData != IntPtr.Zero)
					Marshal.FreeHGlobal(plainTextBlob.pbData);
				if (cipherTextBlob.pbData != IntPtr.Zero)
					Marshal.FreeHGlobal(cipherTextBlob.pbData);
				if (entropyBlob.pbData != IntPtr.Zero)
					Marshal.FreeHGlobal(entropyBlob.pbData);
			}
		}


		/// <summary>
		/// Passes null entropy, which Decrypt turns into zero bytes; this matches Encrypt called
		/// with empty or null entropy, so such data decrypts here without extra arguments.
		/// </summary>
		public static byte[] Decrypt(byte[] cipherText)
		{
			string description;
			return Decrypt(cipherText, null, out description);
		}

		/// <summary>
		/// Like the one-argument overload but also returns the description stored when the data was
		/// protected.
		/// </summary>
		public static byte[] Decrypt(byte[] cipherText, out string description)
		{
			return Decrypt(cipherText, null, out description);
		}

		/// <summary>
		/// Mirrors Encrypt: cipher and entropy go into unmanaged blobs, CryptUnprotectData fills
		/// the plaintext blob, which is copied out, and all blobs are freed in finally; the result
		/// is raw bytes the caller decodes itself.
		/// </summary>
		public static byte[] Decrypt(byte[] cipherTextBytes, byte[] entropyBytes, out string description)
		{
			// use empty array for null parameters
			if (entropyBytes == null)
				entropyBytes = new byte[0];
			// call DPAPI to decrypt data
			DATA_BLOB plainTextBlob = new DATA_BLOB();
			DATA_BLOB cipherTextBlob = new DATA_BLOB();
			DATA_BLOB entropyBlob = new DATA_BLOB();
			CRYPTPROTECT_PROMPTSTRUCT prompt = new CRYPTPROTECT_PROMPTSTRUCT();
			InitPrompt(ref prompt);
			// The description is passed by ref, so it needs a value before the call;
			// CryptUnprotectData replaces it with the text stored at encryption.
			description = string.Empty;
			try
			{
				// create BLOB to hold ciphertext
				try
				{
					InitBLOB(cipherTextBytes, ref cipherTextBlob);
				}
				catch (Exception ex)
				{
					throw new Exception("Cannot initialize ciphertext BLOB.", ex);
				}
				// create BLOB to hold entropy
				try
				{
					InitBLOB(entropyBytes, ref entropyBlob);
				}
				catch (Exception ex)
				{
					throw new Exception("Cannot initialize entropy BLOB.", ex);
				}
				// call CryptUnprotectData to decrypt ciphertext
				int dwFlags = CRYPTPROTECT_UI_FORBIDDEN;
				if
				(
				!CryptUnprotectData
				(
				ref cipherTextBlob, // pointer to DATA_BLOB structure
				ref description, // description string
				ref entropyBlob, // optional entropy
				IntPtr.Zero, // reserved
				ref prompt, // pointer CRYPTPROTECT_PROMPTSTRUCT
				dwFlags,
				ref plainTextBlob // DATA_BLOB that receives data
				)
				)
				{
					int hr = Marshal.GetLastWin32Error();
					throw new Exception("CryptUnprotectData failed.", new Win32Exception(hr));
				}
				// return copy of plaintext
				byte[] plainTextBytes = new byte[plainTextBlob.cbData];
				// Copied out before the finally block frees the native plaintext buffer.
				Marshal.Copy(plainTextBlob.pbData, plainTextBytes, 0, plainTextBlob.cbData);
				return plainTextBytes;
			}
			catch (Exception ex)
			{
				throw new Exception("DPAPI was unable to decrypt data.", ex);
			}
			// free all BLOBs
			finally
			{
				if (plainTextBlob.pbData != IntPtr.Zero)
					Marshal.FreeHGlobal(plainTextBlob.pbData);
				if (cipherTextBlob.pbData != IntPtr.Zero)
					Marshal.FreeHGlobal(cipherTextBlob.pbData);
				if (entropyBlob.pbData != IntPtr.Zero)
					Marshal.FreeHGlobal(entropyBlob.pbData);
			}
		}

		/// <summary>
		/// Sequential layout keeps the field order and sizes of the native prompt structure that
		/// crypt32 reads.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		internal struct CRYPTPROTECT_PROMPTSTRUCT
		{
			public Int32 cbSize;
			public Int32 dwPromptFlags;
			public IntPtr hwndApp;
			public String szPrompt;
		}
		/// <summary>
		/// Field order must stay length then pointer to match the native DATA_BLOB layout.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		internal struct DATA_BLOB
		{
			public Int32 cbData;
			public IntPtr pbData;
		}

		/// <summary>
		/// SetLastError = true lets Encrypt read the failure code with Marshal.GetLastWin32Error.
		/// </summary>
		[DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Auto)]
		private static extern bool CryptProtectData
		(
		ref DATA_BLOB pPlainText, // plaintext
		string szDescription, // description
		ref DATA_BLOB pEntropy, // entropy (optional)
		IntPtr pReserved, // reserved
		ref CRYPTPROTECT_PROMPTSTRUCT pPrompt, // prompt structure
		Int32 dwFlags, // flags 
		ref DATA_BLOB pCipherText // encrypted data
		);

		/// <summary>
		/// The description parameter is by ref so the stored description can be returned to the
		/// caller.
		/// </summary>
		[DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Auto)]
		private static extern bool CryptUnprotectData
		(
		ref DATA_BLOB pCipherText, // encrypted data
		ref String pszDescription, // description
		ref DATA_BLOB pEntropy, // optional entropy
		IntPtr pReserved, // reserved
		ref CRYPTPROTECT_PROMPTSTRUCT pPrompt, // prompt structure
		Int32 dwFlags, // flags
		ref DATA_BLOB pPlainText // decrypted data
		);
		//  Machine Actions

		public void SendMachineAction(int iAction)
		{
			PrimeHelper oHelper = new PrimeHelper();
			oHelper.SendMachineAction(iAction);

		}

		public bool isSoftwareOnly()
		{
			PrimeHelper oHelper = new PrimeHelper();
			return oHelper.IsSoftwareOnly();
		}

		//  Returns whether a service is valid to manage
		public bool isValidService(String sServiceName)
		{
			// Delegates the check to ServicesHelper.ServiceConfig.IsValidService.
			return ServicesHelper.ServiceConfig.IsValidService(sServiceName);
		}

		/// <summary>
		/// Feature names are the subkey names under Briririo\Features, and health[i] is the status
		/// of features[i]; if the subkeys can't be read both arrays stay null.
		/// </summary>
		public FeatureHealth GetRunningFeaturesAndHealth()
		{
			FeatureHealth oFeatureHealth = new FeatureHealth();
			oFeatureHealth.features = null;
			oFeatureHealth.health = null;
			try
			{
				oFeatureHealth.features = RegistryBackend.GetKeys(@"Briririo\Features");
				int itempNum = oFeatureHealth.features.Length;
				oFeatureHealth.health = new string[itempNum];
				for (int i = 0; i < itempNum; i++)
				{
					string sFeatureHealthValue;
					try
					{
						// A missing, empty or non-string status, or any read error, is reported as
						// "Configured".
						sFeatureHealthValue = (string)RegistryBackend.GetValue(@"Briririo\Features\" + oFeatureHealth.features[i], "status");
						if (sFeatureHealthValue == string.Empty || sFeatureHealthValue == null)
						{
							sFeatureHealthValue = "Configured";
						}
					}
					catch
					{
						sFeatureHealthValue = "Configured";
					}
					oFeatureHealth.health[i] = sFeatureHealthValue;
				}
			}
			catch
			{
				//	in this case we have no features installed so lets just ignore the problem
			}
			return oFeatureHealth;
		}

		public string GetInstallVersion()
		{
			string sTemp = string.Empty;
			StringBuilder sVersion = new StringBuilder();
			string[] keyArray = { "Version_MAJ", "Version_MIN", "Version_PATCH", "Version_BUILD" };
			for (int index = 0; index < keyArray.Length; index++)
			{
				sTemp = RegistryBackend.GetStringValue(@"software\Briririo", keyArray[index]);
				sVersion.Append(sTemp);
				if (index != keyArray.Length - 1)
				{
					sVersion.Append(".");
				}
			}
			if (isSoftwareOnly())
			{
				sVersion.Append(" (S)");
			}
			sTemp = sVersion.ToString();
			return sTemp;
		}
		public void BackupConfig(string sBackupCabFileName)
		{
			PrimeCabinet oHelper = new PrimeCabinet();
			oHelper.BackupConfiguration(sBackupCabFileName);
		}
		public void RestoreConfig(string sFileName)
		{
			PrimeCabinet oHelper = new PrimeCabinet();
			oHelper.RestoreConfiguration(sFileName);
		}

		//  Get network Interface properties
		public Network_Adapter_Settings[] GetNetworkInterfaceInfo()
		{
			Network_Adapter_Settings[] networkInterfaceSettings = null;
			// Two passes over the same list: the first counts Ethernet-like adapters to size the
			// array, the second fills it; null, not an empty array, is returned when none match.
			NetworkInterface[] interfaceList = NetworkInterface.GetAllNetworkInterfaces();
			int numAdaptersFound = 0;
			foreach (NetworkInterface adapter in interfaceList)
			{
				if (adapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet ||
					adapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet3Megabit ||
					adapter.NetworkInterfaceType == NetworkInterfaceType.FastEthernetFx ||
					adapter.NetworkInterfaceType == NetworkInterfaceType.FastEthernetT ||
					adapter.NetworkInterfaceType == NetworkInterfaceType.Fddi ||
					adapter.NetworkInterfaceType == NetworkInterfaceType.GigabitEthernet)
				{
					++numAdaptersFound;
				}
			}
			if (numAdaptersFound == 0)
			{
				return (networkInterfaceSettings);
			}
			networkInterfaceSettings = new Network_Adapter_Settings[numAdaptersFound];
			numAdaptersFound = 0;
			foreach (NetworkInterface adapter in interfaceList)
			{
				if (adapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet ||
					adapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet3Megabit ||
					adapter.NetworkInterfaceType == NetworkInterfaceType.FastEthernetFx ||
					adapter.NetworkInterfaceType == NetworkInterfaceType.FastEthernetT ||
					adapter.NetworkInterfaceType == NetworkInterfaceType.Fddi ||
					adapter.NetworkInterfaceType == NetworkInterfaceType.GigabitEthernet)
				{
					networkInterfaceSettings[numAdaptersFound] = new Network_Adapter_Settings();
					// A matching adapter without IPv4 still gets an entry, but its fields stay
					// unset.
					if (adapter.Supports(NetworkInterfaceComponent.IPv4))
					{
						int internalIndex = 0;
						UnicastIPAddressInformationCollection unicastaddress = adapter.GetIPProperties().UnicastAddresses;
						networkInterfaceSettings[numAdaptersFound].IPAddress = new string[unicastaddress.Count];
						foreach (UnicastIPAddressInformation ipaddress in unicastaddress)
						{
							if (ipaddress.Address.AddressFamily == global::System.Net.Sockets.AddressFamily.InterNetwork)
							{
								networkInterfaceSettings[numAdaptersFound].IPAddress[internalIndex++] = ipaddress.Address.ToString();
							}
						}
						byte[] macBytes = adapter.GetPhysicalAddress().GetAddressBytes();
						// The first six address bytes become colon-separated hex pairs, e.g. 00 1A
						// 2B 3C 4D 5E gives "00:1A:2B:3C:4D:5E".
						string macAddr = String.Format("{0:X2}:{1:X2}:{2:X2}:{3:X2}:{4:X2}:{5:X2}",
							macBytes[0], macBytes[1], macBytes[2], macBytes[3], macBytes[4], macBytes[5]);
						networkInterfaceSettings[numAdaptersFound].MACAddress = macAddr;
						networkInterfaceSettings[numAdaptersFound].Name = adapter.Name;
						networkInterfaceSettings[numAdaptersFound].Description = adapter.Description;
						networkInterfaceSettings[numAdaptersFound].Status = adapter.OperationalStatus.ToString();
					}
					// Advanced for every matching adapter, so the entries keep the order of the
					// counting pass.
					++numAdaptersFound;
				}
			}
			return networkInterfaceSettings;
		}
		//	configure network interface
		public void ConfigureNetworkAdapter(string sIPAddress, string sSubnetMask, string[] sGateways, int[] iGatewayMetrics, string[] sDNSServers, uint iNetworkInterfaceIndex)
		{
			PrimeHelper oHelper = new PrimeHelper();
			oHelper.ConfigureNetworkInterface(sIPAddress, sSubnetMask, sGateways, iGatewayMetrics, sDNSServers, iNetworkInterfaceIndex);
		}
		private string _GetRemoteName()
		{
			// Falls back to a fixed label when the registry value is missing or empty; a
			// non-string value makes the cast throw.
			string sRemote = (string)RegistryBackend.GetValue(@"software\Briririo", "Remote_Text");
			if (sRemote == null || sRemote == string.Empty)
			{
				sRemote = "I-Shared Remote";
			}
			return (sRemote);
		}
		private string _GetServerName()
		{
			string sServer = (string)RegistryBackend.GetValue(@"software\Briririo", "Server_Text");
			if (sServer == null || sServer == string.Empty)
			{
				sServer = "I-Shared Server";
			}
			return (sServer);
		}
		/// <summary>
		/// Disables the drivers and services, runs diskScrub.exe and waits for it, re-enables them,
		/// then records which clear was done in CleanDiskType.
		/// </summary>
		private void scDiskHelper(string sDrive, CLEARDISKOPERATION oOperation)
		{
			int iLastError = 0;
			string sExecutableDir = null;
			sExecutableDir = DirectoryHelper.getInstallDir();
			if (sExecutableDir == null || sExecutableDir.Length <= 0)
			{
				throw new Exception(String.Format("{0}. System.scDiskHelper. Unable to get install directory. Error is {1}.", DateTime.Now, iLastError));
			}
			// Services are disabled before the launch; if CreateProcess fails they are re-enabled
			// before throwing, so both paths restore the same state.
			DisableAllServices();
			StringBuilder process = new StringBuilder();
			// With no application name, CreateProcess takes the quoted first token as the program
			// to run and passes the remainder as its command line.
			process.Append(String.Format(@"""{0}\bin\diskScrub.exe"" diskScrub.exe /service", sExecutableDir));

			STARTUPINFO si = new STARTUPINFO();
			PROCESS_INFORMATION pi = new PROCESS_INFORMATION();
			si.cb = Marshal.SizeOf(typeof(STARTUPINFO));
			if (!CreateProcess(null, process.ToString(), null, null, false, 0, IntPtr.Zero, null, ref si, out pi))
			{
				iLastError = Marshal.GetLastWin32Error();
				EnableAllServices();
				throw new Exception(String.Format("{0}. scDiskHelper. Unable to execute diskScrub.exe /service. Error is {1}.", DateTime.Now, iLastError));
			}
			// Blocks the caller until the scrub process exits; both handles are closed afterwards.
			WaitForSingleObject(pi.hProcess, INFINITE);
			CloseHandle(pi.hProcess);
			CloseHandle(pi.hThread);
			EnableAllServices();
			// The stored value is "1" for opClearDisk and "2" for opClearDiskForEncryption;
			// opScrubDisk writes nothing.
			if (oOperation == CLEARDISKOPERATION.opClearDisk)
			{
				//	this registry value will tell the portal which message to generate.
				string sValue = "1";
				RegistryBackend.SetValue(@"Software\Briririo", "CleanDiskType", sValue);
			}
			else if (oOperation == CLEARDISKOPERATION.opClearDiskForEncryption)
			{
				//	this registry value will tell the portal which message to generate.
				string sValue = "2";
				RegistryBackend.SetValue(@"Software\Briririo", "CleanDiskType", sValue);
			}
		}//  End of method - scDiskHelper

		/// <summary>
		/// Function to disable all services and drivers for the ScrubDisk operation.
		/// This function sets the start mode of the drivers and services to DISABLED.
		/// </summary>
		private void DisableAllServices()
		{
			int iStartMode = 0x00000004;
			//	asgmain driver
			RegistryBackend.SetValue(@"SYSTEM\CURRENTCONTROLSET\SERVICES\TFASTDRV", "Start", iStartMode);
			//	ssmain driver
			RegistryBackend.SetValue(@"SYSTEM\CURRENTCONTROLSET\SERVICES\AsgaardFSFilter", "Start", iStartMode);
			setServiceStartupType(ServicesHelper.ServiceStartType.SERVICE_DISABLED);
		}//  End of method - DisableAllServices

		/// <summary>
		/// Function to set the drivers' start mode and restore the services to AUTOSTART
		/// </summary>
		private void EnableAllServices()
		{
			int iStartMode = 0x00000004;
			//	asgmain driver
			RegistryBackend.SetValue(@"SYSTEM\CURRENTCONTROLSET\SERVICES\TFASTDRV", "Start", iStartMode);
			//	ssmain driver
			RegistryBackend.SetValue(@"SYSTEM\CURRENTCONTROLSET\SERVICES\AsgaardFSFilter", "Start", iStartMode);
			//	restore the server and remote service to auto
			setServiceStartupType(ServicesHelper.ServiceStartType.SERVICE_AUTO_START);
		}//  End of method - EnableAllServices

		/// <summary>
		/// Applies the same start type to both services, passing only the start type and
		/// SERVICETYPE_NO_CHANGE for the service type.
		/// </summary>
		private void setServiceStartupType(ServicesHelper.ServiceStartType oType)
		{
			ServicesHelper.ServiceConfig.PrimeConfigureService("TService", null, null, null, null, null, ServicesHelper.ServiceType.SERVICETYPE_NO_CHANGE, oType, null, null, false);
			//	STAMAN
			ServicesHelper.ServiceConfig.PrimeConfigureService("BriririoStatisticsManager.NET", null, null, null, null, null, ServicesHelper.ServiceType.SERVICETYPE_NO_CHANGE, oType, null, null, false);
		}

		/// <summary>
		/// Returns 0 whenever PrimeHelper.getDomainName returns normally; the out values are its
		/// results, and its exceptions propagate.
		/// </summary>
		public long getDomainName(out string domainName, out bool isWorkgroup, Guid oSessionKey)
		{
			long retVal = 0;
			domainName = "";
			isWorkgroup = false;
			PrimeHelper oHelper = new PrimeHelper();
			oHelper.getDomainName(out domainName, out isWorkgroup);
			return retVal;
		}
	}//	end of class System
}//	end of namespace Briririo.Zalvimex.Prime
