/*
 * Installs and removes the packaged solutions, features and web.config changes for one URL through
 * the SharePoint object model. Install adds and deploys each solution, then activates each
 * feature, then queues and applies the web.config modifications. Uninstall deactivates features
 * first, then retracts and deletes solutions, then removes the same modifications. Deploy and
 * retract run the timer jobs at once and poll the solution's job status before moving on. Steps
 * catch and log their own exceptions, so one failing item does not stop the rest of the run.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Threading;

using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace SharePointSolutionManager
{
	public class PackageManager
	{
		private Logger log;
		private PackageConfig config;
		private string url;
		/// <summary>
		/// Built once with the globalMods flag, so for the whole run modifications go either to the
		/// farm-wide content service or to the URL's web application.
		/// </summary>
		private WebConfig webconf;
		
		public PackageManager(PackageConfig conf, string url, bool globalMods)
		{
			log = new Logger();
			config = conf;
			this.url = url;
			webconf = new WebConfig(url, globalMods);
		}
	
		public void Install()
		{
			foreach (PackageSolution solution in config.Solutions)
			{
				log.Log("Installing {0}...\r\n", solution.Name);
				InstallSolution(solution, url);
			}
			foreach (PackageFeature feature in config.Features)
			{
				log.Log("Activating {0}...\r\n", feature.Name);
				ActivateFeature(feature.ID, url, feature.Scope);
			}
			log.Log("Adding web.config keys{0}\r\n", "...");
			foreach (PackageWebConfMod mod in config.WebConfMods)
			{
				webconf.AddName(mod.Name, mod.XPath, mod.Value, mod.Type, mod.Owner);
			}
			// true adds the queued entries to the stored modifications; Uninstall passes false to
			// remove them instead.
			webconf.Update(true);
		}
		
		public void Uninstall()
		{
			// Features are deactivated before their solutions are retracted, the reverse of the
			// order in Install.
			foreach (PackageFeature feature in config.Features)
			{
				log.Log("Deactivating {0}...\r\n", feature.Name);
				DeactivateFeature(feature.ID, url, feature.Scope);
			}
			foreach (PackageSolution solution in config.Solutions)
			{
				log.Log("Uninstalling {0}...\r\n", solution.Name);
				UninstallSolution(solution, url);
			}
			
			log.Log("Removing web.config keys{0}\r\n", "...");
			foreach (PackageWebConfMod mod in config.WebConfMods)
			{
				// Uninstall queues the same modifications as Install so that Update(false) has the
				// list of entries to remove.
				webconf.AddName(mod.Name, mod.XPath, mod.Value, mod.Type, mod.Owner);
			}
			webconf.Update(false);
		}
		
		public void InstallSolution(PackageSolution solution, string url)
		{
			try
			{
				// AddSolution logs rather than throws, so DeploySolution still runs when adding
				// failed.
				AddSolution(solution.File);
				DeploySolution(solution.Name, url, solution.Global, solution.AllowGac, solution.Force);
			}
			catch (Exception e)
			{
				log.Log("Error[InstallSolution]: {0}\r\nStackTrace:\r\n{1}\r\n", e.Message, e.StackTrace);
			}
		}
		
		public void UninstallSolution(PackageSolution solution, string url)
		{
			try
			{
				RetractSolution(solution.Name, url, solution.Global);
				ExecuteTimerJobs();
				DeleteSolution(solution.Name);
			}
			catch (Exception e)
			{
				log.Log("Error[UninstallSolution]: {0}\r\nStackTrace:\r\n{1}\r\n", e.Message, e.StackTrace);
			}
		}
		
		public void ActivateFeature(string feature, string url, string scope)
		{
			Guid _feature = Guid.Empty;
			try
			{
				// A bad URL throws here and is logged below like any other failure.
				using (SPSite site = new SPSite(url))
				{
					// A feature ID that is not a GUID throws FormatException here, which the outer
					// catch logs.
					_feature = new Guid(feature);
					
					// Scope is matched case-insensitively, so "WebApplication" and
					// "webapplication" reach the same branch.
					switch (scope.ToLowerInvariant())
					{
					case "web":
						// OpenWeb with no arguments opens the web at the URL's own path; it is
						// disposed right after use, while the outer using disposes the SPSite.
						using (SPWeb web = site.OpenWeb())
						{
							ActivateWebFeature(_feature, web);
						}
						break;
						
					case "site":
						ActivateSiteFeature(_feature, site);
						break;
						
					case "webapplication":
						// site.WebApplication is the web application hosting the site collection
						// at the URL.
						ActivateWebAppFeature(_feature, site.WebApplication);
						break;
						
					case "farm":
						ActivateFarmFeature(_feature);
						break;
						
					default:
						{
							log.Log("Error[ActivateFeature]: Unknown scope '{0}' can not activate feature '{1}'.", scope, feature);
						}
						break;
					}
				}
			}
			catch (Exception e)
			{
				log.Log("Error[ActivateFeature]: {0}\r\nStackTrace:\r\n{1}\r\n", e.Message, e.StackTrace);
			}
		}
		
		private void ActivateWebFeature(Guid feature, SPWeb web)
		{
			try
			{
				web.Features.Add(feature);
			}
			catch (Exception e)
			{
				log.Log("Error[ActivateWebFeature]: {0}\r\nStackTrace:\r\n{1}\r\n", e.Message, e.StackTrace);
			}
		}
		
		private void ActivateSiteFeature(Guid feature, SPSite site)
		{
			try
			{
				site.Features.Add(feature);
			}
			catch (Exception e)
			{
				log.Log("Error[ActivateSiteFeature]: {0}\r\nStackTrace:\r\n{1}\r\n", e.Message, e.StackTrace);
			}
		}
		
		private void ActivateWebAppFeature(Guid feature, SPWebApplication webapp)
		{
			try
			{
				webapp.Features.Add(feature);
			}
			catch (Exception e)
			{
				log.Log("Error[ActivateWebAppFeature]: {0}\r\nStackTrace:\r\n{1}\r\n", e.Message, e.StackTrace);
			}
		}
		
		private void ActivateFarmFeature(Guid feature)
		{
		}
		
		public void DeactivateFeature(string feature, string url, string scope)
		{
			Guid _feature = Guid.Empty;
			try
			{
				// Unlike ActivateFeature, the GUID is parsed before the site is opened, so a bad
				// ID fails without opening the site.
				_feature = new Guid(feature);
				using (SPSite site = new SPSite(url))
				{
					switch (scope.ToLowerInvariant())
					{
					case "web":
						using (SPWeb web = site.OpenWeb())
						{
							DeactivateWebFeature(_feature, web);
						}
						break;
						
					case "site":
						DeactivateSiteFeature(_feature, site);
						break;
						
					case "webapplication":
						DeactivateWebAppFeature(_feature, site.WebApplication);
						break;
						
					case "farm":
						DeactivateFarmFeature(_feature);
						break;
						
					default:
						{
							log.Log("Error[DeactivateFeature]: Unknown scope '{0}' can not deactivate feature '{1}'.", scope, feature);
						}
						break;
					}
				}
			}
			catch (Exception e)
			{
				log.Log("Error[DeactivateFeature]: {0}\r\nStackTrace:\r\n{1}\r\n", e.Message, e.StackTrace);
			}
		}
		
		public void DeactivateWebFeature(Guid feature, SPWeb web)
		{
			try
			{
				web.Features.Remove(feature);
			}
			catch (Exception e)
			{
				log.Log("Error[DeactivateWebFeature]: {0}\r\nStackTrace:\r\n{1}\r\n", e.Message, e.StackTrace);
			}
		}
		
		public void DeactivateSiteFeature(Guid feature, SPSite site)
		{
			try
			{
				site.Features.Remove(feature);
			}
			catch (Exception e)
			{
				log.Log("Error[DeactivateSiteFeature]: {0}\r\nStackTrace:\r\n{1}\r\n", e.Message, e.StackTrace);
			}
		}
		
		public void DeactivateWebAppFeature(Guid feature, SPWebApplication webapp)
		{
			try
			{
				webapp.Features.Remove(feature);
			}
			catch (Exception e)
			{
				log.Log("Error[DeactivateWebAppFeature]: {0}\r\nStackTrace:\r\n{1}\r\n", e.Message, e.StackTrace);
			}
		}
		
		public void DeactivateFarmFeature(Guid feature)
		{
		}
		
		
		private void AddSolution(string filename)
		{
			try
			{
				// Solutions.Add takes the path of the package file; a relative path resolves
				// against the working directory.
				SPFarm.Local.Solutions.Add(filename);
			}
			catch (Exception e)
			{
				log.Log("Error[AddSolution]: {0}\r\nStackTrace:\r\n{1}\r\n", e.Message, e.StackTrace);
			}
		}
		
		private void DeleteSolution(string name)
		{
			try
			{
				// Removal goes by the solution name from the config, not by the file path used
				// when adding.
				SPFarm.Local.Solutions.Remove(name);
			}
			catch (Exception e)
			{
				log.Log("Error[DeleteSolution]: {0}\r\nStackTrace:\r\n{1}\r\n", e.Message, e.StackTrace);
			}
		}
			
		private void DeploySolution(string name, string url, bool global, bool allowGac, bool force)
		{
			SPSolution s = null;
			try
			{
				s = SPFarm.Local.Solutions[name];
				// A global deploy names no web application; otherwise the collection holds only
				// the one hosting the URL.
				if (global)
				{
					s.Deploy(DateTime.Now, allowGac, force);
				}
				else
				{
					using (SPSite site = new SPSite(url))
					{
						Collection<SPWebApplication> webapps = new Collection<SPWebApplication>();
						webapps.Add(site.WebApplication);
						s.Deploy(DateTime.Now, allowGac, webapps, force);
					}
				}
			}
			catch (Exception e)
			{
				log.Log("Error[DeploySolution]: {0}\r\nStackTrace:\r\n{1}\r\n", e.Message, e.StackTrace);
			}
			
			// This sits outside the try, so the timer jobs and the wait run even when deployment
			// threw; if s is still null, the loop throws and the empty catch ends the wait.
			ExecuteTimerJobs();
			try
			{
				// Polls once a second until the job has succeeded; a job that failed or was aborted
				// ends the wait and is logged.
				while (s.JobStatus != SPRunningJobStatus.Succeeded)
				{
					if (s.JobStatus == SPRunningJobStatus.Failed || s.JobStatus == SPRunningJobStatus.Aborted)
					{
						log.Log("Error[DeploySolution]: The deployment job of {0} ended as {1}.\r\n", name, s.JobStatus);
						break;
					}
					// The wait has no limit and ends only on success, failure, abort or an
					// exception.
					Thread.Sleep(1000);
				}
			}
			catch
			{
			}
		}
		
		private void RetractSolution(string name, string url, bool global)
		{
			SPSolution s = null;
			try
			{
				s = SPFarm.Local.Solutions[name];
				if (global)
				{
					s.Retract(DateTime.Now);
				}
				else
				{
					using (SPSite site = new SPSite(url))
					{
						Collection<SPWebApplication> webapps = new Collection<SPWebApplication>();
						webapps.Add(site.WebApplication);
						s.Retract(DateTime.Now, webapps);
					}
				}
			}
			catch (Exception e)
			{
				log.Log("Error[RetractSolution]: {0}\r\nStackTrace:\r\n{1}\r\n", e.Message, e.StackTrace);
			}
			
			// As in DeploySolution, this runs even when retraction threw, and a null s ends the
			// wait through the empty catch.
			ExecuteTimerJobs();
			try
			{
				// Same once-a-second wait as in DeploySolution, here for retraction.
				while (s.JobStatus != SPRunningJobStatus.Succeeded)
				{
					if (s.JobStatus == SPRunningJobStatus.Failed || s.JobStatus == SPRunningJobStatus.Aborted)
					{
						log.Log("Error[RetractSolution]: The retraction job of {0} ended as {1}.\r\n", name, s.JobStatus);
						break;
					}
					Thread.Sleep(1000);
				}
			}
			catch
			{
			}
		}
		
		private void ExecuteTimerJobs()
		{
			if (SPFarm.Local.TimerService.JobDefinitions != null)
			{
				// Runs each timer job definition directly on the local server, each in its own try
				// so that one failing job does not stop the others.
				foreach (SPJobDefinition job in SPFarm.Local.TimerService.JobDefinitions)
				{
					try
					{
						job.Execute(SPServer.Local.Id);
					}
					catch (Exception e)
					{
						log.Log("Error[ExecuteTimeJobs]: {0}\r\nStackTrace:\r\n{1}\r\n", e.Message, e.StackTrace);
					}
				}
			}
		}
	}
}
