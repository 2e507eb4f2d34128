/*
 * Declares three exception types that derive from PolicyExceptionBase and differ only in type, so
 * callers can catch each case separately; each forwards its message and inner exception to the
 * base constructor.
 */
using System;

namespace LMServerService.PolicyConfig.PolicyException
{
    public class PolicyManagementException : PolicyExceptionBase
    {
        /// <summary>
        /// With no explicit base call, the parameterless base constructor runs implicitly.
        /// </summary>
        public PolicyManagementException() { }
        public PolicyManagementException(string message) : base(message) { }
        /// <summary>
        /// Passing the inner exception through keeps the underlying cause attached to the wrapper.
        /// </summary>
        public PolicyManagementException(string message, Exception inner) : base(message, inner) { }
    }

    public class PolicyDetailsException : PolicyExceptionBase
    {
        public PolicyDetailsException() { }
        public PolicyDetailsException(string message) : base(message) { }
        public PolicyDetailsException(string message, Exception inner) : base(message, inner) { }
    }

    public class RuleDetailsException : PolicyExceptionBase
    {
        public RuleDetailsException() { }
        public RuleDetailsException(string message) : base(message) { }
        public RuleDetailsException(string message, Exception inner) : base(message, inner) { }
    }
}
