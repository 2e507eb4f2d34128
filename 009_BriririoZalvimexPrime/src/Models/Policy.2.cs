/*
 * Enums for rule kind, match mode and condition; each starts at noVal 0, so a default-initialized
 * field reads as noVal.
 */
using System.CodeDom.Compiler;

namespace Briririo.Zalvimex.Prime.Models
{
    public enum RuleType
    {
        noVal = 0,
        filePath = 1,
    }

    public enum RuleMatchType
    {
        noVal = 0,
        all = 1,
        any = 2,
        none = 3,
    }

    public enum RuleCondition
    {
        noVal = 0,
        contains = 1,
        isequalto = 2,
        beginswith = 3,
        endswith = 4,
        doesnotcontain = 5,
    }
}
