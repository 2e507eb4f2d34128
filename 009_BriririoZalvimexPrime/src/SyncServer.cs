using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;

namespace Briririo.Zalvimex.Prime
{
	/// <summary>
	/// Keeps sync roots and portal servers in the registry: the lists live under
	/// Briririo\TFS\portal and each entry gets its own subkey under Briririo\TFS.
	/// </summary>
	public class SyncServer : ISyncServer
	{
		/// <summary>
		/// Add a sync root.
		/// </summary>
		public void AddRoot(string sRootID, string sRootPath, bool TraverseRoot)
		{
			StringBuilder sbRoot = new StringBuilder();
			StringBuilder sbMore = new StringBuilder();

			if (sRootPath == null || sRootID == null)
			{
				throw new Exception("Root Path name is empty.");
			}

			//	add the root id to the top level list
			List<string> sMultistringList = new List<string>();
			// GetRootIds returns null when the list cannot be read, so the first root starts a
			// new, empty list.
			string[] sRootIds = GetRootIds();
			if (sRootIds != null)
			{
				sMultistringList = (from x in sRootIds select x).ToList();
			}
			// Ids are not checked for duplicates, so adding one twice lists it twice.
			sMultistringList.Add(sRootID);
			string[] sMultiString = sMultistringList.ToArray();
			sbRoot.Append(@"Briririo\TFS\portal");
			RegistryBackend.SetMultiSzValue(sbRoot.ToString(), "RootIds", sMultiString);

			//create the entry for this root id
			sbMore.Append(@"Briririo\TFS");
			sbMore.Append(@"\");
			sbMore.Append(sRootID);
			RegistryBackend.CreateKey(sbMore.ToString());

			RegistryBackend.SetValue(sbMore.ToString(), "Path", sRootPath);
			// The flag is stored as the string "1" or "0", and GetRootInfoByRootId reads it back
			// as a string.
			RegistryBackend.SetValue(sbMore.ToString(), "CanTraverseRoots", (TraverseRoot ? 1 : 0).ToString());
			RegistryBackend.SetValue(sbMore.ToString(), "RootIds", "Path");
		}
		/// <summary>
		/// Delete a sync root.
		/// </summary>
		public void DeleteRoot(String sRootID)
		{
			StringBuilder sbRoot = new StringBuilder();
			StringBuilder sbMore = new StringBuilder();

			//	remove the root id to the top level list
			sbRoot.Append(@"Briririo\TFS\portal");
			// List.Remove drops only the first match, and an unknown id leaves the list unchanged,
			// but the list is still rewritten.
			List<string> sMultistringList = RegistryBackend.GetMultiSzValue(sbRoot.ToString(), "RootIds").ToList();
			sMultistringList.Remove(sRootID);
			string[] sMultiString = sMultistringList.ToArray();
			RegistryBackend.SetMultiSzValue(sbRoot.ToString(), "RootIds", sMultiString);

			//delete the sub key for that root
			sbMore.Append(@"Briririo\TFS");
			sbMore.Append(@"\");
			sbMore.Append(sRootID);
			RegistryBackend.DeleteKey(sbMore.ToString());
		}
		/// <summary>
		/// Get the list of root id's.
		/// </summary>
		public string[] GetRootIds()
		{
			StringBuilder sbKey = new StringBuilder();
			sbKey.Append(@"Briririo\TFS\portal");
			try
			{
				return RegistryBackend.GetMultiSzValue(sbKey.ToString(), "RootIds");

			}
			catch
			{
				return null;
			}
		}
		/// <summary>
		/// Create an entry for a portal server. Sae as AddTFSServer.
		/// </summary>
		public void Addportal(string sServerName, string sServerIP, string sAdminUser, string sUniqueId)
		{
			StringBuilder sbKey = new StringBuilder();
			StringBuilder sbSubKey = new StringBuilder();

			//	hard coded (I know, I know)values about communication with the server.  Not normally changed.
			const int SERVER_PORT = 0xEDAF;		//	60,847 = EDAF	0xEDAF
			const int DATA_PORT = 0xEDB0;		//	60,848 = EDB0	0xEDB0
			const int AUTHENTICATION = 1;		//	0 = NTML 1 = Basic

			if (sServerName == null || sServerName == string.Empty)
			{
				throw new Exception("Server name is empty.");
			}
			if (sServerIP == null || sServerIP == string.Empty)
			{
				throw new Exception("Server IP Address is empty.");
			}
			if (sAdminUser == null || sAdminUser == string.Empty)
			{
				throw new Exception("Server Admin User is empty.");
			}
			if (sUniqueId == null || sUniqueId == string.Empty)
			{
				throw new Exception("Server Unique ID is empty.");
			}

			// GetPortalCount falls back to 0 when NumberOfPortals cannot be read, which sends the
			// first portal down the create-key branch.
			int numOfPortals = GetPortalCount();
			//add the portal server to the top level portal server list
			List<string> sMultistringList = new List<string>();
			if (numOfPortals > 0)
			{
				sMultistringList = (from x in GetPortalIds() select x).ToList();
			}
			else
			{
				// The portal key must exist before PortalIds and NumberOfPortals are written into
				// it.
				sbSubKey.Append(@"Briririo\TFS\portal");
				RegistryBackend.CreateKey(sbSubKey.ToString());
				sbSubKey.Clear();
			}
			sMultistringList.Add(sServerName);
			string[] sMultiString = sMultistringList.ToArray();
			sbKey.Append(@"Briririo\TFS\portal");
			RegistryBackend.SetMultiSzValue(sbKey.ToString(), "PortalIds", sMultiString);
			// The count is kept next to the list and has to match its length, for example two
			// portals become 3 after this add.
			RegistryBackend.SetValue(sbKey.ToString(), "NumberOfPortals", numOfPortals + 1);


			//	write the portal server to the sub registry
			sbSubKey.Append(@"Briririo\TFS");
			sbSubKey.Append(@"\");
			// The subkey is named after the server name, so GetPortalInfoByUniqueId has to be
			// given that name to find it.
			sbSubKey.Append(sServerName);
			RegistryBackend.CreateKey(sbSubKey.ToString());


			RegistryBackend.SetValue(sbSubKey.ToString(), "ServerName", sServerName);
			// Only the address is trimmed; the name is stored exactly as given because it also
			// names the subkey.
			RegistryBackend.SetValue(sbSubKey.ToString(), "ServerAddress", sServerIP.Trim());
			RegistryBackend.SetValue(sbSubKey.ToString(), "AdminUser", sAdminUser);
			RegistryBackend.SetValue(sbSubKey.ToString(), "AdminPassword", sUniqueId);
			RegistryBackend.SetValue(sbSubKey.ToString(), "PortNumber", SERVER_PORT);
			RegistryBackend.SetValue(sbSubKey.ToString(), "DataPortNumber", DATA_PORT);
			RegistryBackend.SetValue(sbSubKey.ToString(), "Authentication", AUTHENTICATION);
			RegistryBackend.SetValue(sbSubKey.ToString(), "UriPrefix", "http://www.sync-portal.example/Briririo/framework.py?");
		}
		/// <summary>
		/// Delete a portal server. Same as DeleteTFSServer.
		/// </summary>
		public void Deleteportal(string sServerName)
		{
			StringBuilder sbKey = new StringBuilder();
			StringBuilder sbSubKey = new StringBuilder();

			// The count is read before the list changes so that the value written back is one
			// less.
			int numOfPortals = GetPortalCount();

			//remove the root id to the top level list
			sbKey.Append(@"Briririo\TFS\portal");
			List<string> sMultistringList = GetPortalIds().ToList();
			sMultistringList.Remove(sServerName);
			string[] sMultiString = sMultistringList.ToArray();
			RegistryBackend.SetMultiSzValue(sbKey.ToString(), "PortalIds", sMultiString);
			RegistryBackend.SetValue(sbKey.ToString(), "NumberOfPortals", numOfPortals - 1);


			//delete the sub key for that root
			sbSubKey.Append(@"Briririo\TFS");
			sbSubKey.Append(@"\");
			sbSubKey.Append(sServerName);
			RegistryBackend.DeleteKey(sbSubKey.ToString());
		}
		/// <summary>
		/// Get the number of Portal Server configured. Same as GetNumberOfTFSServers.
		/// </summary>
		/// <returns>	Returns the number of portal servers </returns>
		public int GetPortalCount()
		{
			int numOfPortals = 0;
			StringBuilder sbKey = new StringBuilder();
			sbKey.Append(@"Briririo\TFS\portal");
			try
			{
				// Any read failure is reported as zero portals.
				numOfPortals = RegistryBackend.GetIntegerValue(sbKey.ToString(), "NumberOfPortals");
				return numOfPortals;
			}
			catch
			{
				return numOfPortals;
			}
		}
		/// <summary>
		/// Get the portal server at the a given index in the portal server list
		/// </summary>
		public void GetPortalbyIndex(int index, out string sServerName, out string sServerIP)
		{
			// The index selects an entry of the PortalIds list, whose name is the portal's
			// subkey under Briririo\TFS.
			GetPortalInfoByUniqueId(GetPortalIds()[index], out sServerName, out sServerIP);
		}
		/// <summary>
		/// Get the portal with a given unique id. Same as GetTFSServerByUniqueID.
		/// </summary>
		public void GetPortalInfoByUniqueId(string pUniqueID, out string sServerName, out string sServerIP)
		{
			StringBuilder sbKey = new StringBuilder();

			sbKey.Append(@"Briririo\TFS");
			sbKey.Append(@"\");
			sbKey.Append(pUniqueID);
			sServerName = RegistryBackend.GetStringValue(sbKey.ToString(), "ServerName");
			sServerIP = RegistryBackend.GetStringValue(sbKey.ToString(), "ServerAddress");
		}
		/// <summary>
		/// Get the list of portal unique id's. Same as GetTFSServerList.
		/// </summary>
		public string[] GetPortalIds()
		{
			StringBuilder sbKey = new StringBuilder();
			sbKey.Append(@"Briririo\TFS\portal");
			try
			{
				// Returns null when the value is missing or cannot be read.
				return RegistryBackend.GetMultiSzValue(sbKey.ToString(), "PortalIds");
			}
			catch
			{
				return null;
			}
		}
		/// <summary>
		/// Get the traverse root and path of a sync root.
		/// </summary>
		/// <param name="pRootID">Root ID</param>
		/// <param name="sCanTraverseRoot">String value of the traverse root flag</param>
		/// <param name="sPath">String value of the sync root's path</param>
		public void GetRootInfoByRootId(string pRootID, out string sCanTraverseRoot, out string sPath)
		{
			StringBuilder sbKey = new StringBuilder();

			sbKey.Append(@"Briririo\TFS");
			sbKey.Append(@"\");
			sbKey.Append(pRootID);

			sCanTraverseRoot = RegistryBackend.GetStringValue(sbKey.ToString(), "CanTraverseRoots");
			sPath = RegistryBackend.GetStringValue(sbKey.ToString(), "Path");
		}

	}//	end of class SyncServer
}//	end of namespace Briririo.Zalvimex.Prime
