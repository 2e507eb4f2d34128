/*
 * Declares an internal exception type that adds no fields or behavior, and passes its constructor
 * arguments straight to Exception.
 */
using System;
namespace LMServerService.LMSWorkflow
{
    internal class ClientErrorCustomException : Exception
    {
        public ClientErrorCustomException()
        {
        }

        public ClientErrorCustomException(string message) : base(message)
        {
        }

        /// <summary>
        /// Keeps the causing exception as InnerException, so its stack trace survives the rethrow.
        /// </summary>
        public ClientErrorCustomException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
