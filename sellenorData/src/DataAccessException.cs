/*
 * Wraps data-layer failures in an ApplicationException whose message begins with a fixed prefix
 * and, in the two-argument form, ends with the inner exception's message.
 */
using System;

namespace sellenor.Data
{

	public class DataAccessException : ApplicationException
	{
		public DataAccessException(String message) :
		base("Dataåtkomstfel:\r\n" + message + ".") {}

		/// <summary>
		/// innerException.Message is read while building the base message, so passing null throws
		/// NullReferenceException from the constructor.
		/// </summary>
		public DataAccessException(String message, Exception innerException) :
		base("Dataåtkomstfel: " + message + "\r\n\r\n" + innerException.Message, innerException) {}
	}

}
