// Stand-in for SharePoint Server (a host program, not rebuilt): the farm is one XML file named by
// the environment variable SHAREPOINT_FARM, loaded at first use, saved at each Update and reloaded
// when another process changed it. Every object of the object model wraps an element of it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
    internal static partial class FarmStore
    {
        private static XDocument doc;
        private static DateTime stamp;
        private static string loaded;
        private static readonly object sync = new object();

        public static string FilePath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("SHAREPOINT_FARM");
                if (string.IsNullOrEmpty(path)) throw new InvalidOperationException("SHAREPOINT_FARM names no farm file.");
                return Path.GetFullPath(path);
            }
        }

        public static XElement Root
        {
            get
            {
                lock (sync)
                {
                    string path = FilePath;
                    DateTime now = File.Exists(path) ? File.GetLastWriteTimeUtc(path) : DateTime.MinValue;
                    if (doc == null || now != stamp || path != loaded)
                    {
                        loaded = path;
                        doc = File.Exists(path) ? XDocument.Load(path) : new XDocument(new XElement("Farm"));
                        stamp = now;
                    }
                    return doc.Root;
                }
            }
        }

        public static void Save()
        {
            lock (sync)
            {
                if (doc == null || loaded != FilePath) return;
                doc.Save(FilePath);
                stamp = File.GetLastWriteTimeUtc(FilePath);
            }
        }

        /// <summary>The element itself while its farm file is the loaded one; after a reload, the element of
        /// the current file with the same ID.</summary>
        public static XElement Current(XElement stale)
        {
            if (stale.Document == Root.Document) return stale;
            string id = Attr(stale, "ID");
            return Root.Descendants(stale.Name).FirstOrDefault(x => Attr(x, "ID") == id) ?? stale;
        }

        /// <summary>A folder named in the farm file, relative to the farm file's folder.</summary>
        public static string MapFolder(string folder)
        {
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(FilePath), folder ?? ""));
        }

        public static XElement Child(XElement parent, string name)
        {
            XElement child = parent.Element(name);
            if (child == null) parent.Add(child = new XElement(name));
            return child;
        }

        public static string Attr(XElement e, string name)
        {
            XAttribute a = e.Attribute(name);
            return a == null ? null : a.Value;
        }

        public static bool Flag(XElement e, string name)
        {
            return string.Equals(Attr(e, name), "TRUE", StringComparison.OrdinalIgnoreCase);
        }

        public static Guid Id(XElement e)
        {
            string id = Attr(e, "ID") ?? Attr(e, "Id");
            if (id == null) e.SetAttributeValue("ID", id = Guid.NewGuid().ToString());
            return new Guid(id);
        }

        public static IEnumerable<XElement> WebApplications
        {
            get { return Root.Elements("WebApplication"); }
        }

        /// <summary>Loads a class by assembly and class name, from the loaded assemblies, the program's
        /// folder or the bin folders of the web applications, as SharePoint loads receivers.</summary>
        public static Type LoadType(string assembly, string className)
        {
            string simple = new AssemblyName(assembly).Name;
            Assembly found = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == simple);
            if (found == null)
            {
                try { found = Assembly.Load(simple); }
                catch (IOException) { }
            }
            if (found == null)
            {
                foreach (XElement app in WebApplications)
                {
                    string file = Path.Combine(MapFolder(Attr(app, "Folder")), "bin", simple + ".dll");
                    if (File.Exists(file)) { found = Assembly.LoadFrom(file); break; }
                }
            }
            if (found == null) throw new FileNotFoundException("Could not load assembly " + assembly);
            Type type = found.GetType(className, false, true);
            if (type == null) throw new TypeLoadException("Could not load type " + className + " from " + assembly);
            return type;
        }

        public static object Create(string assembly, string className)
        {
            return Activator.CreateInstance(LoadType(assembly, className), true);
        }

        /// <summary>SharePoint's internal name of a display name: other than letters, digits and
        /// underscores encoded as _xHHHH_, cut to 32 characters.</summary>
        public static string InternalName(string displayName)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (char c in displayName)
            {
                if (char.IsLetterOrDigit(c) || c == '_') sb.Append(c);
                else sb.AppendFormat("_x{0:x4}_", (int)c);
            }
            string name = sb.ToString();
            return name.Length > 32 ? name.Substring(0, 32) : name;
        }
    }
}
