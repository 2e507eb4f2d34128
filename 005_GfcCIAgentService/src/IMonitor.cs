namespace GfcCIAgentService
{
    /// <summary>
    /// The push-model monitors (EventLogMonitor, GFCPerformanceMonitor): Start collects and uploads once.
    /// </summary>
    public interface IMonitor
    {
        void Start();
        void Stop();
    }
}
