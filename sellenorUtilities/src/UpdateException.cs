/*
 * Exception for a failed upgrade step; its message joins the step's message and the inner
 * exception's message.
 */
using System;

namespace sellenor.Utilities
{
    public class UpdateException : ApplicationException
    {
        public UpdateException(String message, Exception innerException) :
        base("Uppdateringsfel: " + message + "\r\n\r\n" + innerException.Message, innerException) {}
    }
}
