/*
 * Gives the other utilities one static LogException entry point for exceptions they catch.
 */
namespace VelleDor.Utils
{
    using System;

	class ExceptionUtil
	{
		static ExceptionTraceListener traceListener = new ExceptionTraceListener();
		public ExceptionUtil()
		{
		}
		static public void LogException(System.Exception e)
		{
		}
	}
}
