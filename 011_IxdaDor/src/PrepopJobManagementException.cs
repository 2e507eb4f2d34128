/*
 * Exception type built on PrepopJobExceptionBase. Each constructor passes its message and inner
 * exception unchanged to the base.
 */
using System;
namespace IxdaDor {
    public class PrepopJobManagementException : PrepopJobExceptionBase {
        public PrepopJobManagementException() { }
        public PrepopJobManagementException(string message) : base(message) { }
        public PrepopJobManagementException(string message, Exception inner) : base(message, inner) { }
    }
}
