/*
 * An internal exception type offering no-argument, message, and message-plus-inner-cause
 * constructors.
 */
using System;

namespace JalveTo.LMSConfig
{
	internal class LMSCustomException : Exception
	{
		public LMSCustomException()
		{
		}

		public LMSCustomException(string message) : base(message)
		{
		}

		/// <summary>
		/// Keeps the wrapped exception available as InnerException.
		/// </summary>
		public LMSCustomException(string message, Exception inner) : base(message, inner)
		{
		}
	}
}
