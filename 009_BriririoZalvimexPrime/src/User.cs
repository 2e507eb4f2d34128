/*
 * Implements IUser by forwarding each call. Group membership and local user creation or deletion
 * go to a new PrimeHelper made per call, while user lookup and the TService logon account go
 * through ServicesHelper.ServiceConfig.
 */
using System;

namespace Briririo.Zalvimex.Prime
{
    public class User:IUser
    {

        #region IUser Members

        public void AddRemoveUserToGroup(string sUser, string sGroup, int iAddRemove)
        {
            PrimeHelper oPrimeHelper = new PrimeHelper();
            oPrimeHelper.AddRemoveUserToGroup(sUser, sGroup, iAddRemove);
        }

        public void CreateDeleteLocalUser(string sUser, string sPassword, int iAddRemove)
        {
            PrimeHelper oPrimeHelper = new PrimeHelper();
            oPrimeHelper.CreateDeleteLocalUser(sUser, sPassword, iAddRemove);
        }

        public bool IsExistingUser(string sDomain, string sUser)
        {
            return ServicesHelper.ServiceConfig.IsExistingUser(sDomain, sUser);
        }

        public void SetupServiceAccount(string sUserDomain, string sUser, string sUserPassword)
        {
            try
            {
                // The logon account is changed first and the restart follows, because a service
                // picks up its account only when it starts. If configuration throws, no restart
                // happens and the exception is rethrown.
                ServicesHelper.ServiceConfig.ConfigureServiceUser("TService", sUser, sUserPassword, sUserDomain, string.Empty, string.Empty, string.Empty, string.Empty);
                ServicesHelper.ServiceControl.SendServiceAction(@"TService", ServicesHelper.SERVICE_COMMANDS.RESTART);
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

        public string GetServiceUser()
        {
            return ServicesHelper.ServiceConfig.GetCurrentServiceUser(@"TService");
        }

        #endregion
    }



}
