/*
 * Base exception for PrepopJobDetailsException and PrepopJobManagementException. It adds nothing
 * beyond Exception's message and inner-exception constructors.
 */
using System;
namespace IxdaDor {
    public class PrepopJobExceptionBase : Exception {
        public PrepopJobExceptionBase() { }
        public PrepopJobExceptionBase(string message) : base(message) { }
        public PrepopJobExceptionBase(string message, Exception inner) : base(message, inner) { }
    }
}
