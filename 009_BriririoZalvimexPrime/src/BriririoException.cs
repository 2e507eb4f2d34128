/*
 * Declares a serializable exception type whose three constructors forward nothing, a message, or a
 * message and inner exception to Exception.
 */
using System;

namespace Briririo.Zalvimex.Prime
{
    [Serializable]
    public class BriririoException : Exception
    {
        public BriririoException() { }

        public BriririoException( string message ) : base( message ) { }

        public BriririoException( string message, Exception innerException ) : base( message, innerException ) { }
    }
}
