// Stand-in for Team Foundation Server version control (Microsoft.TeamFoundation.Client and
// Microsoft.TeamFoundation.VersionControl.Client), over a local folder: the server's URL is a folder
// path, and the server item $/a/b is the file <folder>/a/b. A workspace maps a server folder to a local
// one; Get copies the server's files there, CheckIn copies the pending adds and edits back and appends
// the changeset (number, date, owner, comment) to <folder>/changesets.log. Only the members the BVT
// GuidStore accessor (013) calls; no locks, branches, labels or permissions.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.TeamFoundation.VersionControl.Client;

namespace Microsoft.TeamFoundation.Client
{
    public class TeamFoundationServer
    {
        public TeamFoundationServer(string url) { Uri = url; }

        public string Uri { get; private set; }

        /// <summary>An empty server (folder) is created at first use.</summary>
        public void EnsureAuthenticated() { Directory.CreateDirectory(Uri); }

        public object GetService(Type serviceType)
        {
            // Any other service type gives null in this stub, whereas the real server also
            // supplies other services, such as a WorkItemStore.
            return serviceType == typeof(VersionControlServer) ? new VersionControlServer(Uri) : null;
        }
    }
}

namespace Microsoft.TeamFoundation.VersionControl.Client
{
    public enum ItemType { Any, Folder, File }

    public class VersionControlServer
    {
        internal readonly string Root;

        internal VersionControlServer(string root) { Root = root; }

        public string AuthenticatedUser { get { return Environment.UserName; } }

        internal string LocalPath(string serverPath)
        {
            if (!serverPath.StartsWith("$/")) throw new ArgumentException("Not a server path: " + serverPath);
            return Path.Combine(Root, serverPath.Substring(2).TrimEnd('/'));
        }

        public bool ServerItemExists(string path, ItemType itemType)
        {
            string local = LocalPath(path);
            return (itemType != ItemType.Folder && File.Exists(local)) || (itemType != ItemType.File && Directory.Exists(local));
        }

        public Item GetItem(string path)
        {
            if (!File.Exists(LocalPath(path))) throw new FileNotFoundException("No item " + path + " on the server " + Root);
            return new Item(this, path);
        }

        /// <summary>
        /// In this stub the workspace is not recorded on the server, unlike the real call, which
        /// registers it there.
        /// </summary>
        public Workspace CreateWorkspace(string name, string owner) { return new Workspace(this, name, owner); }
    }

    public class Item
    {
        private readonly VersionControlServer _server;

        internal Item(VersionControlServer server, string serverItem) { _server = server; ServerItem = serverItem; }

        public string ServerItem { get; private set; }

        public void DownloadFile(string localFileName) { File.Copy(_server.LocalPath(ServerItem), localFileName, true); }
    }

    public class PendingChange
    {
        internal PendingChange(string serverItem, string localItem) { ServerItem = serverItem; LocalItem = localItem; }

        public string ServerItem { get; private set; }
        public string LocalItem { get; private set; }
    }

    public class Workspace
    {
        private readonly VersionControlServer _server;
        private readonly Dictionary<string, string> _mappings = new Dictionary<string, string>();
        private readonly List<PendingChange> _pending = new List<PendingChange>();

        internal Workspace(VersionControlServer server, string name, string owner) { _server = server; Name = name; OwnerName = owner; }

        public string Name { get; private set; }
        public string OwnerName { get; private set; }

        public void Map(string serverItem, string localItem) { _mappings[serverItem.TrimEnd('/')] = localItem; }

        /// <summary>Copies the files of each mapped server folder (not its subfolders) to the local folder.</summary>
        public void Get()
        {
            foreach (KeyValuePair<string, string> map in _mappings)
            {
                Directory.CreateDirectory(map.Value);
                string folder = _server.LocalPath(map.Key);
                if (Directory.Exists(folder))
                    foreach (string file in Directory.GetFiles(folder)) File.Copy(file, Path.Combine(map.Value, Path.GetFileName(file)), true);
            }
        }

        private int Pend(string path, bool mustExist)
        {
            string full = Path.GetFullPath(path);
            foreach (KeyValuePair<string, string> map in _mappings)
            {
                string folder = Path.GetFullPath(map.Value).TrimEnd('/') + "/";
                if (!full.StartsWith(folder)) continue;
                string serverItem = map.Key + "/" + full.Substring(folder.Length);
                if (mustExist != _server.ServerItemExists(serverItem, ItemType.File)) return 0;
                _pending.Add(new PendingChange(serverItem, full));
                return 1;
            }
            return 0;
        }

        public int PendAdd(string path) { return Pend(path, false); }
        public int PendEdit(string path) { return Pend(path, true); }

        public PendingChange[] GetPendingChanges() { return _pending.ToArray(); }

        public int CheckIn(PendingChange[] changes, string comment)
        {
            string log = Path.Combine(_server.Root, "changesets.log");
            int changeset = (File.Exists(log) ? File.ReadAllLines(log).Length : 0) + 1;
            foreach (PendingChange change in changes)
            {
                string target = _server.LocalPath(change.ServerItem);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(change.LocalItem, target, true);
                _pending.Remove(change);
            }
            File.AppendAllText(log, changeset + "\t" + DateTime.Now.ToString("s") + "\t" + OwnerName + "\t" + comment.Replace('\n', ' ') + Environment.NewLine);
            return changeset;
        }

        /// <summary>
        /// In this stub, only the in-memory mappings and pending changes are dropped, and local
        /// files stay, whereas the real Delete removes the workspace from the server.
        /// </summary>
        public bool Delete() { _mappings.Clear(); _pending.Clear(); return true; }
    }
}
