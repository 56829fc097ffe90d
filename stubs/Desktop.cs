// Stand-in for the desktop: serves the pipe of its instance id and runs EXECUTE_TASK tasks.
// Usage: Desktop.exe <instance id>
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Xml;

namespace Sage.UI.AppShell
{
	internal class Desktop
	{
		static void Main(string[] args)
		{
			while (true)
			{
				XmlDocument message = new XmlDocument();
				using (NamedPipeServerStream pipe = new NamedPipeServerStream(args[0], PipeDirection.In))
				{
					pipe.WaitForConnection();
					message.LoadXml(new StreamReader(pipe).ReadToEnd());
				}
				if (message.DocumentElement.GetAttribute("Type") != "EXECUTE_TASK")
					continue;
				// The application is the file at the end of its tspath:// address, found on PATH.
				XmlElement task = (XmlElement)message.SelectSingleNode("//TaskInfo");
				string application = task.GetAttribute("Application");
				application = application.Substring(application.LastIndexOf('/') + 1);
				ProcessStartInfo psi = new ProcessStartInfo(application, "\"" + task.GetAttribute("Arguments") + "\"");
				psi.UseShellExecute = false;
				Process.Start(psi);
				Console.WriteLine("Desktop ran {0} {1}", psi.FileName, psi.Arguments);
			}
		}
	}
}
