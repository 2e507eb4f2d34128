/*
 * Rule and extension settings. Each enum starts with a no-value member at 0, which is what an
 * unset field of that type holds.
 */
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
        isequalto,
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
