namespace LMServerService.Models
{
    public enum RuleType
    {
        noVal,
        filePath,
    }

    public enum RuleMatchType
    {
        noVal,
        all,
        any,
        none
    }

    public enum RuleCondition
    {
        noVal,
        contains,
        beginswith,
        endswith,
        doesnotcontain
    }

    public enum ExtensionType
    {
        NoVal,
        Include,
        Exclude
    }
}
