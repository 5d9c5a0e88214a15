// Stand-in for SharePoint's folders and files: a file is a real file under the web application's
// folder at its URL (where the web host serves it); a file in a document library also has the
// library's item, whose FileLeafRef is its name and whose FileRef is its server-relative URL.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.SharePoint
{
    public partial class SPFolder
    {
        private readonly SPWeb web;
        private readonly string url;

        /// <summary>url: the folder's URL relative to its web.</summary>
        internal SPFolder(SPWeb web, string url) { this.web = web; this.url = url.Trim('/'); }

        internal string Path { get { return System.IO.Path.Combine(web.Folder, url); } }
        public string Name { get { return url.Split('/').Last(); } }
        public string Url { get { return url; } }
        public string ServerRelativeUrl { get { return web.ServerRelativeUrl.TrimEnd('/') + "/" + url; } }
        public bool Exists { get { return Directory.Exists(Path); } }
        public SPWeb ParentWeb { get { return web; } }
        public SPFolderCollection SubFolders { get { return new SPFolderCollection(web, url); } }
        public SPFileCollection Files { get { return new SPFileCollection(web, url); } }
        public void Update() { FarmStore.Save(); }

        /// <summary>The document library whose root folder holds this folder, or null.</summary>
        internal SPList Library
        {
            get { return web.Lists.FirstOrDefault(l => l is SPDocumentLibrary && SPSite.UrlUnder(url, l.FolderUrl)); }
        }
    }

    public partial class SPFolderCollection : IEnumerable<SPFolder>
    {
        private readonly SPWeb web;
        private readonly string url;
        internal SPFolderCollection(SPWeb web, string url) { this.web = web; this.url = url; }

        private IEnumerable<SPFolder> All
        {
            get
            {
                string path = Path.Combine(web.Folder, url);
                if (!Directory.Exists(path)) return new SPFolder[0];
                return Directory.GetDirectories(path).OrderBy(d => d).Select(d => new SPFolder(web, (url + "/" + Path.GetFileName(d)).Trim('/')));
            }
        }

        public int Count { get { return All.Count(); } }

        public SPFolder this[string name]
        {
            get
            {
                SPFolder folder = All.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
                if (folder == null) throw new ArgumentException("Folder " + name + " does not exist.");
                return folder;
            }
        }

        public SPFolder Add(string name)
        {
            SPFolder folder = new SPFolder(web, (url + "/" + name).Trim('/'));
            Directory.CreateDirectory(folder.Path);
            return folder;
        }

        public IEnumerator<SPFolder> GetEnumerator() { return All.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public partial class SPFileCollection : IEnumerable<SPFile>
    {
        private readonly SPWeb web;
        private readonly string url;
        internal SPFileCollection(SPWeb web, string url) { this.web = web; this.url = url; }

        private IEnumerable<SPFile> All
        {
            get
            {
                string path = Path.Combine(web.Folder, url);
                if (!Directory.Exists(path)) return new SPFile[0];
                return Directory.GetFiles(path).OrderBy(f => f).Select(f => new SPFile(web, (url + "/" + Path.GetFileName(f)).Trim('/')));
            }
        }

        public int Count { get { return All.Count(); } }
        public SPFile this[string name] { get { return All.First(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase)); } }

        /// <summary>Writes the file; in a document library its item is created or kept.</summary>
        public SPFile Add(string urlOfFile, byte[] file, bool overwrite)
        {
            string relative = urlOfFile.StartsWith("/") && SPSite.UrlUnder(urlOfFile, web.ServerRelativeUrl)
                ? urlOfFile.Substring(web.ServerRelativeUrl.TrimEnd('/').Length) : (urlOfFile.Contains("/") ? urlOfFile : url + "/" + urlOfFile);
            SPFile added = new SPFile(web, relative.Trim('/'));
            if (added.Exists && !overwrite) throw new SPException("A file with the name " + relative + " already exists.");
            Directory.CreateDirectory(Path.GetDirectoryName(added.Path));
            File.WriteAllBytes(added.Path, file);
            SPList library = new SPFolder(web, Path.GetDirectoryName(relative.Trim('/'))).Library;
            if (library != null && added.Item == null)
            {
                SPListItem item = library.Items.Add();
                item["FileLeafRef"] = added.Name;
                item.Set("FileRef", added.ServerRelativeUrl);
                item.Update();
            }
            return added;
        }

        public IEnumerator<SPFile> GetEnumerator() { return All.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public partial class SPFile
    {
        public enum SPCheckOutStatus { None, Online, Offline, LongTerm, ShortTerm, LongTermOffline, CheckedOutToLocal }

        private readonly SPWeb web;
        private readonly string url;

        /// <summary>url: the file's URL relative to its web.</summary>
        internal SPFile(SPWeb web, string url) { this.web = web; this.url = url.Trim('/'); }

        internal string Path { get { return System.IO.Path.Combine(web.Folder, url); } }
        public string Name { get { return url.Split('/').Last(); } }
        public string Url { get { return url; } }
        public string ServerRelativeUrl { get { return web.ServerRelativeUrl.TrimEnd('/') + "/" + url; } }
        public bool Exists { get { return File.Exists(Path); } }
        public long Length { get { return new FileInfo(Path).Length; } }
        public DateTime TimeLastModified { get { return File.GetLastWriteTimeUtc(Path); } }
        /// <summary>
        /// In this stub CheckOutStatus always returns None, whereas SharePoint reports the file's
        /// actual check-out state, so code that checks for checked-out files never sees one here.
        /// </summary>
        public SPCheckOutStatus CheckOutStatus { get { return SPCheckOutStatus.None; } }
        public SPWeb Web { get { return web; } }
        public byte[] OpenBinary() { return File.ReadAllBytes(Path); }
        /// <summary>
        /// A file outside a document library gets Guid.Empty here, whereas SharePoint gives every
        /// file its own unique id. Inside a library the id is the item's, and it is created on
        /// first read if the item has none.
        /// </summary>
        public Guid UniqueId { get { return Item == null ? Guid.Empty : Item.UniqueId; } }

        /// <summary>The document library item of this file, or null.</summary>
        public SPListItem Item
        {
            get
            {
                SPList library = new SPFolder(web, System.IO.Path.GetDirectoryName(url)).Library;
                return library == null ? null : library.Items.FirstOrDefault(i => string.Equals(i.Raw("FileRef"), ServerRelativeUrl, StringComparison.OrdinalIgnoreCase));
            }
        }
    }
}
