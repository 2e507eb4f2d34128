/*
 * Models data-movement policies. A Policy holds a name, a match mode and an enable flag, a Rule
 * holds a typed condition and a value, and PolicySummary maps each Policy object to its list of
 * rules. The string constructors parse text input, so malformed text raises exceptions from
 * Enum.Parse or Convert.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace LMServerService.Models
{

    [Serializable]
    [JsonObject]
    public class Policy
    {
        public string _policyName { get; set; }
        public RuleMatchType _matchType { get; set; }
        public bool _isRuleEnabled { get; set; }
        public Policy()
        {
            _policyName = string.Empty;
            _matchType = RuleMatchType.noVal;
            
        }
        public Policy(string policyName, string matchType, string isRuleEnabled)
        {
            _policyName = policyName;
            // Enum.Parse with ignoreCase true accepts a member name in any casing or a numeric
            // string, and unknown text throws ArgumentException. Convert.ToBoolean accepts "true"
            // or "false" in any case and returns false for null.
            _matchType = (RuleMatchType)Enum.Parse(typeof(RuleMatchType), matchType, true);
            _isRuleEnabled = Convert.ToBoolean(isRuleEnabled);
        }
    }

    public class DataMovementParams
    {
        public double _interval;
        public double _startTime;
        public double _stopTime;

        public DataMovementParams()
        {
            
        }
        public DataMovementParams(string interval, string startTime, string stopTime)
        {
            _interval = Convert.ToDouble(interval);
            _startTime = Convert.ToDouble(startTime);
            _stopTime = Convert.ToDouble(stopTime);
        }
    }

    public class Rule
    {
        public int _ruleID;
        public RuleType _ruleType;
        public RuleCondition _ruleCondition;
        public string _ruleValue;

        public Rule()
        {
            // -1 and noVal mark a rule that has not been filled in.
            _ruleID = -1;
            _ruleValue = string.Empty;
            _ruleType = RuleType.noVal;
            _ruleCondition = RuleCondition.noVal;
        }

        public Rule(string ruleId, string ruleType, string ruleCondition, string ruleValue)
        {
            _ruleID = Convert.ToInt32(ruleId);
            _ruleType = (RuleType)Enum.Parse(typeof(RuleType), ruleType, true);
            _ruleCondition = (RuleCondition)Enum.Parse(typeof(RuleCondition), ruleCondition, true);
            _ruleValue = ruleValue;
        }

        public Rule(int ruleId, RuleType ruleType, RuleCondition ruleCondition, string ruleValue)
        {
            _ruleID = ruleId;
            _ruleType = ruleType;
            _ruleCondition = ruleCondition;
            _ruleValue = ruleValue;
        }

    }

    public class PolicySummary
    {
        /// <summary>
        /// Policy does not override equality, so keys compare by reference, and two Policy objects
        /// with the same name are separate keys.
        /// </summary>
        public Dictionary<Policy, List<Rule>> _policySummary;

        public PolicySummary()
        {
            _policySummary = new Dictionary<Policy, List<Rule>>();
        }
        public void AddPolicy(Policy policyParam)
        {
            // Adding the same Policy instance twice throws ArgumentException from Dictionary.Add.
            _policySummary.Add(policyParam, new List<Rule>());
        }

        public void AddRuleToPolicy(string policyName, Rule ruleParam)
        {
            // Looks up by name, and when several policies share the name, whichever the dictionary
            // enumerates first wins. With no match, FirstOrDefault returns a default pair whose
            // Key is null, and the rule is dropped.
            var policyEntry = _policySummary.FirstOrDefault(p => p.Key._policyName == policyName);
            if (policyEntry.Key != null)
                policyEntry.Value.Add(ruleParam);
        }
    }
}
