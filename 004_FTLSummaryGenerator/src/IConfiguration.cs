namespace FTLSummaryGenerator
{
    //Interface for FileParserConfiguration
    interface IConfiguration
    {
        //Get the Roles Configured for the current machine.
        string[] getRoleConfiguration();
    }
    //Interface for the summary generator
    interface ISummaryGenerator
    {
        //Generate the summary.
        void GenerateSummary();
    }
}
