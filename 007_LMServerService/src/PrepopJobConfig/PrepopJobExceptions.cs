/*
 * Defines a small exception hierarchy: a base class deriving from Exception and two subclasses of
 * it. Every constructor passes its message and inner exception straight through to Exception, so
 * one catch of the base type handles both subclasses.
 */
using System;

namespace LMServerService.PrepopJobConfig
{
    /// <summary>
    /// The subclasses add no members of their own, so they differ from this base only by type.
    /// </summary>
    public class PrepopJobExceptionBase : Exception
    {
        public PrepopJobExceptionBase()
        {
            
        }
        public PrepopJobExceptionBase(string message) : base(message)
        {
            
        }
        public PrepopJobExceptionBase(string message, Exception inner) : base(message, inner)
        {
            
        }
    }

    public class PrepopJobDetailsException : PrepopJobExceptionBase
    {
        public PrepopJobDetailsException()
        {
            
        }
        public PrepopJobDetailsException(string message):base(message)
        {
            
        }

        /// <summary>
        /// The inner argument stays reachable through InnerException on the thrown exception.
        /// </summary>
        public PrepopJobDetailsException(string message, Exception inner) : base(message, inner)
        {
            
        }

    }

    public class PrepopJobManagementException : PrepopJobExceptionBase
    {
        public PrepopJobManagementException()
        {

        }
        public PrepopJobManagementException(string message) : base(message)
        {

        }

        public PrepopJobManagementException(string message, Exception inner) : base(message, inner)
        {

        }

    }
}
