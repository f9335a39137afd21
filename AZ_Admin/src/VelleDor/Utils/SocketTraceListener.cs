/*
 * A trace listener that reports its own name, but all three write overrides have empty bodies, so
 * anything traced to it is dropped.
 */
using System.Diagnostics;
using System.Runtime.Serialization.Formatters.Soap;

namespace VelleDor.Utils
{
	/// <summary>
	/// Summary description for SocketTraceListener.
	/// </summary>
	internal class SocketTraceListener : TraceListener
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
}
