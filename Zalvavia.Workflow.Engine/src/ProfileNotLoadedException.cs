/*
 * Exception type carrying a message and, optionally, the inner exception that caused it.
 */
using System;

namespace Zalvavia.Workflow.Engine
{
	public class ProfileNotLoadedException : Exception
	{
		public ProfileNotLoadedException(string message) : base(message)
		{
		}

		public ProfileNotLoadedException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
