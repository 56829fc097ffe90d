using System;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using System.Threading;
using System.Runtime.InteropServices;

using Sage.UI.AppShell;
using Sage.UI.WindowsAPI;
using Sage.Diagnostics;
using Sage.Messaging;

namespace Sage.PlatformServices
{
	/// <summary>
	/// DKM Handler 
	/// </summary>
	internal class DKMHandler
	{	
		[DllImport("user32.dll",EntryPoint = "FindWindow")]
		internal static extern int FindWindowWin32(string className,string windowName);
		[DllImport("Shell32.dll",EntryPoint="ShellExecute")]
		private static extern IntPtr ShellExecute(IntPtr hwnd, string lpOperation, string lpFile, string lpParameter, string lpDirectory, int nShowCmd);
		private static string getTaskId()
		{
			return Guid.NewGuid().ToString();
		}
		private static bool IsEstimatingRunning()
		{
			// The program counts as running once a top-level window of class "PrecisionFrame"
			// exists.
			int hWnd = FindWindowWin32("PrecisionFrame",null);
			return (hWnd!=0);
		}
		[STAThread]
		static void Main(string[] args)
		{
			//check for arguments
			string dtpid = "", estPath = "";
			
			if (args.Length > 0 )
			{
				//1. read dkm into string
				FileInfo fi = new FileInfo(args[0]); 
				StreamReader sr = null;
				try
				{
					sr = fi.OpenText();
				}
				catch (Exception e)
				{
					string error  = string.Format("Fail to open DKM file {0}: {1}.",args[0],e.Message);
					ShowError(error);
					return;
				}
					

				//split name, value
				string s;
				// Lines are read as NAME=VALUE, and a later DESKTOPID or FILEPATH line overrides
				// an earlier one. Lines with other names are ignored.
				while ((s = sr.ReadLine()) != null)
				{
					// A line with no '=' is no name pair, and the file is invalid.
					string[] sp = s.Split('=');
					//name pair
					if (sp.Length < 2)
					{
						string error = string.Format("Invalid DKM file {0}.",args[0]);
						ShowError(error);
						return;
					}
					switch (sp[0].Trim().ToUpper())
					{
						case "DESKTOPID":
							dtpid = sp[1].Trim();
							break;
						case "FILEPATH":
							estPath = sp[1].Trim();
							break;
					}
				}
				sr.Close();

				// An empty or missing FILEPATH stops here with a message, before any desktop
				// connection or process start.
				if (!ValidateEstimate(estPath))
					return;

				// A non-empty DESKTOPID routes the launch through the running desktop. Otherwise
				// the estimating program is started directly.
				if (dtpid.Length > 0)
				{
					//2. Send message to desktop 
					// Get an instance proxy for the existing application shell instance object.
					AppShellInstanceProxy shellInstance = new AppShellInstanceProxy();

					try
					{
						shellInstance.Connect(dtpid);
					}
					catch (ApplicationException e)
					{
						string error = string.Format("Fail to connect to Desktop instance {0}: {1}",dtpid,e.Message);
						ShowError(error);
						return;
					}
					
					//Here is the extended XML message.	
					string extendedXml = "<TaskElement ActivationType=\"DOT_NET\" Assembly=\"tsDesktopTasks\"\n" +
						" Type=\"Sage.ApplicationServices.UI.Desktop.NoChainTask\">\n" +
						"<TaskInfo ID=\"" + getTaskId() + "\" ShortName=\" Estimate\"   Application=\"tspath://estimating/pewinext.exe\"" + 
						"   Arguments=\"" + System.Security.SecurityElement.Escape(estPath) + "\"" + " LongName=\"Estimate\"" + "/>\n" +
						"</TaskElement>";

					// Define the message descriptor.
					IMessageTypeDescriptor typeDescriptor = new MessageTypeDescriptor("EXECUTE_TASK");	

					//  Here we set the extended XML for the message descriptor.
					typeDescriptor.ExtendedXml = extendedXml;

					// Send shell message.
					shellInstance.SendShellMessage(typeDescriptor.Xml, null);
				}
				else //Desktop is not running; we start it up ourselves
				{
					Process peWin = new Process();
					ProcessStartInfo psi = new ProcessStartInfo("peWinExt.exe");
					psi.Arguments =	" \"" + estPath + "\"";
					peWin.StartInfo = psi;
					peWin.Start();
					// Waits until the started program can take input before polling for its
					// window.
					peWin.WaitForInputIdle();
				}
				//Check estimating has started up
				bool wasStarted = false;
				short wait = 0;
				// Polls up to six times, sleeping 1 s, 2 s, ... 6 s after each check, so the last
				// check comes after 15 s of sleep in all.
				while (!wasStarted && wait < 6)
				{
					wasStarted = IsEstimatingRunning();
					wait += 1;
					Thread.Sleep(wait*1000);
				}
				if (!wasStarted)
				{
					string error = "Fail to launch estimate process, check estimate installation.";
					ShowError(error);
					return;
				}
				//3. Open the estimate 
				ShellExecute(IntPtr.Zero,"open","\"" + estPath + "\"",null,null,Win32Const.SW_SHOW);
			}
			else
				MessageBox.Show("usage: DKMHandler.exe <file>.dkm");
		}
		protected static bool ValidateEstimate(string estimate)
		{
			bool valid = true;
			string err = "";
			estimate = estimate.Trim();
			if (estimate.Length <= 0)
				err = "Estimate file path is not defined for the link on report design.";
			else if (!estimate.ToUpper().EndsWith(".PEE"))
				err = string.Format("File {0} is not an estimate file.The extension should be .pee",estimate);
			else
			{
				FileInfo estFile = new FileInfo(estimate);
				if(!estFile.Exists)
					err = string.Format("Estimate {0} does not exists.", estimate);
			}
			if (err.Length > 0)
			{
				ShowError(err);
				valid = false;
			}

			return valid;
		}
		protected static void ShowError(string error)
		{
			Sage.Diagnostics.EventLogger.WriteMessage("DKMHandler",error,MessageType.Error);
			MessageBox.Show(error);
		}
	}
}
