/*
 * Appends trace output to the file named by the logFile setting, using appTrace.log when that
 * setting is an empty string, and opens and closes the file on every call. ExceptionTraceListener
 * SOAP-serializes objects whose type is serializable and writes strings inside message elements.
 * Any failure while logging is handed to WriteEventLog instead of reaching the tracing caller.
 * SocketTraceListener accepts writes and discards them.
 */
namespace VelleDor.Utils
{
    using System;
    using System.Diagnostics;
    using System.IO;

    using System.Runtime.Serialization.Formatters.Soap;

    class SocketTraceListener : TraceListener
    {
        public override string Name
        {
            get
            {
                return "SocketTraceListener";
            }
        }

        public override void WriteLine(object obj)
        {
        }
        public override void WriteLine(string str)
        {
        }

        public override void Write(string str)
        {
        }
    }

    class ExceptionTraceListener : TraceListener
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
                string strFile = ConfigurationUtil.GetConfiguration("logFile");
                if (strFile == "") strFile = "appTrace.log";
                // The writer is closed also when serializing or writing throws.
                using (StreamWriter sr = new StreamWriter(strFile,true))
                {
                SoapFormatter f = new SoapFormatter();
                Type t=obj.GetType();
                // A non-serializable object is treated as an Exception: any other object, or a
                // null one, fails before anything is written, and that failure goes to the event
                // log through the catch block.
                if( t.IsSerializable )
                {
                    // Serializes directly to the underlying file stream; the writer has buffered
                    // nothing yet in this branch, so no text is written out of order.
                    f.Serialize( sr.BaseStream, obj );
                }
                else
                {
                    Exception ex = (Exception)obj;
                    string str = "" + "<temp_msg>Message not serializable - " + ex.Message + " - " + ex.InnerException + "</temp_msg>";
                    sr.WriteLine(str);
                    EventLog.WriteEntry(ex.Source, ex.Message, EventLogEntryType.Error, 99, 0);
                }
                sr.Flush();
                sr.Close();
                }
            }
            catch(Exception err)
            {
                WriteEventLog(err);
            }
        }
        public override void WriteLine(string str)
        {
            try
            {
                string strFile = ConfigurationUtil.GetConfiguration("logFile");
                if (strFile == "") strFile = "appTrace.log";
                StreamWriter sr = new StreamWriter(strFile,true);
                str = "<message>" + str + "</message>";
                // Uses Write, not WriteLine, so successive messages run together: tracing "a" then
                // "b" leaves <message>a</message><message>b</message> in the file.
                sr.Write(str);
                sr.Flush();
                sr.Close();
            }
            catch(Exception err)
            {
                WriteEventLog(err);
            }
        }

        public override void Write(string str)
        {
            try
            {
                string strFile = ConfigurationUtil.GetConfiguration("logFile");
                if (strFile == "") strFile = "appTrace.log";
                StreamWriter sr = new StreamWriter(strFile,true);
                str = "<message>" + str + "</message>";
                // Same format as WriteLine(string), with no line break added between messages.
                sr.Write(str);
                sr.Flush();
                sr.Close();
            }
            catch(Exception err)
            {
                WriteEventLog(err);
            }
        }

        /// <summary>
        /// Writes the failure to the event log; a failed event log write is not passed on to the
        /// tracing caller.
        /// </summary>
        private static void WriteEventLog(Exception err)
        {
            try
            {
                EventLog.WriteEntry(err.Source, err.Message, EventLogEntryType.Error, 99, 0);
            }
            catch
            {
            }
        }
    }
}
