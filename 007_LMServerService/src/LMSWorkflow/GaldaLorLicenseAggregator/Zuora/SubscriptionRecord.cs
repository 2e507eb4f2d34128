/*
 * Top-level shape of the subscription JSON from the Zuora subscriptions endpoint, and of the same
 * JSON when it is read back from an offline file. Json.NET fills it by property name. The
 * aggregator uses termEndDate, subscriptionNumber and ratePlans; the remaining fields just carry
 * the response.
 */
namespace LMServerService.LMSWorkflow.GaldaLorLicenseAggregator.Zuora
{
    public class SubscriptionRecord
    {
        /// <summary>
        /// The online fetch checks this flag on the raw JObject before deserializing and returns
        /// null when it is false. Offline files are written only after that check passes.
        /// </summary>
        public bool success { get; set; }
        public string id { get; set; }
        public string accountId { get; set; }
        public string accountNumber { get; set; }
        public string accountName { get; set; }
        public string invoiceOwnerAccountId { get; set; }
        public string invoiceOwnerAccountNumber { get; set; }
        public string invoiceOwnerAccountName { get; set; }
        /// <summary>
        /// The aggregator uses this only in log messages. The offline file name comes from the
        /// subscription number held in the connection info.
        /// </summary>
        public string subscriptionNumber { get; set; }
        /// <summary>
        /// Value-type members such as these ints, bools and floats keep 0 or false when the JSON
        /// holds null, because callers deserialize with NullValueHandling.Ignore.
        /// </summary>
        public int version { get; set; }
        public string termType { get; set; }
        public bool invoiceSeparately { get; set; }
        public string contractEffectiveDate { get; set; }
        public string serviceActivationDate { get; set; }
        public string customerAcceptanceDate { get; set; }
        public string subscriptionStartDate { get; set; }
        public string subscriptionEndDate { get; set; }
        public string termStartDate { get; set; }
        /// <summary>
        /// Must be exactly yyyy-MM-dd. The aggregator parses it with that pattern and skips the
        /// whole subscription when parsing fails, for example when the value carries a time part or
        /// is null.
        /// </summary>
        public string termEndDate { get; set; }
        public int initialTerm { get; set; }
        public string initialTermPeriodType { get; set; }
        public int currentTerm { get; set; }
        public string currentTermPeriodType { get; set; }
        public bool autoRenew { get; set; }
        public string renewalSetting { get; set; }
        public int renewalTerm { get; set; }
        public string renewalTermPeriodType { get; set; }
        public float contractedMrr { get; set; }
        public float totalContractedValue { get; set; }
        public string notes { get; set; }
        public string status { get; set; }
        public object QuoteNumber__QT { get; set; }
        public object PaymentTerm__c { get; set; }
        public object CustomerTaxID__c { get; set; }
        public object OpportunityName__QT { get; set; }
        public string GaldaLorProductCategory__c { get; set; }
        public object InvoiceComments__c { get; set; }
        public string GaldaLorLegalEntity__c { get; set; }
        public object ActivationCode__c { get; set; }
        public object OCCReferenceNumber__c { get; set; }
        public string MinimumCommitmentBillingPeriod__c { get; set; }
        public string CustomerPO__c { get; set; }
        public object GatewayProviderId__c { get; set; }
        public object StripePaymentMethodId__c { get; set; }
        public object MinimumCommitmentNextTrueUpDate__c { get; set; }
        public object TrialId__c { get; set; }
        public object CpqBundleJsonId__QT { get; set; }
        public object ActivationStatus__c { get; set; }
        public object QuoteType__QT { get; set; }
        public string SalesRep__c { get; set; }
        public object QuoteBusinessType__QT { get; set; }
        public object SDIPECID__c { get; set; }
        public object MultiQuoteID__c { get; set; }
        public string InvoiceReviewFlag__c { get; set; }
        public object OwnerEmail__c { get; set; }
        public object MinimumCommitmentAmount__c { get; set; }
        public object SubscriptionSource__c { get; set; }
        public string ContractNumber__c { get; set; }
        public string SalesChannel__c { get; set; }
        public object MasterAgreementNumber__c { get; set; }
        public string POTaxStatus__c { get; set; }
        public object StripeCustomerId__c { get; set; }
        public object OpportunityCloseDate__QT { get; set; }
        public string MinimumCommitmentType__c { get; set; }
        /// <summary>
        /// If the JSON has no ratePlans, this stays null. The aggregator's read of its Length then
        /// throws, and Calculate's catch turns that into an error summary for all Zuora licenses.
        /// </summary>
        public Rateplan[] ratePlans { get; set; }

    }
}
