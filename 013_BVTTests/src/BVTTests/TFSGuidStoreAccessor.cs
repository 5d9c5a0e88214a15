// Stands in for the missing TFSGuidStoreAccessor: reads the GuidStore (GuidStore.xml, the XML of the
// List<SolutionData>) from Team Foundation version control and checks the updated store back in,
// the build number in the changeset comment. The server's URL comes from the environment variable
// BVT_TFS_SERVER; by default it is the folder "tfs" beside the test assembly, which the Team
// Foundation stand-in (stubs/TeamFoundation) serves. A store that is not on the server yet is empty.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.VersionControl.Client;

namespace BVTTests
{
    public class TFSGuidStoreAccessor
    {
        private const string GuidStoreFolder = "$/BVT";
        private const string GuidStoreFile = "GuidStore.xml";
        private readonly StringBuilder _errors = new StringBuilder();
        private VersionControlServer _versionControl;

        private static string ServerUrl
        {
            get { return Environment.GetEnvironmentVariable("BVT_TFS_SERVER") ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tfs"); }
        }

        public bool ConnectToTFS()
        {
            try
            {
                TeamFoundationServer server = new TeamFoundationServer(ServerUrl);
                server.EnsureAuthenticated();
                _versionControl = (VersionControlServer)server.GetService(typeof(VersionControlServer));
                return true;
            }
            catch (Exception e)
            {
                _errors.AppendLine("Cannot connect to " + ServerUrl + ": " + e.Message);
                return false;
            }
        }

        public string GetGuidStoreErrors()
        {
            return _errors.ToString();
        }

        /// <summary>Returns null when the store can't be read.</summary>
        public List<SolutionData> GetGuidStore()
        {
            string local = Path.GetTempFileName();
            try
            {
                if (!_versionControl.ServerItemExists(GuidStoreFolder + "/" + GuidStoreFile, ItemType.File))
                    return new List<SolutionData>();
                _versionControl.GetItem(GuidStoreFolder + "/" + GuidStoreFile).DownloadFile(local);
                using (FileStream fs = File.OpenRead(local))
                    return (List<SolutionData>)new XmlSerializer(typeof(List<SolutionData>)).Deserialize(fs);
            }
            catch (Exception e)
            {
                _errors.AppendLine("Cannot read " + GuidStoreFolder + "/" + GuidStoreFile + ": " + e.Message);
                return null;
            }
            finally
            {
                File.Delete(local);
            }
        }

        public bool WriteGuidStore(List<SolutionData> guidStore, string buildNumber)
        {
            string folder = Path.Combine(Path.GetTempPath(), "BVTGuidStore" + Guid.NewGuid().ToString("N"));
            Workspace workspace = null;
            try
            {
                workspace = _versionControl.CreateWorkspace(Path.GetFileName(folder), _versionControl.AuthenticatedUser);
                workspace.Map(GuidStoreFolder, folder);
                workspace.Get();
                string local = Path.Combine(folder, GuidStoreFile);
                bool isNew = !File.Exists(local);
                if (!isNew)
                    workspace.PendEdit(local);
                using (FileStream fs = File.Create(local))
                    new XmlSerializer(typeof(List<SolutionData>)).Serialize(fs, guidStore);
                if (isNew)
                    workspace.PendAdd(local);
                workspace.CheckIn(workspace.GetPendingChanges(), "GuidStore updated by BVT of build " + buildNumber);
                return true;
            }
            catch (Exception e)
            {
                _errors.AppendLine("Cannot check in " + GuidStoreFolder + "/" + GuidStoreFile + ": " + e.Message);
                return false;
            }
            finally
            {
                if (workspace != null)
                    workspace.Delete();
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
        }
    }
}
