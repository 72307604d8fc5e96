/*
 * Exception type with the three standard constructors, used to report that a connection could not
 * be opened.
 */
using System;

namespace Brimeto.GalneNix.Connections
{
	public class FailedToOpenException : Exception
	{
		public FailedToOpenException()
		{
		}

		public FailedToOpenException(string message) : base(message)
		{
		}

		public FailedToOpenException(string message, Exception inner) : base(message, inner)
		{
		}
	}
}
