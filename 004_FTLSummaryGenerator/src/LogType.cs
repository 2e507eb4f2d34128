/*
 * Two output targets; Program parses one from the SummaryGeneratorType app setting.
 */
namespace FTLSummaryGenerator
{
    public enum LogType
    {
        FILE,
        EVENTLOG
    }
}
