using System;

namespace VelleDor.Utils
{
	/// <summary>
	/// Summary description for ExceptionUtil.
	/// </summary>
	internal class ExceptionUtil
	{

		/// <summary>
		/// Called from catch blocks throughout, so it must not throw.
		/// </summary>
		public static void LogException(Exception e)
		{
		}

		private static ExceptionTraceListener traceListener = new ExceptionTraceListener();
	}
}
