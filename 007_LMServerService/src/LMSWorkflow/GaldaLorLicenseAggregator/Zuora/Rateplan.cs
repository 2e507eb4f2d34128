/*
 * Shape of one rate plan inside a Zuora subscription, filled by Json.NET through property names
 * that match the JSON keys. The aggregator reads productSku, ratePlanName and ratePlanCharges; the
 * other members only mirror the response.
 */
namespace LMServerService.LMSWorkflow.GaldaLorLicenseAggregator.Zuora
{
    public class Rateplan
    {
        public string id { get; set; }
        public string productId { get; set; }
        public string productName { get; set; }
        public string productSku { get; set; }
        public string productRatePlanId { get; set; }
        public string ratePlanName { get; set; }
        public object MinimumCommitmentBillingPeriod__c { get; set; }
        public object SerialNumber__c { get; set; }
        public object SerialNumber2__c { get; set; }
        public object MinimumCommitmentAmount__c { get; set; }
        public object MinimumCommitmentType__c { get; set; }
        public object Location__c { get; set; }
        public object MinimumCommitmentNextTrueUpDate__c { get; set; }
        public object AdminEmail__c { get; set; }
        /// <summary>
        /// The aggregator sums the quantity of these charges, but only when this plan's productSku
        /// matches the configured SKU.
        /// </summary>
        public Rateplancharge[] ratePlanCharges { get; set; }
        public object[] subscriptionProductFeatures { get; set; }
    }
}
