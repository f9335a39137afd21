/*
 * Holds one static ExceptionTraceListener and the static LogException that DataUtil calls before
 * rethrowing errors.
 */
using System;
using System.Web;
using dalbeDor.Generic.Utils;

namespace dalbeDor.Generic.Utils
{
	internal class ExceptionUtil
	{
		private static ExceptionTraceListener traceListener = new ExceptionTraceListener();
		#region Internal 
		internal static void LogException(Exception e)
		{
		}
		#endregion	
	}
}
