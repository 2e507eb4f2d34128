/*
 * Declares an exception type whose constructors forward any message and inner exception to
 * Exception.
 */
using System;

namespace LMServerService.PolicyConfig.PolicyException
{
    public class PolicyExceptionBase : Exception
    {
        public PolicyExceptionBase() { }

        public PolicyExceptionBase(string message) : base(message) { }

        /// <summary>
        /// Keeps the causing exception available through InnerException.
        /// </summary>
        public PolicyExceptionBase(string message, System.Exception inner) : base(message, inner) { }
    }
}
