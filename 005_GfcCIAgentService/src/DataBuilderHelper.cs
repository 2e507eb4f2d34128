using System;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Threading;

namespace GfcCIAgentService
{
    /// <summary>
    /// Builds InfluxDataFormat records from objects, performance counters and WMI queries.
    /// </summary>
    public static class DataBuilderHelper
    {
        /// <summary>
        /// One record named after the type, one entry per public property. With stringsAsTags, string
        /// properties become tags and the others fields; without it every property is a field.
        /// </summary>
        public static InfluxDataFormat ObjectBasedDataBuilder(Type type, object data, bool stringsAsTags)
        {
            InfluxDataFormat influxData = new InfluxDataFormat { name = type.Name };
            foreach (PropertyInfo property in type.GetProperties())
            {
                object value = property.GetValue(data);
                if (stringsAsTags && property.PropertyType == typeof(string))
                    influxData.tags[property.Name] = (string)value;
                else
                    influxData.fields[property.Name] = value;
            }
            return influxData;
        }

        /// <summary>
        /// One record with every counter of the category (of the instance, when given), e.g.
        /// "% Idle Time" as field "percent_idle_time". error is "" on success, else the failure.
        /// </summary>
        public static InfluxDataFormat PerformanceCounterDataBuilder(string name, string categoryName, string instanceName, out string error)
        {
            InfluxDataFormat influxData = new InfluxDataFormat { name = name };
            error = "";
            try
            {
                if (!PerformanceCounterCategory.Exists(categoryName))
                    throw new InvalidOperationException("Performance counter category '" + categoryName + "' does not exist.");
                PerformanceCounterCategory category = new PerformanceCounterCategory(categoryName);
                PerformanceCounter[] counters = instanceName == null ? category.GetCounters() : category.GetCounters(instanceName);
                // Rate and percentage counters need two samples: the first NextValue only sets the start.
                foreach (PerformanceCounter counter in counters)
                    counter.NextValue();
                Thread.Sleep(1000);
                foreach (PerformanceCounter counter in counters)
                {
                    influxData.fields[counter.CounterName.Replace("%", "percent").Replace("/sec", "_persec").Trim().Replace(' ', '_').ToLower()] = counter.NextValue();
                    counter.Dispose();
                }
                if (instanceName != null)
                    influxData.tags["instance"] = instanceName;
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            return influxData;
        }

        /// <summary>
        /// Names the record and adds every property of every object the WQL query returns. Several
        /// objects make one record: numbers are summed (sizes over disks, connections over shares),
        /// other values are those of the last object. Failures are thrown to the caller.
        /// </summary>
        public static void WMIBasedDataBuilder(string name, string wmiQuery, ref InfluxDataFormat influxData)
        {
            influxData.name = name;
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(wmiQuery))
            {
                foreach (ManagementBaseObject wmiObject in searcher.Get())
                {
                    foreach (PropertyData property in wmiObject.Properties)
                    {
                        object current;
                        if (influxData.fields.TryGetValue(property.Name, out current) && IsNumber(current) && IsNumber(property.Value))
                            influxData.fields[property.Name] = Convert.ToDouble(current) + Convert.ToDouble(property.Value);
                        else
                            influxData.fields[property.Name] = property.Value;
                    }
                }
            }
        }

        private static bool IsNumber(object value)
        {
            return value != null && value.GetType().IsPrimitive && !(value is bool) && !(value is char);
        }
    }
}
