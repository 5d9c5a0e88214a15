/*
 * Queues web.config modifications, then adds them to or removes them from either the farm content
 * service or one web application, chosen once by the constructor's flag. Callers queue entries
 * through AddName or AddSection, then call Update. The queue is never cleared, so a second Update
 * repeats the same entries. Errors are logged rather than thrown.
 */
using System;
using System.Collections;

using Microsoft.SharePoint.Administration;

namespace SharePointSolutionManager
{
	public class WebConfig
	{
		private Logger log;
		private SPWebService globalConfig = null;
		private SPWebApplication localConfig = null;
		private ArrayList mods;
		private bool global;
		public bool Valid;
		
		public WebConfig(string url, bool global)
		{
			Valid = false;
			log = new Logger();
			this.global = global;
			mods = new ArrayList();
			try
			{
				if (global)
				{
					globalConfig = SPWebService.ContentService;
				}
				else
				{
					// Lookup resolves the web application from the URL; a malformed URL throws
					// from the Uri constructor and is logged.
					localConfig = SPWebApplication.Lookup(new Uri(url));
				}
				Valid = true;
			}
			catch (Exception e)
			{
				log.Log("Error[WebConfig]: {0}\r\nStackTrace:\r\n{1}\r\n", e.Message, e.StackTrace);
			}
		}
		
		public void AddSection(string section, string owner)
		{
			AddSection(section, "configuration", owner);
		}
		
		public void AddSection(string name, string xpath, string owner)
		{
			// e.g. name "appSettings" gives the value "<appSettings/>", added as a child node
			// under the xpath.
			string value = string.Format("<{0}/>", name);
			string type = "childnode";
			AddName(name, xpath, value, type, owner);
		}
		
		public void AddName(string name, string xpath, string val, string type, string owner)
		{
			mods.Add(getModification(name, xpath, val, type, owner));
		}
		
		private SPWebConfigModification getModification(string name, string xpath, string val, string type, string owner)
		{
			SPWebConfigModification.SPWebConfigModificationType _type;
			switch (type.ToLowerInvariant())
			{
			case "attribute":
				_type = SPWebConfigModification.SPWebConfigModificationType.EnsureAttribute;
				break;
				
			case "section":
				_type = SPWebConfigModification.SPWebConfigModificationType.EnsureSection;
				break;
				
			// default shares the childnode branch, so any unrecognised type, such as "node",
			// becomes EnsureChildNode.
			default:
			case "childnode":
				_type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode;
				break;
			}
			
			SPWebConfigModification mod = new SPWebConfigModification(name, xpath);
			mod.Owner = owner;
			mod.Value = val;
			mod.Type = _type;
			return mod;
		}
		
		public void Update()
		{
			Update(true);
		}
		
		public void Update(bool addEntries)
		{
			try
			{
				foreach(SPWebConfigModification mod in mods)
				{
					if (addEntries)
					{
						if (global)
						{
							globalConfig.WebConfigModifications.Add(mod);
						}
						else
						{
							localConfig.WebConfigModifications.Add(mod);
						}
					}
					else
					{
						if (global)
						{
							globalConfig.WebConfigModifications.Remove(mod);
						}
						else
						{
							localConfig.WebConfigModifications.Remove(mod);
						}
					}
				}
				
				// Update stores the changed entries before they are applied.
				if (global)
				{
					globalConfig.Update();
					globalConfig.ApplyWebConfigModifications();
				}
				else
				{
					localConfig.Update();
					// A web application's changes are applied through the farm's content web
					// service, reached via its Farm.
					localConfig.Farm.Services.GetValue<SPWebService>().ApplyWebConfigModifications();
				}
			}
			catch (Exception e)
			{
				log.Log("Error[WebConfig.Update]: {0}\r\nStackTrace:\r\n{1}\r\n", e.Message, e.StackTrace);
			}
		}
	}
}
