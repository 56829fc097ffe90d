// Stand-ins for the Sage libraries that DKMHandler calls, which can't be had here:
// the event log, the shell message descriptor, the desktop proxy and a Win32 constant.
using System;
using System.IO;
using System.IO.Pipes;
using System.Security;

namespace Sage.Diagnostics
{
	public enum MessageType
	{
		Error
	}

	public class EventLogger
	{
		// The event log is standard error here.
		public static void WriteMessage(string source, string message, MessageType type)
		{
			Console.Error.WriteLine("{0} {1}: {2}", source, type, message);
		}
	}
}

namespace Sage.Messaging
{
	public interface IMessageTypeDescriptor
	{
		string ExtendedXml { get; set; }
		string Xml { get; }
	}

	public class MessageTypeDescriptor : IMessageTypeDescriptor
	{
		private string name;
		private string extendedXml = "";

		public MessageTypeDescriptor(string name)
		{
			this.name = name;
		}
		public string ExtendedXml
		{
			get { return extendedXml; }
			set { extendedXml = value; }
		}
		// The document the desktop receives: the type's name holding the extended XML.
		public string Xml
		{
			get { return "<Message Type=\"" + SecurityElement.Escape(name) + "\">" + extendedXml + "</Message>"; }
		}
	}
}

namespace Sage.UI.AppShell
{
	public class AppShellInstanceProxy
	{
		private NamedPipeClientStream pipe;

		// Reaches the desktop that serves the pipe named by its instance id.
		public void Connect(string instanceId)
		{
			pipe = new NamedPipeClientStream(".", instanceId, PipeDirection.Out);
			try
			{
				pipe.Connect(2000);
			}
			catch (TimeoutException)
			{
				throw new ApplicationException("no desktop answers");
			}
		}
		public void SendShellMessage(string messageXml, object context)
		{
			StreamWriter writer = new StreamWriter(pipe);
			writer.Write(messageXml);
			writer.Close();
		}
	}
}

namespace Sage.UI.WindowsAPI
{
	public class Win32Const
	{
		public const int SW_SHOW = 5;
	}
}
