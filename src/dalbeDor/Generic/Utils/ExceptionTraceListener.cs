using System;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters.Soap;
using System.IO;

namespace dalbeDor.Generic.Utils
{
	internal class ExceptionTraceListener : TraceListener
	{
		public override string Name
		{
			get
			{
				return "ExceptionTraceListener";
			}
		}
		public override void WriteLine(Object obj) 
		{
			#pragma warning disable 168
			try
			{
				string strLogFile = ConfigurationUtil.GetConfiguration("logFile");
				if (strLogFile == "")
					strLogFile = "dalbeDor.log";
				// The log file is opened in append mode and reopened on each call; a relative path
				// depends on the process's working directory.
				// The writer is closed also when serializing or writing throws.
				using (StreamWriter sWriter = new StreamWriter(strLogFile, true))
				{
				SoapFormatter soapFormatter = new SoapFormatter();
				Type t = obj.GetType();
				// Objects that cannot be serialized are cast to Exception, so a non-exception
				// object here throws and ends up in the catch below.
				if (t.IsSerializable)
					soapFormatter.Serialize(sWriter.BaseStream, obj);
				else
				{
					Exception ex = (Exception) obj;
					sWriter.WriteLine("<temp_msg>Message not serializable - " + ex.Message + " - " + ex.InnerException + "</temp_msg>");
					// The event log entry uses the exception's Source as the event source, which
					// has to be registered for the write to succeed.
					EventLog.WriteEntry(ex.Source, ex.Message, EventLogEntryType.Information, 99);
				}
				sWriter.Flush();
				sWriter.Close();
				}
			}
			catch (Exception e)
			{
				// If writing the log fails, the failure itself goes to the event log with event id
				// 99.
				WriteEventLog(e);
			}
			#pragma warning restore 168
		}
		public override void WriteLine(String str)
		{
			#pragma warning disable 168
			try 
			{
				string strLogFile = ConfigurationUtil.GetConfiguration("logFile");
				if (strLogFile == "")
					strLogFile = "dalbeDor.log";
				StreamWriter sWriter = new StreamWriter(strLogFile, true);
				// Each message is wrapped in a message element with no line break, so entries
				// follow one another directly in the file.
				str = "<message>" + str + "</message>";
				sWriter.Write(str);
				sWriter.Flush();
				sWriter.Close();
			}
			catch (Exception e)
			{
				WriteEventLog(e);
			}
			#pragma warning restore 168
		}
		public override void Write(String str) 
		{
			#pragma warning disable 168
			try 
			{
				string strLogFile = ConfigurationUtil.GetConfiguration("logFile");
				if (strLogFile == "")
					strLogFile = "dalbeDor.log";
				StreamWriter sWriter = new StreamWriter(strLogFile, true);
				str = "<message>" + str + "</message>";
				sWriter.Write(str);
				sWriter.Flush();
				sWriter.Close();
			}
			catch (Exception e)
			{
				WriteEventLog(e);
			}
			#pragma warning restore 168
		}

		/// <summary>
		/// Writes the failure to the event log; a failed event log write is not passed on to the
		/// tracing caller.
		/// </summary>
		private static void WriteEventLog(Exception e)
		{
			try
			{
				EventLog.WriteEntry(e.Source, e.Message, EventLogEntryType.Information, 99);
			}
			catch
			{
			}
		}
	}
}
