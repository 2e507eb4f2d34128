/*
 * Storage contract for named policies. Each policy holds integer-identified rules and an array of
 * data-movement parameters, and the contract covers read, create, update, delete and reorder
 * operations.
 */
using System.Collections.Generic;
using LMServerService.Models;

namespace LMServerService.PolicyConfig
{
    public interface IPolicyDataSource
    {
        List<Policy> GetPolicies();
        Policy GetPolicyDetails(string policyName);
        DataMovementParams[] GetDMParametersForPolicy(string policyName);
        List<Rule> GetRules(string policyName);
        Rule GetRuleDetails(string policyName, int ruleId);
        /// <summary>
        /// Takes a caller timestamp, returns a status string and hands back another timestamp
        /// through updatedTS.
        /// </summary>
        string GetPolicyModifiedStatus(string receivedTS, out string updatedTS);
        string GetPolicyAsString();

        void CreateOrUpdatePolicy(string policyName, Policy policyParams);
        /// <summary>
        /// Returns an int, the same type later calls take as ruleId.
        /// </summary>
        int CreateNewRule(string policyName, Rule ruleParams);
        void UpdateRule(string policyName, int ruleId, Rule ruleParams);
        void UpdateDMParams(string policyName, DataMovementParams[] dmParams);

        void DeleteAllPolicies();
        void DeletePolicy(string policyName);
        void DeleteAllRules(string policyName);
        void DeleteRule(string policyName, int ruleId);
        void ReorderPolicy(string policyName, int toPostion);
    }
}
