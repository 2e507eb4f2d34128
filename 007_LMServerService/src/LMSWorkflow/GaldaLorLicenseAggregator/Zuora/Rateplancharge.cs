/*
 * Shape of one charge within a rate plan, filled by Json.NET from the subscription JSON. The
 * aggregator reads only number, name and quantity, and adds quantity to its license count; the
 * other members only mirror the response.
 */
using System;

namespace LMServerService.LMSWorkflow.GaldaLorLicenseAggregator.Zuora
{
    public class Rateplancharge
    {
        public string id { get; set; }
        public string originalChargeId { get; set; }
        public string productRatePlanChargeId { get; set; }
        public string number { get; set; }
        public string name { get; set; }
        public string type { get; set; }
        public string model { get; set; }
        public string uom { get; set; }
        /// <summary>
        /// A JSON null can't be stored in an int. Callers deserialize with
        /// NullValueHandling.Ignore, so a null leaves this member at 0.
        /// </summary>
        public int version { get; set; }
        public string pricingSummary { get; set; }
        public string priceChangeOption { get; set; }
        public object priceIncreasePercentage { get; set; }
        public string currency { get; set; }
        /// <summary>
        /// Amounts are nullable floats, so an absent or null value stays null instead of becoming
        /// 0.
        /// </summary>
        public float? price { get; set; }
        public object tiers { get; set; }
        public float? includedUnits { get; set; }
        public float? overagePrice { get; set; }
        public object discountPercentage { get; set; }
        public object discountAmount { get; set; }
        public object applyDiscountTo { get; set; }
        public object discountLevel { get; set; }
        public object discountClass { get; set; }
        public object[] discountApplyDetails { get; set; }
        public string billingDay { get; set; }
        public string listPriceBase { get; set; }
        public string billingPeriod { get; set; }
        public object specificBillingPeriod { get; set; }
        public string billingTiming { get; set; }
        public string ratingGroup { get; set; }
        public string billingPeriodAlignment { get; set; }
        /// <summary>
        /// Units on this charge. The aggregator adds Convert.ToInt32(quantity), so null counts as 0
        /// and a half rounds to even: 2.5 gives 2 and 3.5 gives 4.
        /// </summary>
        public float? quantity { get; set; }
        public object smoothingModel { get; set; }
        public object numberOfPeriods { get; set; }
        public object overageCalculationOption { get; set; }
        public object overageUnusedUnitsCreditOption { get; set; }
        public object unusedUnitsCreditRates { get; set; }
        public object usageRecordRatingOption { get; set; }
        /// <summary>
        /// Like version, a null here leaves 0 because nulls are ignored during deserialization.
        /// </summary>
        public int segment { get; set; }
        /// <summary>
        /// Charge dates stay strings and are never parsed; only the subscription's termEndDate is
        /// parsed by the aggregator.
        /// </summary>
        public string effectiveStartDate { get; set; }
        public string effectiveEndDate { get; set; }
        public string processedThroughDate { get; set; }
        public string chargedThroughDate { get; set; }
        /// <summary>
        /// Boolean is the same type as bool, and a null leaves false.
        /// </summary>
        public Boolean done { get; set; }
        public object triggerDate { get; set; }
        public string triggerEvent { get; set; }
        public string endDateCondition { get; set; }
        public object upToPeriodsType { get; set; }
        public object upToPeriods { get; set; }
        public object specificEndDate { get; set; }
        public float? mrr { get; set; }
        public float? dmrc { get; set; }
        public float? tcv { get; set; }
        public float? dtcv { get; set; }
        public string description { get; set; }
        public object PSConsultAllocation__c { get; set; }
        public object HWAllocation__c { get; set; }
        public object MSAllocation__c { get; set; }
        public object PSCSMAllocation__c { get; set; }
        public object SWAllocation__c { get; set; }
        public object PSAllocation__c { get; set; }
        public object SSPAllocation__c { get; set; }
        public object SVCAllocation__c { get; set; }
    }
}
