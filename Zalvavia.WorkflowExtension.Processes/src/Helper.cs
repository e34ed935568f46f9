/*
 * Copies a plain string character by character into a SecureString for the process-start password.
 */
using System.Security;

namespace Zalvavia.Workflow.Extension.Processes;

public static class Helper
{
	public static SecureString StringToSecureString(string input)
	{
		var result = new SecureString();
		var length = input.Length;
		foreach (var c in input.ToCharArray(0, length))
		{
			result.AppendChar(c);
		}

		return result;
	}
}
