/*
 * Decides whether a site may take a license slot for one role within a customer, and records it in
 * the cached site table. The constructor fixes the slot count for the role, and IsLicenseAvailable
 * counts existing entries holding that role against it. RegisterSite adds a new entry, or appends
 * the role to an existing one, only when a slot is free. GetDormantSite and ReplaceDormantSite let
 * a new site take over an entry idle for a day. The full site list is read once per instance and
 * reused by later calls.
 */
using LMServerService.LMSCacher;
using LMServerService.Models;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Configuration;
using EventLoggerLib;

namespace LMServerService.Controllers.V1
{
    public class SiteMasterRoleManager
    {
        private string _siteRole;
        private string _siteGUID;
        /// <summary>
        /// Zero means no license for this role; IsLicenseEnabled reports exactly that.
        /// </summary>
        private int _allocatedLicenses;
        private LicenseMasterEntity _custEntry;
        private CacheProvider _siteMaster;
        /// <summary>
        /// Loaded lazily on first use and never refreshed, so writes made through this instance are
        /// not reflected in later counts.
        /// </summary>
        private List<SiteMasterEntity> _siteMasterList;

        public SiteMasterRoleManager(LicenseMasterEntity custEntry, string siteRole, 
                                    string siteGUID, 
                                    CacheProvider siteMaster)
        {
            _siteRole = siteRole;
            _siteGUID = siteGUID;
            _custEntry = custEntry;
            _siteMaster = siteMaster;
            SetAllocatedLicenses();
        }

        private void SetAllocatedLicenses()
        {
            _allocatedLicenses = 0;

            try
            {
                // Roles match only in lowercase: "Core" or any other value hits no case and leaves
                // zero.
                switch (_siteRole)
                {
                    case "core":
                        // A stored count of 0 falls back to the app setting; a non-numeric setting
                        // throws, the exception is swallowed below, and the count stays zero.
                        if (_custEntry.CoreCount == 0)
                        {
                            string csval = ConfigurationManager.AppSettings["CoreLicenseCount"];
                            if (!string.IsNullOrWhiteSpace(csval))
                                _allocatedLicenses = Convert.ToInt32(csval);
                        }
                        else
                        {
                            _allocatedLicenses = _custEntry.CoreCount;
                        }
                        break;
                    case "edge":
                        if (_custEntry.EdgeCount == 0)
                        {
                            string csval = ConfigurationManager.AppSettings["EdgeLicenseCount"];
                            if (!string.IsNullOrWhiteSpace(csval))
                                _allocatedLicenses = Convert.ToInt32(csval);
                        }
                        else
                        {
                            _allocatedLicenses = _custEntry.EdgeCount;
                        }
                        break;
                    case "csg":
                        if (_custEntry.CSGCount == 0)
                        {
                            string csval = ConfigurationManager.AppSettings["CSGLicenseCount"];
                            if (!string.IsNullOrWhiteSpace(csval))
                                _allocatedLicenses = Convert.ToInt32(csval);
                        }
                        else
                        {
                            _allocatedLicenses = _custEntry.CSGCount;
                        }
                        break;
                }
            }
            catch(Exception)
            {
            }
        }

        public bool IsLicenseEnabled()
        {
            return (_allocatedLicenses > 0);
        }

        public bool IsLicenseAvailable()
        {
            bool ret = false;

            if(_siteMasterList == null)
            {
                _siteMasterList = _siteMaster.GetAll<SiteMasterEntity>();
            }

            switch (_siteRole)
            {
                case "csg":
                    // Each entry's Role is a pipe-separated list, and an entry counts once if any
                    // part matches. With 2 allocated and entries "csg" and "edge|csg", the count
                    // is 2 and no slot is free.
                    ret = _siteMasterList.Count(entry => Array.Exists(entry.Role.Split('|'), role => role.ToLower() == "csg")) < _allocatedLicenses;
                    break;
                case "edge":
                    // Symmetric entries use an edge slot here and a core slot below; csg counts
                    // only entries that list csg itself.
                    ret = _siteMasterList.Count(entry => Array.Exists(entry.Role.Split('|'), role => role.ToLower() == "edge" || role.ToLower() == "symmetric")) < _allocatedLicenses;
                    break;
                case "core":
                    ret = _siteMasterList.Count(entry => Array.Exists(entry.Role.Split('|'), role => role.ToLower() == "core" || role.ToLower() == "symmetric")) < _allocatedLicenses;
                    break;
            }
            return ret;
        }

        public bool RegisterSite(string ipAddress, string hostName)
        {
            bool status = true;
            SiteMasterEntity siterole = null;

            // The customer's RowKey is the partition key and the site GUID is the row key.
            siterole = _siteMaster.GetSingle<SiteMasterEntity>(_custEntry.RowKey, _siteGUID);

            if(siterole != null)
            {
                // Expanding symmetric lets a symmetric site asking for core or edge count as
                // already holding it; such a site gets true with nothing written.
                if(!Array.Exists(siterole.Role.Replace("symmetric", "core|edge").Split('|'), r => r.ToLower() == _siteRole))
                {
                    if (IsLicenseAvailable())
                    {
                        // The role is appended, so "edge" becomes "edge|csg", and the stored entry
                        // is overwritten.
                        siterole.Role = siterole.Role + "|" + _siteRole;
                        _siteMaster.Replace(_custEntry.RowKey, _siteGUID, siterole, true);
                    } else
                    {
                        status = false;
                    }
                }
            } else
            {
                // A site with no entry is inserted only if a slot remains, and the registration is
                // written to the event log.
                if(IsLicenseAvailable())
                {
                    SiteMasterEntity site = new SiteMasterEntity(_custEntry.RowKey, _siteGUID) {
                            LastAccessTime = DateTime.Now, Role = _siteRole,
                            IPAddress = ipAddress,
                            HostName = hostName
                    };
                    
                    _siteMaster.Insert<SiteMasterEntity>(site, true);
                    
                    Program.EventLogger.WriteToLog(string.Format("A new site [{0}] registered for Customer [{1}] as [{2}].", _siteGUID, _custEntry.RowKey, _siteRole),
                            System.Diagnostics.EventLogEntryType.Information,
                                    CategoryType.Service, EventIdType.ServiceWorker);
                }
                else
                {
                    status = false;
                }
            }
            
            return status;
        }

        public SiteMasterEntity GetDormantSite()
        {
            SiteMasterEntity ret = null;

            try
            {
                if (_siteMasterList == null)
                {
                    _siteMasterList = _siteMaster.GetAll<SiteMasterEntity>();
                }

                // Picks the first entry holding this exact role whose LastAccessTime is at least
                // 24 hours before now, in local time; symmetric is not expanded here. First throws
                // when nothing matches, and the catch turns that into null.
                ret = _siteMasterList.First(entry => Array.Exists(entry.Role.Split('|'), r => r.ToLower() == _siteRole) && (DateTime.Now - entry.LastAccessTime).TotalHours >= 24);
            }
            catch
            {

            }

            return ret;
        }

        public void ReplaceDormantSite(SiteMasterEntity dormantSite, string ipAddress, string hostName)
        {
            // The new entry keeps the dormant entry's partition but carries only this site's GUID
            // and role, dropping any other roles the old entry held.
            SiteMasterEntity site = new SiteMasterEntity(dormantSite.PartitionKey, _siteGUID)
            {
                LastAccessTime = DateTime.Now,
                Role = _siteRole,
                IPAddress = ipAddress,
                HostName = hostName
            };

            // The old row is removed before the new one is written; the cached list kept by this
            // instance is not updated by either call.
            _siteMaster.DeleteEntry<SiteMasterEntity>(dormantSite.PartitionKey, dormantSite.RowKey, true);
            _siteMaster.Insert<SiteMasterEntity>(site, true);

            Program.EventLogger.WriteToLog(string.Format("Found a dormant entry of site [{0}]. Replacing the entry with the validate reuqest for new site [{1}]", 
                                            dormantSite.RowKey, _siteGUID),
                   System.Diagnostics.EventLogEntryType.Information,
                           CategoryType.Service, EventIdType.ServiceWorker);
        }
    }
}
