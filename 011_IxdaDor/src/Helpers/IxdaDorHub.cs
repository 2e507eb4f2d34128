/*
 * Relays a message from one SignalR connection to every other connected client, and keeps a
 * registry value listing the IP addresses of connected clients. On connect, the remote address is
 * read from the OWIN request environment and added under a fixed subkey unless it is already
 * listed. On disconnect, the same address is removed and the outcome is logged. Send forwards text
 * by calling RecieveBroadcastMessage on Clients.Others. Each hub instance creates its own
 * RegistryHelper.
 */
using Microsoft.AspNet.SignalR;
using RegistryManager;
using System;
using System.Threading.Tasks;

namespace IxdaDor.Helpers
{
    public class IxdaDorHub : Hub
    {
        RegistryHelper registryHelper = new RegistryHelper();
        public void Send(string message)
        {
            Program.log.Information("[IxdaDorHub] File Path Received from Edge : " + message);
            // Clients.Others leaves out the calling connection, so the subscriber that reported
            // the path is not sent it back. The method name must match the
            // "RecieveBroadcastMessage" handler that SubscriberEdge registers, spelling included.
            Clients.Others.RecieveBroadcastMessage(message); //sending on the client
        }


        public override Task OnConnected()
        {
            // Errors from reading the address or writing the registry are logged and swallowed, so
            // base.OnConnected still runs.
            try
            {
                object clientIP = String.Empty; //To get the client IP Address for adding
                // The OWIN environment key "server.RemoteIpAddress" holds the caller's address as
                // an object.
                Context.Request.Environment.TryGetValue("server.RemoteIpAddress", out clientIP);
                if (!string.IsNullOrEmpty(clientIP.ToString()))
                {
                    AddClientIPsToReg(clientIP.ToString());
                }
            }
            catch (Exception e)
            {
                Program.log.Error("[IxdaDorHub] Error occured while connection and adding the client IP to the registry.Error Details : " + e.Message + ". Stack trace : " + e.StackTrace);
            }
            return base.OnConnected();
        }

        public override Task OnDisconnected(bool stopCalled)
        {
            object clientIP = String.Empty; //To get the client IP Address for adding
            Context.Request.Environment.TryGetValue("server.RemoteIpAddress", out clientIP);
            // The boolean from the removal decides whether a debug or an error line is written.
            if (RemoveClientIPsFromReg(clientIP.ToString()))
            {
                Program.log.Debug("Client IP " + clientIP + " removed successfully from the registry");
            }
            else
            {
                Program.log.Error("Client IP " + clientIP + " failed to remove from the registry.");
            }
            return base.OnDisconnected(stopCalled);
        }

        private void AddClientIPsToReg(string clientIP)
        {
            var regSubKey = new System.Text.StringBuilder();
            regSubKey.Append("Briririo\\Tum\\Client\\Sysid");
            // This check keeps a reconnecting host from being listed twice under ClientsConnected.
            if (!registryHelper.isClientConnected(regSubKey.ToString(), "ClientsConnected", clientIP)) //to check if the client IP is already present in the registry.
            {
                if (registryHelper.SetClientIDRegistryValue(regSubKey.ToString(), "ClientsConnected", clientIP))
                {
                    Program.log.Debug("Client IP " + clientIP + " added successfully to the registry");
                }
                else
                {
                    Program.log.Error("Client IP " + clientIP + " failed to be saved in the registry.");
                }
            }
            else
            {
                Program.log.Debug("Client IP " + clientIP + " already present in the registry.");
            }
        }

        private bool RemoveClientIPsFromReg(string clientIP)
        {
            var regSubkey = new System.Text.StringBuilder();
            regSubkey.Append("Briririo\\Tum\\Client\\Sysid");
            // Returns RegistryHelper's result unchanged; the if/else is the same as returning the
            // call itself.
            if (registryHelper.RemoveRegistryValue(regSubkey.ToString(), "ClientsConnected", clientIP))
            {
                return true;
            }
            return false;
        }
    }
}
