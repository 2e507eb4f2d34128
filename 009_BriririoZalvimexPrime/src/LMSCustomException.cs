/*
 * An exception type that adds no members; each constructor passes its arguments unchanged to
 * Exception.
 */
using System;

namespace Briririo.Zalvimex.Prime
{
    /// <summary>
    /// Having no access modifier, the class is internal to its assembly.
    /// </summary>
    class LMSCustomException : Exception
    {
        public LMSCustomException() : base()
        {
        }

        public LMSCustomException(string message) : base(message) 
        { 
        }

        public LMSCustomException(string message, Exception inner) : base (message, inner) 
        {
        }
    }
}
