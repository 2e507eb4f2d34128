/*
 * Wraps ServiceController to start, stop, query and restart Windows services by name, recording
 * outcomes in the program's event log. StartService and StopService return early when the service
 * is already in the target state. Otherwise they issue the command and wait up to two minutes for
 * that state. RestartService first waits for the service to report it can be stopped, then chains
 * StopService and StartService, and turns any exception into a logged false.
 */
using System;
using System.Diagnostics;
using System.ServiceProcess;
using System.Threading;
using EventLoggerLib;

namespace LMClientService
{
    /// <summary>
    /// Exposes methods used to manage service in the system.
    /// </summary>
    public class ServiceManagerExecutor
    {
        /// <summary>
        /// Start a service.
        /// </summary>
        /// <param name="serviceName">Name of the service to start.</param>
        public static bool StartService(string serviceName)
        {
            // The controller reads the service's status lazily. An unknown service name makes the
            // Status access throw, and the exception reaches the caller.
            ServiceController serviceController = new ServiceController(serviceName);

            // A service that is already running counts as success without a log entry.
            if (serviceController.Status.Equals(ServiceControllerStatus.Running))
                return true;

            serviceController.Start();
            // new TimeSpan(0, 2, 0) is two minutes. If Running is not reached in that time,
            // WaitForStatus throws a timeout exception, which only RestartService catches.
            serviceController.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 2, 0));
            if (serviceController.Status == ServiceControllerStatus.Running)
                Program.EventLogger.WriteToLog(string.Format("Started Service [{0}] successfully.", serviceName), EventLogEntryType.Information, CategoryType.None, EventIdType.None);
            else
            {
                Program.EventLogger.WriteToLog(string.Format("Unable to start Service [{0}]", serviceName), EventLogEntryType.Error, CategoryType.None, EventIdType.None);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Stop a service
        /// </summary>
        /// <param name="serviceName">Name of the service to stop.</param>
        public static bool StopService(string serviceName)
        {
            ServiceController serviceController = new ServiceController(serviceName);

            // StopPending counts as already stopped, so the method returns true at once without
            // waiting for the stop to finish.
            if (serviceController.Status.Equals(ServiceControllerStatus.Stopped) ||
                serviceController.Status.Equals(ServiceControllerStatus.StopPending))
            {
                Program.EventLogger.WriteToLog(string.Format("Service [{0}] already stopped", serviceName), EventLogEntryType.Information, CategoryType.None, EventIdType.None);
            }
            else
            {
                serviceController.Stop();
                // Waits up to two minutes for Stopped. A longer stop throws out of this method;
                // RestartService catches it and returns false.
                serviceController.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 2, 0));
                if (serviceController.Status == ServiceControllerStatus.Stopped)
                {
                    Program.EventLogger.WriteToLog(string.Format("Service [{0}] stopped successfully", serviceName), EventLogEntryType.Information, CategoryType.None, EventIdType.None);
                }
                else
                {
                    Program.EventLogger.WriteToLog(string.Format("Error stopping service [{0}]", serviceName), EventLogEntryType.Information, CategoryType.None, EventIdType.None);
                    return false;
                }
            }

            return true;
        }


        /// <summary>
        /// Method that returns whether the service is running or not.
        /// </summary>
        /// <param name="serviceName">Name of the service to check.</param>
        /// <returns>True if the service is running; otherwise, false.</returns>
        public static bool IsServiceRunning(string serviceName)
        {
            ServiceController serviceController = new ServiceController(serviceName);

            // Only Running gives true; StartPending, Paused and every other state give false.
            if (serviceController.Status.Equals(ServiceControllerStatus.Running))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Restarts a service
        /// </summary>
        /// <param name="serviceName">Name of the service to restart.</param>
        public static bool RestartService(string serviceName)
        {
            try
            {
                ServiceController serviceController = new ServiceController(serviceName);
                const bool stopped = true;
                // attempts runs from 0 to 10, so there are at most 11 waits of 10 seconds, about
                // 110 seconds in total.
                for (int attempts = 0; attempts <= 10; attempts++)
                {
                    // The sleep comes before the check, so every restart is delayed at least 10
                    // seconds even when the service can already be stopped.
                    Thread.Sleep(10000);
                    // stopped is a constant true, so this breaks as soon as CanStop is true. If it
                    // never is, the loop simply ends and the stop is tried anyway.
                    if (stopped == serviceController.CanStop)
                        break;
                }

                // Stop service
                if (!StopService(serviceName))
                    return false;

                // Start service
                if (!StartService(serviceName))
                    return false;

                // All is OK!
                return true;
            }
            catch (Exception ex)
            {
                // Log the error
                Program.EventLogger.WriteToLog(string.Format("Error restarting service [{0}]: {1}", 
                    serviceName,ex), EventLogEntryType.Error, CategoryType.General, EventIdType.General);
                // Any failure here, including a wait timeout from StopService or StartService, is
                // logged with its full exception text and reported as false.
                return false;
            }
        }
    }
}
