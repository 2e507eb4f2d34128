using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace LMServerService.LMSWorkflow.GaldaLorLicenseAggregator
{
    /// <summary>
    /// Reads a JSON value that can be either a single object or an array into a list.
    /// </summary>
    class SingleOrArrayConverter<T> : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(List<T>);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JToken token = JToken.Load(reader);
            if (token.Type == JTokenType.Array)
            {
                return token.ToObject<List<T>>();
            }
            // A single object is wrapped in a one-element list. This lets callers always iterate
            // over records.
            return new List<T> { token.ToObject<T>() };
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            List<T> list = (List<T>)value;
            // Writes a lone element back as a bare object, mirroring how ReadJson accepts either
            // form.
            if (list.Count == 1)
            {
                value = list[0];
            }
            serializer.Serialize(writer, value);
        }
    }

    public class LicensePack
    {
        [JsonConverter(typeof(SingleOrArrayConverter<Record>))]
        public List<Record> records { get; set; }
        public string trackingID { get; set; }
        /// <summary>
        /// Kept as a string to match the payload. Calculate converts it with Convert.ToInt32.
        /// </summary>
        public string totalRecords { get; set; }
    }

    

    public class Record
    {
        public License_Record license_record { get; set; }
    }

    public class License_Record
    {
        public Statusresp statusResp { get; set; }
    }

    public class Statusresp
    {
        public string statusCode { get; set; }
        public string message { get; set; }
        public string cmatID { get; set; }
        public string product { get; set; }
        public string version { get; set; }
        public string serialNumber { get; set; }
        public string contractStart { get; set; }
        public string contractEnd { get; set; }
        public string filter { get; set; }
        public Licenses licenses { get; set; }
    }

    public class Licenses
    {
        public string legacyKey { get; set; }
        public string type { get; set; }
        
        public string package { get; set; }
        /// <summary>
        /// Kept as a string. It is summed with Convert.ToInt32, so a non-integer value aborts the
        /// whole IPA total.
        /// </summary>
        public string capacity { get; set; }
        public string HostID { get; set; }
        /// <summary>
        /// Expected in yyyy-MM-dd form. Calculate parses it exactly and skips the record otherwise.
        /// </summary>
        public string endDate { get; set; }
        public DateTime entitlementLastUpdated { get; set; }
        public string licenseScope { get; set; }
        public string licenseProtocol { get; set; }
        public Enforcementattribute[] enforcementAttributes { get; set; }
        public string startDate { get; set; }
    }

    public class Enforcementattribute
    {
        public string name { get; set; }
        public string metric { get; set; }
        public string msg { get; set; }
        public string operatingPolicy { get; set; }
    }


    #region License context
    /// <summary>
    /// This class is used to share data between various GaldaLor license aggregators.
    /// </summary>
    public abstract class LicenseContext
    {
        public int LicenseCount { get; set; }

        public DateTime LicenseExpiryDate { get; set; }
        /// <summary>
        /// Returns the collective license count accumulated via the license aggregators.
        /// </summary>
        /// <returns></returns>
        public virtual int GetLicenseCount()
        {
            return LicenseCount;
        }

        /// <summary>
        /// This dictionary holds the result of the license aggregation from all the license sources.
        /// </summary>
        protected Dictionary<GaldaLorLicenseSources, string> LicenseSummary= new Dictionary<GaldaLorLicenseSources, String>();

        public virtual void SetLicenseSummary(GaldaLorLicenseSources source, string remarks)
        {
            // Overwrites the existing entry, so each source keeps only its latest remark.
            if (LicenseSummary.ContainsKey(source))
            {
                LicenseSummary[source] = remarks;
            }
            else
            {
                LicenseSummary.Add(source,remarks);
            }
        }

        public abstract string GetLicenseAggregationSummary();

    }

    /// <summary>
    /// Base class for any class that tries to aggregate the licenses from various GaldaLor license sources.
    /// </summary>
    public abstract class ILicenseAggregator
    {
        protected ILicenseAggregator _nextAggregator;

        /// <summary>
        /// Fetches the licenses from some GaldaLor license source.
        /// Usually involves calls via an API or directly querying a datasource. 
        /// </summary>
        /// <param name="licContext"></param>
        public abstract void Calculate(LicenseContext licContext);

        /// <summary>
        /// This function is used to set the next license aggregator in the chain .
        /// </summary>
        /// <param name="nextAggregator"></param>
        public ILicenseAggregator SetAggregator(ILicenseAggregator nextAggregator)
        {
            // Returns this so that calls can be chained. Calling it again replaces the previous
            // next link.
            _nextAggregator=nextAggregator;
            return this;
        }
    }


    public class GaldaLorLicenseContext: LicenseContext
    {
        public GaldaLorLicenseContext()
        {
            // The start value for expiry, which stays in place until an aggregator assigns one.
            this.LicenseExpiryDate = new DateTime(1601,1,1);
        }
        public override string GetLicenseAggregationSummary()
        {
            string summary = string.Empty;
            foreach (var source in LicenseSummary.Keys)
            {
                // Every entry gets a trailing separator, so the result ends with " | ". It is
                // empty when no source has reported.
                summary += LicenseSummary[source] + " | ";
            }
            return summary;
        }
    }
    #endregion
}
