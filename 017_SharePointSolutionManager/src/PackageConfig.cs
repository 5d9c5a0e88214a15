/*
 * Reads a package XML file into three lists: solutions, features and web.config modifications. The
 * getters hand these out as new typed arrays. The constructor does all the work: it collects the
 * Solution, Feature and WebConfMod elements found at any depth, in document order. It sets Valid
 * only if the whole parse succeeds; failures are logged rather than thrown, so callers must check
 * Valid. PackageSolution turns its three flag strings into booleans with defaults, while the other
 * two classes keep their strings as given.
 */
using System;
using System.Collections;
using System.Xml;
using System.IO;

namespace SharePointSolutionManager
{
	public class PackageConfig
	{
		private ArrayList solutions;
		private ArrayList features;
		private ArrayList mods;
		private Logger log;
		/// <summary>
		/// True only after the file exists and every element was read without an exception.
		/// </summary>
		public bool Valid;
		
		public PackageSolution[] Solutions
		{
			get
			{
				// ToArray with a type builds a new typed array on each call, so callers cannot
				// change the stored list through it.
				return (PackageSolution[])solutions.ToArray(typeof(PackageSolution));
			}
		}
		
		public PackageFeature[] Features
		{
			get
			{
				return (PackageFeature[])features.ToArray(typeof(PackageFeature));
			}
		}
		
		public PackageWebConfMod[] WebConfMods
		{
			get
			{
				return (PackageWebConfMod[])mods.ToArray(typeof(PackageWebConfMod));
			}
		}
		
		public PackageConfig(string filename)
		{
			log = new Logger();
			solutions = new ArrayList();
			features = new ArrayList();
			mods = new ArrayList();
			Valid = false;
			if (File.Exists(filename))
			{
				XmlDocument doc = new XmlDocument();
				// A missing attribute makes the indexer return null and .Value throw; the catch
				// logs it and Valid stays false, though entries already added remain in the lists.
				try
				{
					doc.Load(filename);
					foreach (XmlNode node in doc.GetElementsByTagName("Solution"))
					{
						PackageSolution solution = new PackageSolution(node.Attributes["name"].Value
							                                   , node.Attributes["file"].Value
							                                   , node.Attributes["gac"].Value
							                                   , node.Attributes["global"].Value
							                                   , node.Attributes["force"].Value);
						solutions.Add(solution);
					}
					foreach (XmlNode node in doc.GetElementsByTagName("Feature"))
					{
						PackageFeature feature = new PackageFeature(node.Attributes["name"].Value
						                                          , node.Attributes["id"].Value
						                                          , node.Attributes["scope"].Value);
						features.Add(feature);
					}
					foreach (XmlNode node in doc.GetElementsByTagName("WebConfMod"))
					{
						PackageWebConfMod mod = new PackageWebConfMod(node.Attributes["name"].Value
						                                          , node.Attributes["xpath"].Value
						                                          , node.Attributes["value"].Value
												          , node.Attributes["type"].Value
												          , node.Attributes["owner"].Value);
						mods.Add(mod);
					}
					Valid = true;
				}
				catch (Exception e)
				{
					log.Log("Error[PackageConfig]: {0}\r\nException:\r\n{1}\r\n", e.Message, e.StackTrace);
				}
			}
			else
			{
				log.Log("Error[PackageConfig]: File '{0}' does not exist!\r\n", filename);
			}
		}
	}
	
	public class PackageSolution
	{
		public bool AllowGac;
		public bool Global;
		public bool Force;
		public string Name;
		public string File;
		
		public PackageSolution(string name, string file, string gac, string global, string force)
		{
			Name = name;
			File = file;
			// Each flag falls back to its own default when the text is not "true" or "false" in
			// some casing: gac and force become true, global becomes false; e.g. gac="yes" gives
			// AllowGac true.
			if (!bool.TryParse(gac, out AllowGac))
			{
				AllowGac = true;
			}
			if (!bool.TryParse(global, out Global))
			{
				Global = false;
			}
			if (!bool.TryParse(force, out Force))
			{
				Force = true;
			}
		}
	}
	
	public class PackageFeature
	{
		public string Name;
		public string ID;
		public string Scope;
		
		public PackageFeature(string name, string id, string scope)
		{
			Name = name;
			ID = id;
			Scope = scope;
		}
	}
	
	public class PackageWebConfMod
	{
		public string Name;
		public string XPath;
		public string Value;
		public string Type;
		public string Owner;
		
		public PackageWebConfMod(string name, string xpath, string val, string type, string owner)
		{
			Name = name;
			XPath = xpath;
			Value = val;
			Type = type;
			Owner = owner;
		}
	}
}
