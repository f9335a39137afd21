using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization.Formatters.Soap;

namespace VelleDor.Utils
{
	/// <summary>
	/// Summary description for ExceptionTraceListener.
	/// </summary>
	internal class ExceptionTraceListener : TraceListener
	{
		public override string Name
		{
			get 
			{
				return "ExceptionTraceListener";
			}
		}

		public override void WriteLine(object obj)
		{
			try
			{
				// An empty logFile setting falls back to a fixed name, which resolves against the
				// process working directory.
				string fileName = ConfigurationUtil.GetConfiguration("logFile");
				if (fileName == "")
					fileName = "dalbeDor.log";
				// Opened in append mode, so earlier entries are kept.
				// The writer is closed also when serializing or writing throws.
				using (StreamWriter sw = new StreamWriter((fileName),true))
				{

				SoapFormatter serializer = new SoapFormatter();
				Type type = obj.GetType();
				// Serializable objects are written as SOAP XML. Anything else is cast to
				// Exception, and a non-Exception object throws there and lands in the catch below.
				if (type.IsSerializable)
				{
					serializer.Serialize(sw.BaseStream, obj);
				}
				else
				{
					Exception exception = (Exception)obj;
					string error = "<temp_msg>Message not serializable - " + exception.Message + " - " + exception.InnerException + "</temp_msg>"; 
					sw.WriteLine(error);
				
					// log the event to the event viewer
					EventLog.WriteEntry(exception.Source, exception.Message,EventLogEntryType.Information, 99);
				}

				sw.Flush();
				sw.Close();
				}
			}
			catch(Exception e)
			{
				// Any failure while writing goes to the event log as Information with event id 99.
				WriteEventLog(e);
			}
		}

		public override void WriteLine(string str)
		{
			try
			{
				string fileName = ConfigurationUtil.GetConfiguration("logFile");
				if (fileName == "")
					fileName = "dalbeDor.log";
				StreamWriter sw = new StreamWriter((fileName),true);
				str = "<message>" + str + "</message>";
				sw.Write(str);
				sw.Flush();
				sw.Close();
			}
			catch(Exception e)
			{
				WriteEventLog(e);
			}
		}

		public override void Write(string str)
		{
			try
			{
				string fileName = ConfigurationUtil.GetConfiguration("logFile");
				if (fileName == "")
					fileName = "dalbeDor.log";
				StreamWriter sw = new StreamWriter((fileName),true);
				str = "<message>" + str + "</message>";
				sw.Write(str);
				sw.Flush();
				sw.Close();

			}
			catch(Exception e)
			{
				WriteEventLog(e);
			}
		}

		/// <summary>
		/// Writes the failure to the event log; a failed event log write is not passed on to the
		/// tracing caller.
		/// </summary>
		private static void WriteEventLog(Exception e)
		{
			try
			{
				EventLog.WriteEntry(e.Source, e.Message,EventLogEntryType.Information, 99);
			}
			catch
			{
			}
		}
	}
}
