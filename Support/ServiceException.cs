/*
 * Exception that carries only a message; it is thrown when no certificate with a private key is
 * found.
 */
using System;

namespace Support
{
	public class ServiceException : Exception
	{
		public ServiceException (String message) : base (message) { }
	}
}
