/*
 * Exception that keeps its text in the public innerMessage field and does not pass it to the base
 * Message.
 */
using System;

namespace IXVEVO.ExtensionsVm.IppPrintVm
{
	public sealed class PrintLowerLevelException : Exception
	{
		public string innerMessage;
		public PrintLowerLevelException() : base() { }
		public PrintLowerLevelException(string msg) : base()
		{
			innerMessage = msg;
		}
	}
}
