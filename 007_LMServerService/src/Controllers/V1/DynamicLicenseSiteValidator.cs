/*
 * Caps how many distinct edge sites pass validation by keeping a process-wide set of site GUIDs
 * and comparing it with a license's EdgeCount. AddSitetoValidateList fills the set and
 * IsSiteLicenseValid checks against it; every method takes one lock, so checks and adds never
 * interleave.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LMServerService.Models;
using LMServerService.Logger;

namespace LMServerService.Controllers.V1
{
    public static class DynamicLicenseSiteValidator
    {
        private static HashSet<string> _siteGUIDList = new HashSet<string>();
        
        private static readonly object syncObject = new object();

        public static bool IsSiteLicenseValid(LicenseMasterEntity licEntity, string incomingSiteGUID, string siteRole)
        {
            lock (syncObject)
            {
                if (siteRole.ToLower().Equals("edge") || siteRole.ToLower().Equals("symmetric"))
                {
                    // Once the set is over the limit, it is cleared and this call returns true
                    // without storing the site, so counting restarts from empty.
                    if(_siteGUIDList.Count > licEntity.EdgeCount)
                    {
                        PrilaRiaLogger.Instance.log.Debug("[DynamicLicenseValidator] Sites registered greater than License Invetory count. Refreshing the list.");
                        _siteGUIDList.Clear();
                    }
                    else
                    {
                        if (!_siteGUIDList.Contains(incomingSiteGUID))
                        {
                            PrilaRiaLogger.Instance.log.Debug("[DynamicLicenseValidator] Incoming site not found in the validation list." +
                                                        "List Count {0} <=> Inventory Count {1}", _siteGUIDList.Count, licEntity.EdgeCount);
                            // With EdgeCount 3 and three GUIDs held, 3 < 3 is false and the new
                            // site is refused; GUIDs already in the set fall through to true.
                            return (_siteGUIDList.Count < licEntity.EdgeCount);
                        }
                    }
                }
                else
                {
                    PrilaRiaLogger.Instance.log.Debug("[DynamicLicenseValidator] The role of the site is [{0}]. Skipping validation", siteRole);
                }
                
            }

            return true;
        }

        public static void AddSitetoValidateList(string siteGUID, string role)
        {
            lock(syncObject)
            {
                // Only the role "edge", in any letter case, is stored; symmetric sites are checked
                // above but never added here, and duplicates are skipped.
                if (!_siteGUIDList.Contains(siteGUID) && role.ToLower().Equals("edge"))
                {
                    _siteGUIDList.Add(siteGUID);
                }
            }
        }

        public static bool IsSiteInActiveList(string siteGUID)
        {
            lock(syncObject)
            {
                return _siteGUIDList.Contains(siteGUID);
            }
        }
    }
}
