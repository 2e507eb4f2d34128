/*
 * Hosts the SignalR endpoint as a self-hosted OWIN web app on port 6688, and uses Startup for the
 * pipeline. InitializeHub starts the app and keeps the IDisposable handle that WebApp.Start
 * returns. StopPublisher disposes that handle and clears the field. Both methods write to the
 * application log and the event log, and neither lets an exception escape. A failed start leaves
 * pubObject null, so a later stop does nothing.
 */
using Microsoft.Owin.Hosting;
using System;
using System.Diagnostics;
using RegistryManager;

namespace IxdaDor.Helpers
{
    public class PublisherEdge
    {
        IDisposable pubObject = null;
        string url = String.Empty;
        RegistryHelper m_remote = new RegistryHelper();

        public PublisherEdge()
        {
            Program.log.Debug("[PublisherEdge] Inside Publisher Constructor!");            
            url = "http://*:6688/";
        }

        public void InitializeHub()
        {
            try
            {
                Program.log.Debug("[PublisherEdge] Inside publisher start.");  
                // WebApp.Start runs Startup.Configuration and returns a handle that keeps the
                // listener open until it is disposed.
                pubObject = WebApp.Start<Startup>(url);
                Program.log.Information("[PublisherEdge] Publisher successfully hosted on URL : " + url);
                Program.EventLogger.WriteToLog("Publisher successfully hosted on URL : " + url, EventLogEntryType.Information, EventLoggerLib.EventIDModule.PublisherEdge, EventLoggerLib.EventIDLogDescription.EXE_STARTED);
            }
            catch (Exception e)
            {
                Program.log.Error("[PublisherEdge] Error while Initializing Publisher.Error Details:" + e.Message);
                Program.EventLogger.WriteToLog("Error while Initializing Publisher.Error Details: " + e.Message, EventLogEntryType.Error, EventLoggerLib.EventIDModule.PublisherEdge, EventLoggerLib.EventIDLogDescription.GEN_ERROR);
            }
        }
        
        public void StopPublisher()
        {
            try
            {
                if (pubObject != null)
                {
                    Program.log.Debug("[PublisherEdge] Disposing Publisher Started.");
                    pubObject.Dispose();
                    // Clearing the field makes a second StopPublisher call skip disposal instead
                    // of disposing twice.
                    pubObject = null;
                    Program.log.Information("[PublisherEdge] Publisher Disposed Successfully.");
                    Program.EventLogger.WriteToLog("Publisher Disposed Successfully.", EventLogEntryType.Information, EventLoggerLib.EventIDModule.PublisherEdge, EventLoggerLib.EventIDLogDescription.EXE_STARTED);
                }
            }
            catch (Exception e)
            {
                Program.log.Debug("[PublisherEdge] Error in disposing the publisher. Error Details : " + e.Message);
                Program.EventLogger.WriteToLog("Error in disposing the publisher. Error Details : " + e.Message, EventLogEntryType.Error, EventLoggerLib.EventIDModule.PublisherEdge, EventLoggerLib.EventIDLogDescription.GEN_ERROR);
            }

        }
    }
}
