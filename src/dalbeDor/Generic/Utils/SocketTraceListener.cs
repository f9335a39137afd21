/*
 * A TraceListener that reports the fixed name SocketTraceListener; its Write and WriteLine
 * overrides accept text or objects and write nothing.
 */
using System;
using System.Diagnostics;
using System.Net.Sockets;

namespace dalbeDor.Generic.Utils
{
	internal class SocketTraceListener : TraceListener
	{
		public SocketTraceListener()
		{
		}
		public override string Name
		{
			get
			{
				return "SocketTraceListener";
			}
		}
		public override void WriteLine(Object obj) 
		{
		}
		public override void WriteLine(String str)
		{
		}
		public override void Write(String str) 
		{
		}
	}

}
