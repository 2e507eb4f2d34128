/*
 * Policy holds a name, a match type and an enabled flag as properties; Rule holds an ID, type,
 * condition and value as public fields.
 */
namespace Briririo.Zalvimex.Prime.Models
{
    public class Policy
    {
        public string _policyName { get; set; }
        public RuleMatchType _matchType { get; set; }
        public bool _isRuleEnabled { get; set; }
    }
    public class Rule
    {
        public int _ruleID;
        public RuleType _ruleType;
        public RuleCondition _ruleCondition;
        public string _ruleValue;
    }
}
