/*
 * Starting the service starts the TappScheduler; a false result from its Start is only logged, as
 * the machine not being an edge with no jobs scheduled, and the service keeps running. Stopping
 * the service stops the same scheduler.
 */
using System.ServiceProcess;

namespace IxdaDor
{
    /// <summary>
    /// The "IxdaDorService" Windows service that ProjectInstaller installs; it runs the TappScheduler.
    /// </summary>
    public class IxdaDorService : ServiceBase
    {
        private TappScheduler scheduler = new TappScheduler();

        public IxdaDorService()
        {
            this.ServiceName = "IxdaDorService";
        }

        protected override void OnStart(string[] args)
        {
            if (!scheduler.Start())
            {
                Program.log.Information("[IxdaDorService] This machine is not an edge (Isclient is not yes); no jobs are scheduled.");
            }
        }

        protected override void OnStop()
        {
            scheduler.Stop();
        }
    }
}
