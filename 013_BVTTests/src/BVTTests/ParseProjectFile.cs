/*
 * Reads an MSBuild project file with LINQ to XML and fills a ProjectData with its assembly
 * references, content items whose Include begins with "cabstructure", assembly name, output type
 * and, recursively, every project it references. Callers construct it with a path and then call
 * LoadProjectData; until that call the lists are empty and the names are null. Any failure while
 * loading is logged and reported as false.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Linq;
using System.Collections.Generic;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Microsoft.TeamFoundation.VersionControl.Client;

namespace BVTTests
{
    public class ProjectData
    {
        private string _projectFilePath;
        public string ProjectName { get; set; }
        public string AssemblyName { get; set; }
        public string OutputType { get; set; }
        public List<ProjectData> ProjectReferences { get; set; }
        public List<ReferenceData> References { get; set; }
        public List<CabFileContentData> CabContent { get; set; }
        #region Procedures/Functions/Methods

        /// <summary>
        /// Only stores the path and creates empty lists; no file is read until LoadProjectData
        /// runs.
        /// </summary>
        public ProjectData(string ProjectFilePath)
        {
            _projectFilePath = ProjectFilePath;
            ProjectReferences = new List<ProjectData>();
            References = new List<ReferenceData>();
            CabContent = new List<CabFileContentData>();
        }

        public Boolean LoadProjectData()
        {
            Boolean retval = true;

            try
            {
                if (!File.Exists(_projectFilePath))
                {
                    return false;
                }

                XElement _projectObj;
                XmlReaderSettings _readerSettings = new XmlReaderSettings();
                // With no resolver, external DTDs or entities named in the file are not fetched
                // while reading.
                _readerSettings.XmlResolver = null;
                using (XmlReader _reader = XmlReader.Create(_projectFilePath, _readerSettings))
                {
                    _projectObj = XElement.Load(_reader);
                }
                // Project elements live in this namespace, so names built without it would match
                // nothing.
                string xmlns = "http://schemas.microsoft.com/developer/msbuild/2003";
                var XName_itemgroup = XName.Get("ItemGroup", xmlns);
                var XName_reference = XName.Get("Reference", xmlns);
                var XName_project = XName.Get("ProjectReference", xmlns);
                var XName_Hintpath = XName.Get("HintPath", xmlns);
                var XName_Private = XName.Get("Private", xmlns);
                var XName_content = XName.Get("Content", xmlns);
                var xName_outputType = XName.Get("OutputType", xmlns);
                var xName_assemblyname = XName.Get("AssemblyName", xmlns);
                var XName_propertyGroup = XName.Get("PropertyGroup", xmlns);

                // Each Reference becomes one ReferenceData; a missing HintPath or Private becomes
                // an empty string rather than null.
                var _references = from refs in _projectObj.Elements(XName_itemgroup).Elements(XName_reference)
                                  select new ReferenceData()
                                  {
                                      ReferenceName = (string)refs.Attribute("Include"),
                                      HintPath = refs.Element(XName_Hintpath) != null ? GetAbsolutePath((string)refs.Element(XName_Hintpath)) : string.Empty,
                                      Private = refs.Element(XName_Private) != null ? (string)refs.Element(XName_Private) : string.Empty,
                                  };
                References = _references.ToList();

                // ToLower makes the prefix test case-insensitive; a Content item with no Include
                // attribute throws here during ToList, which ends the whole load with false.
                var _cabcontents = from cabs in _projectObj.Elements(XName_itemgroup).Elements(XName_content)
                                   where ((string)cabs.Attribute("Include")).ToLower().StartsWith("cabstructure")
                                   select new CabFileContentData()
                                   {
                                       RelativeFileName = (string)cabs.Attribute("Include"),
                                   };
                CabContent = _cabcontents.ToList();

                ProjectName = Path.GetFileNameWithoutExtension(_projectFilePath);

                // Takes the first AssemblyName in document order across all PropertyGroups; if
                // there is none, First throws and the load returns false.
                AssemblyName = _projectObj.Elements(XName_propertyGroup)
                                    .Elements(xName_assemblyname)
                                    .First().Value;

                OutputType = _projectObj.Elements(XName_propertyGroup)
                                    .Elements(xName_outputType)
                                    .First().Value;

                // Project references are relative to this project's folder.
                var _projectrefs = from proj_refs in _projectObj.Elements(XName_itemgroup).Elements(XName_project)
                                   select Path.GetFullPath(Path.Combine(Path.GetDirectoryName(_projectFilePath), proj_refs.Attribute("Include").Value));


                List<string> _projrefs = _projectrefs.ToList();

                // Each referenced project is loaded with a new ProjectData; one that fails is left
                // out, and this load still succeeds.
                foreach (string _projectref in _projrefs)
                {
                    ProjectData _projectData = new ProjectData(_projectref);
                    if (_projectData.LoadProjectData())
                    {
                        ProjectReferences.Add(_projectData);
                    }

                }
            }
            catch (Exception lpf_ex)
            {
                // Properties already assigned before the exception keep their values.
                retval = false;
                Log.Write("Error while loading project contents " + lpf_ex.Message);
            }

            return retval;
        }

        /// <summary>
        /// Climbs one folder for each ".." segment, for example C:\a\b\App\App.csproj with
        /// "..\..\lib\x.dll" gives C:\a\b\App, then C:\a, and returns C:\a\lib\x.dll.
        /// </summary>
        private string GetAbsolutePath(string relativePath)
        {
            string parentDir = Path.GetDirectoryName(_projectFilePath);

            // Only backslashes separate segments, so forward-slash paths are not walked.
            string[] _relPath = relativePath.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string value in _relPath)
            {
                if (value.Equals(".."))
                {
                    parentDir = Path.GetDirectoryName(parentDir);
                    // Replace strips every "..\" on the first match, while the directory still
                    // climbs once per segment.
                    relativePath = relativePath.Replace(@"..\", "");
                }

            }
            return parentDir + @"\" + relativePath;
        }
        #endregion
    }

    /// <summary>
    /// One Reference item: HintPath holds the absolute path from GetAbsolutePath, and Private holds
    /// the element text as written.
    /// </summary>
    public class ReferenceData
    {
        public string ReferenceName { get; set; }
        public string HintPath { get; set; }
        public string Private { get; set; }
    }

    /// <summary>
    /// RelativeFileName is the Include value exactly as it appears in the project file.
    /// </summary>
    public class CabFileContentData
    {
        public string RelativeFileName { get; set; }
    }
}
