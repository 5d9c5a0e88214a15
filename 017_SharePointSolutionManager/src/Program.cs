/*
 * Entry point: reads the operation, package file, URL and an optional fourth argument, then runs
 * an install or uninstall. Any argument that does not check out prints usage and ends the run.
 */
using System;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;

namespace SharePointSolutionManager
{
	internal class Program
	{
		private static void Main(string[] args)
		{
			if (args.Length < 3)
			{
				Usage();
			}
			else
			{
				string operation = args[0].ToLowerInvariant();
				PackageConfig config = new PackageConfig(args[1]);
				string url = args[2].ToLowerInvariant();
				bool global = false;
				// A missing or unparsable fourth argument leaves global false; it chooses
				// farm-wide or per-application web.config changes, not the solution deployment
				// scope.
				if ((args.Length >= 4) && (!bool.TryParse(args[3], out global)))
				{
					global = false;
				}
				if (((!url.StartsWith("http://")) && (!url.StartsWith("https://"))) || (!config.Valid))
				{
					Usage();
				}
				else
				{
					PackageManager manager = new PackageManager(config, url, global);
					switch (operation)
					{
					case "install":
						Console.WriteLine("Installation starting.  Review the ssm.log file for progress.");
						manager.Install();
						break;
						
					case "uninstall":
						Console.WriteLine("Uninstall starting.  Review the ssm.log file for progress.");
						manager.Uninstall();
						break;
						
					default:
						Usage();
						break;
					}
				}
			}
		}
		
		private static void Usage()
		{
			Console.WriteLine("Usage: ssm.exe <operation> <config file> <url>");
			Console.WriteLine(" operation   - install / uninstall");
			Console.WriteLine(" config file - package xml file");
			Console.WriteLine(" url         - web application url to deploy solutions to");
		}
	}
}
