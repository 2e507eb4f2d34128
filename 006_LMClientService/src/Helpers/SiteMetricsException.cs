/*
 * An exception type carrying a message, optionally wrapping the exception that caused it.
 */
using System;

namespace LMClientService.Helpers
{
    public class SiteMetricsException : Exception
    {
        public SiteMetricsException(string message) : base(message) { }

        /// <summary>
        /// The wrapped exception stays reachable through InnerException.
        /// </summary>
        public SiteMetricsException(string message, Exception innerException) : base(message, innerException) { }
    }
}
