/*
 * Exception type built on PrepopJobExceptionBase, so a handler that catches the base type also
 * catches it.
 */
using System;
namespace IxdaDor {
    public class PrepopJobDetailsException : PrepopJobExceptionBase {
        public PrepopJobDetailsException() { }
        public PrepopJobDetailsException(string message) : base(message) { }
        public PrepopJobDetailsException(string message, Exception inner) : base(message, inner) { }
    }
}
