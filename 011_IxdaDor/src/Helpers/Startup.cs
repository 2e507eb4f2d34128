/*
 * Supplies the OWIN configuration that WebApp.Start<Startup> runs. It allows cross-origin requests
 * from any origin and maps SignalR hubs at the default path, logging any error instead of throwing
 * it.
 */
using Microsoft.Owin.Cors;
using Owin;
using System;

namespace IxdaDor.Helpers
{
    class Startup
    {

        public void Configuration(IAppBuilder app)
        {
            try
            {
                // CORS is added before MapSignalR so that it applies to hub requests further down
                // the pipeline.
                app.UseCors(CorsOptions.AllowAll);
                app.MapSignalR();                
                Program.log.Debug("[PublisherEdge] Startup ran successfully.");

            }
            catch (Exception e)
            {
                Program.log.Error("[PublisherEdge] Error in setting the webapp configurations. Error Details : " + e.Message);
            }                    
        }
    }
}
