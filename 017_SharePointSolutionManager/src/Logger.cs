/*
 * Appends formatted messages to ssm.log in the working directory; callers supply their own line
 * breaks.
 */
using System.IO;
using System;

namespace SharePointSolutionManager
{
	public class Logger
	{
		private string logfile;
		
		public Logger()
		{
			logfile = "ssm.log";
		}
		
		public void Log(string format, params object[] arg)
		{
			File.AppendAllText(logfile, String.Format(format, arg));
		}
	}
}
