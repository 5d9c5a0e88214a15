/*
 * Runs build verification checks over a packaged solution's CabStructure folder and its build
 * output. Class initialization works out the output folder from the test directory, reads the
 * project path and cab folder from BVTInput.txt, deserializes manifest.xml, each feature.xml and
 * their element manifests into shared static lists, and loads the GuidStore. Each test method
 * reads those shared lists to check several things: that referenced assemblies, template files,
 * element files and module files exist; that declared namespaces and receiver classes are present
 * in loaded assemblies; that every .xml file validates against embedded schemas; and that the
 * solution's GUIDs and names do not clash with the store. A failing check sets a shared failure
 * flag, and class cleanup writes the GuidStore back only when no check failed and VerifyGUIDs
 * flagged an update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Reflection;

namespace BVTTests
{
    /// <summary>
    /// MSTest test class whose tests all read static state filled once by MyClassInitialize.
    /// Because that state is static, a test that changes it affects what later tests and
    /// MyClassCleanup see; for example, VerifyGUIDs editing _GuidStore decides what cleanup writes.
    /// </summary>
    [TestClass]
    public class VerifyCabXMLs
    {
        /// <summary>
        /// Result for the XML file currently being read in VerifyXMLWellFormed. It is reset to true
        /// for each file and cleared by either a read exception or a schema validation event.
        /// </summary>
        private static bool _isWellFormed;
        /// <summary>
        /// Every .xml path found anywhere under the CabStructure folder, filled when
        /// VerifyXMLWellFormed runs.
        /// </summary>
        private static string[] _cabXmlPaths;

        /// <summary>
        /// Deserialized manifest.xml. It becomes null when deserialization fails; VerifyManifest
        /// then reports the test as inconclusive, and CollectSolutionData returns null.
        /// </summary>
        private static WSSXSDTypesFull.Solution _manifest;
        /// <summary>
        /// One entry per feature.xml that deserialized, paired with its path so element paths can
        /// be resolved against that feature's folder.
        /// </summary>
        private static List<WSSFeatureData> _features;
        /// <summary>
        /// Element manifests that deserialized, each tagged with the path of the feature.xml that
        /// listed it.
        /// </summary>
        private static List<WSSElementData> _elements;
        /// <summary>
        /// Paths from ElementFile entries of the features; they are not parsed here, only checked
        /// for existence by VerifyFeature.
        /// </summary>
        private static List<string> _elementFiles;
        /// <summary>
        /// Folder path from BVTInput.txt with CabStructure appended; manifest.xml is expected
        /// directly inside it.
        /// </summary>
        private static string _cabStructureFolderPath;
        private static string proj_file_path;
        private static string output_folder;
        private static List<string> _warningMessages;
        /// <summary>
        /// Collects messages for every file across the run; it is not cleared between files.
        /// </summary>
        private static StringBuilder _XmlWellFormedErrors;
        /// <summary>
        /// Holds only the errors of the latest DeSerializeXML call, because each call replaces it.
        /// </summary>
        private static StringBuilder _serializerErrors;
        private static List<string> CabStructureFolders = new List<string>();
        /// <summary>
        /// Project loaded from proj_file_path; its references supply hint paths to
        /// CurrentDomain_AssemblyResolve.
        /// </summary>
        private static ProjectData _Project;
        private static bool IsProjectLoaded;
        /// <summary>
        /// Label passed to the GuidStore write: the first line of BuildNumber.txt when that file
        /// exists, otherwise a timestamp plus the project name.
        /// </summary>
        private static string _BuildNumber;
        /// <summary>
        /// Platform segment parsed from the test directory name. It is compared case-insensitively
        /// with "any cpu" to choose the binaries folder layout and to decide whether assembly
        /// checks run.
        /// </summary>
        private static string _Platform;
        /// <summary>
        /// Accessor created during initialization and reused by MyClassCleanup to write the store
        /// back.
        /// </summary>
        private static TFSGuidStoreAccessor tfs;
        /// <summary>
        /// GuidStore entries loaded during initialization. VerifyGUIDs may edit an entry in place
        /// or append one, and MyClassCleanup writes the list back.
        /// </summary>
        private static List<SolutionData> _GuidStore;
        /// <summary>
        /// Set by failed initialization and by every failing check. When true, MyClassCleanup
        /// closes the log without writing the GuidStore.
        /// </summary>
        private static bool _AnyTestFailures;
        private TestContext testContextInstance;
        /// <summary>
        /// True when the store already holds an entry with this solution's name that IsEqualTo
        /// reports as equal, so nothing needs writing.
        /// </summary>
        private static bool _solutionInGuidStore = false;
        /// <summary>
        /// This is set when an entry with the same solution name exists but differs and is
        /// overwritten in place, or when the solution is new and appended. Cleanup writes the store
        /// only when this is true.
        /// </summary>
        private static bool _guidStoreUpdateRequired = false;
        
        /// <summary>
        /// Exposes the per-file flag; VerifyXMLWellFormed asserts on it after reading each file.
        /// </summary>
        public bool IsWellFormed
        {
            get { return _isWellFormed; }
        }

        // Reads the project file path and the CabStructure folder from BVTInput.txt in the output folder.
        private static bool ReadTestInput(ref string errors)
        {
            try
            {
                if (File.Exists(output_folder + @"\BVTInput.txt"))
                {
                    string[] test_input = File.ReadAllLines(output_folder + @"\BVTInput.txt");
                    // The file must have exactly two lines: the project file path, then a folder
                    // path. The folder is joined to "CabStructure" with no separator, so it has to
                    // end in a backslash: D:\Drop\ gives D:\Drop\CabStructure.
                    if (test_input.Length == 2)
                    {
                        proj_file_path = test_input[0];
                        _cabStructureFolderPath = test_input[1] + @"CabStructure";
                        if (File.Exists(output_folder + @"\BuildNumber.txt"))
                        {
                            // Only the first line of BuildNumber.txt is used. An empty file makes
                            // the index throw, and the catch below turns that into a false return
                            // carrying the exception message.
                            string[] BuildNumFile = File.ReadAllLines(output_folder + @"\BuildNumber.txt");
                            _BuildNumber = BuildNumFile[0];
                        }
                        else
                        {
                            // Fallback label: the current local time in the default format, a
                            // space, then the project file name without extension, so Pkg.csproj
                            // contributes "Pkg".
                            _BuildNumber = DateTime.Now.ToString() + " " + Path.GetFileNameWithoutExtension(proj_file_path);
                        }
                    }
                    else
                    {
                        errors = "BVTInput.txt is not in correct format";
                        return false;
                    }
                }
                else
                {
                    errors = "Input file not found in "+output_folder;
                    return false;
                }
            }
            catch(Exception e)
            {
                // Any I/O or read failure becomes an error string rather than an exception, so
                // MyClassInitialize can log it before asserting.
                errors = "Could not read test input from " + output_folder + "\n" + e.Message;
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Works out the build's binaries folder from a test directory whose name ends in
        /// _&lt;platform&gt;_&lt;config&gt;. The last underscore segment is the configuration, the
        /// one before it is the platform, and everything before \TestResults\ is the build root.
        /// For example, C:\B\TestResults\Run_x86_Release gives Release, x86 and
        /// C:\B\Binaries\x86\Release. With platform Any CPU the platform folder is left out, giving
        /// C:\B\Binaries\Release. A path without \TestResults\, or with fewer than two underscore
        /// segments, throws.
        /// </summary>
        private static string GetOutputFolder(string TestDir)
        {
            List<string> pieces = TestDir.Split(new char[] { '_' }).ToList();
            pieces.Reverse();
            string Config = pieces[0];
            _Platform = pieces[1];
            string Folder = TestDir.Substring(0, TestDir.IndexOf("\\TestResults\\"));
            if (_Platform.ToLower().Equals("any cpu"))
            {
                Folder += "\\Binaries\\" + Config;
            }
            else
            {
                Folder += "\\Binaries\\" + _Platform + "\\" + Config;
            }
            return Folder;
        }
        
        
        /// <summary>
        /// Runs once before any test in the class and fills all shared state. The order matters.
        /// The output folder comes first because the log file, BVTInput.txt and BuildNumber.txt all
        /// live there. ReadTestInput must succeed before LoadCabXMLs, because the project path it
        /// sets is used to build _Project.
        /// </summary>
        [ClassInitialize()]
        public static void MyClassInitialize(TestContext testContext)
        {
            _AnyTestFailures = false;
            // MSTest v2 names its own TestDir (<results>/Deploy_<user> <time>_<pid>): the run settings
            // give the Team Build test directory as the TeamBuildTestDir parameter.
            output_folder = GetOutputFolder((string)testContext.Properties["TeamBuildTestDir"] ?? testContext.TestDir);

            Log.SetLogPath(output_folder + "\\BVTTrace.txt");
            Log.Write("Class Initialize");

            Log.Write("Test Dir = " + testContext.TestDir);
            Log.Write("The output folder is " + output_folder);
            string read_errors = string.Empty;
            if (!ReadTestInput(ref read_errors))
            {
                _AnyTestFailures = true;
                Log.Write(read_errors);
                // Assert.AreEqual throws AssertFailedException here, so the return below is not
                // reached and the class's tests fail through the failed initialization.
                Assert.AreEqual(true, false, read_errors);
                return;
            }


            Log.Write("Cab Folder Path = " + _cabStructureFolderPath);
            Log.Write("Project File Path = " + proj_file_path);
            Log.Write("Build Number = " + _BuildNumber);

            // All collected state is reset before loading, so the lists start empty for this run.
            _isWellFormed = true;
            _warningMessages = new List<string>();
            _XmlWellFormedErrors = new StringBuilder();
            _serializerErrors = new StringBuilder();
            _cabXmlPaths = null;
            // If the CabStructure folder or its manifest.xml is missing, LoadCabXMLs returns early
            // and _manifest stays this empty instance rather than null.
            _manifest = new WSSXSDTypesFull.Solution();
            _features = new List<WSSFeatureData>();
            _elements = new List<WSSElementData>();
            _elementFiles = new List<string>();
            IsProjectLoaded = false;

            Log.Write("Trying to load Cab XMLs");
            LoadCabXMLs(_cabStructureFolderPath);
            Log.Write("Completed loading Cab XMLs");
            Log.Write("Trying to connect to TFS to Guid Store");
            // The GuidStore is loaded after the cab XMLs. Each assertion below throws on failure,
            // so a failed connection stops initialization before GetGuidStore is called.
            tfs = new TFSGuidStoreAccessor();
            if (!tfs.ConnectToTFS())
            {
                Log.Write("Unable to connect to TFS Version Control. " + tfs.GetGuidStoreErrors());
                _AnyTestFailures = true;
                Assert.AreEqual<bool>(false, true, "Unable to connect to TFS Version control. " + tfs.GetGuidStoreErrors());
            }
            _GuidStore = tfs.GetGuidStore();
            if(_GuidStore == null)
            {
                Log.Write("Unable to get GuidStore. " + tfs.GetGuidStoreErrors());
                _AnyTestFailures = true;
                Assert.AreEqual<bool>(false, true, "Unable to get GuidStore. " + tfs.GetGuidStoreErrors());
            }
        }
        
        /// <summary>
        /// Runs once after all tests. The GuidStore is written back only when every check passed
        /// and VerifyGUIDs flagged an appended or replaced entry; the build number labels that
        /// write.
        /// </summary>
        [ClassCleanup()]
        public static void MyClassCleanup()
        {
            if (_AnyTestFailures)
            {
                Log.CloseLog();
                return;
            }
            if (_guidStoreUpdateRequired)
            {
                Log.Write("Updating GuidStore. SolutionInGuidStore = " + _solutionInGuidStore);
                if (!tfs.WriteGuidStore(_GuidStore, _BuildNumber))
                {
                    Assert.AreEqual<bool>(false, true, "Unable to update GuidStore. " + tfs.GetGuidStoreErrors());
                }
            }
            Log.CloseLog();
        }

        /// <summary>
        /// Deserializes one file into XMLType and returns the object, or null. A missing file
        /// returns null without an exception. A failed parse returns null after appending the
        /// message of every exception in the inner chain, because XmlSerializer reports the actual
        /// XML problem in an inner exception. Any recorded errors are logged. Callers cast the
        /// result, so XMLType must match the cast they apply.
        /// </summary>
        private static object DeSerializeXML(string XMLPath, Type XMLType)
        {
            object retobj = new object();
            FileStream fs = null;
            _serializerErrors = new StringBuilder();
            if (!File.Exists(XMLPath))
            {
                _serializerErrors.AppendLine("The file " + XMLPath + " does not exist");
                return null;
            }
            try
            {
                XmlSerializer xs = new XmlSerializer(XMLType);

                fs = new FileStream(XMLPath, FileMode.Open, FileAccess.Read);

                retobj = xs.Deserialize(fs);
            }
            catch (Exception e)
            {
                _serializerErrors.AppendLine("Error during deserialization of file " + XMLPath);
                retobj = null;
                Exception current = e;
                while(current != null)
                {
                    _serializerErrors.AppendLine(current.Message);
                    current = current.InnerException;
                }
            }
            finally
            {
                // The stream is disposed in finally, so it is closed both after success and after
                // a deserialization exception.
                if (fs != null)
                    fs.Dispose();
            }
            if (_serializerErrors.Length > 0)
                Log.Write(_serializerErrors.ToString());
            return retobj;
        }

        /// <summary>
        /// Appends the message of ex and then, recursively, of each inner exception, outermost
        /// first, one line each.
        /// </summary>
        private void PrintInnerException(Exception ex, ref StringBuilder errors)
        {
            errors.AppendLine(ex.Message);
            if (ex.InnerException != null)
                PrintInnerException(ex.InnerException, ref errors);
        }

        /// <summary>
        /// Set by MSTest for each test; PrintSomething reads its directories.
        /// </summary>
        public TestContext TestContext
        {
            get
            {
                return testContextInstance;
            }
            set
            {
                testContextInstance = value;
            }
        }

        /// <summary>
        /// Fills _Project, _features, _elements and _elementFiles from the cab folder. manifest.xml
        /// is read first. Each FeatureManifests Location is then resolved against the cab folder,
        /// and each feature's ElementManifests Location against that feature.xml's folder. A
        /// missing folder, a missing manifest or a manifest that fails to deserialize ends loading
        /// early and leaves the lists empty. Files that fail to deserialize are skipped after their
        /// errors are logged.
        /// </summary>
        private static void LoadCabXMLs(string CabFolderPath)
        {
            if (!Directory.Exists(CabFolderPath))
                return;

            if (!File.Exists(CabFolderPath + "\\manifest.xml"))
            {
                Log.Write("The CabStructure folder does not contain manifest.xml. Execution stopped.");
                return;
            }

            Log.Write("Deserializing manifest.xml");
            _manifest = new WSSXSDTypesFull.Solution();
            // DeSerializeXML returns null on failure, which replaces the fresh instance and stops
            // loading here.
            _manifest = (WSSXSDTypesFull.Solution)DeSerializeXML(CabFolderPath + "\\manifest.xml", _manifest.GetType());
            if (_manifest == null)
                return;

            // The project is loaded only after the manifest succeeds; the result of
            // LoadProjectData is kept in IsProjectLoaded.
            _Project = new ProjectData(proj_file_path);
            Log.Write("Loading Project File");
            IsProjectLoaded = _Project.LoadProjectData();
            Log.Write("IsProjectLoaded=" + IsProjectLoaded);

            // The lists are cleared so that a repeated load does not duplicate entries.
            _features.Clear();
            _elements.Clear();
            _elementFiles.Clear();

            Log.Write("Deserializing feature.xml file(s)");
            foreach(WSSXSDTypesFull.FeatureManifestReference fmr in _manifest.FeatureManifests)
            {
                WSSXSDTypesFull.FeatureDefinition f = new WSSXSDTypesFull.FeatureDefinition();
                f = (WSSXSDTypesFull.FeatureDefinition)DeSerializeXML(CabFolderPath + "\\" + fmr.Location, f.GetType());
                if (f != null)
                    _features.Add(new WSSFeatureData(f, CabFolderPath + "\\" + fmr.Location));
            }

            Log.Write("Deserializing elements.xml file (s)");
            foreach (WSSFeatureData fd in _features)
            {
                
                // Features with no ElementManifests contribute nothing here.
                if (fd.FeatureXMLData.ElementManifests != null)
                {
                    // Items and ItemsElementName are parallel arrays: entry i of ItemsElementName
                    // says whether Items[i] is an element manifest or an element file. For
                    // example, a feature at C:\Cab\F1\feature.xml with Location elements.xml
                    // resolves to C:\Cab\F1\elements.xml.
                    for (int i = 0; i < fd.FeatureXMLData.ElementManifests.Items.Length; i++)
                    {
                        string ElementFilePath = Path.GetDirectoryName(fd.FeatureXMLPath) + "\\" + fd.FeatureXMLData.ElementManifests.Items[i].Location;
                        switch (fd.FeatureXMLData.ElementManifests.ItemsElementName[i])
                        {

                            // Element manifests are parsed now so that VerifyElements can inspect
                            // their items.
                            case WSSXSDTypesFull.ItemsChoiceType.ElementManifest:
                                WSSXSDTypesFull.ElementDefinitionCollection e = new WSSXSDTypesFull.ElementDefinitionCollection();
                                e = (WSSXSDTypesFull.ElementDefinitionCollection)DeSerializeXML(ElementFilePath, e.GetType());
                                if (e != null)
                                    _elements.Add(new WSSElementData(fd.FeatureXMLPath, e));
                                break;
                            // Element files are only recorded here; VerifyFeature checks that each
                            // path exists.
                            case WSSXSDTypesFull.ItemsChoiceType.ElementFile:
                                _elementFiles.Add(ElementFilePath);
                                break;
                            default:
                                break;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Checks the manifest's assembly and template file references. Errors are collected across
        /// all entries and reported by a single assert at the end, so one run lists every missing
        /// file or namespace.
        /// </summary>
        [TestMethod]
        public void VerifyManifest()
        {
            StringBuilder error = new StringBuilder();
            bool fail = false;
            // Assert.Inconclusive throws, so the remaining lines in this block do not run.
            if(_manifest == null)
            {
                Assert.Inconclusive("The manifest.xml was not loaded from " + _cabStructureFolderPath + ". Cannot run this test");
                _AnyTestFailures = true;
                return;
            }
            foreach(WSSXSDTypesFull.AssemblyFileReference afr in _manifest.Assemblies)
            {
                // Assemblies are looked up in the build output folder, not in the cab folder.
                if(!File.Exists(output_folder + "\\" + afr.Location))
                {
                    error.AppendLine(afr.Location + " does not exist in the output directory");
                    fail = true;
                    _AnyTestFailures = true;
                    continue;
                }
                // The namespace checks below run only when the platform is any cpu
                // (case-insensitive). On other platforms only the existence of each assembly is
                // checked.
                if (!_Platform.ToLower().Equals("any cpu"))
                {
                    // this test is valid for only 32 bit because of inefficiency in locating the 
                    // native dlls used by the binaries that we build
                    // Since .Net loads a 32 bit dll for AnyCpu builds by default
                    // the AssemblyResolve event we use to load dlls doesn't fire
                    Log.Write("Skipping validation for assembly namespaces since the build is not for 32 bit platform");
                    continue;
                }
                if (afr.SafeControls != null)
                {
                    Assembly a = null;
                    // Registered before LoadFrom so that dependencies of the loaded assembly can
                    // be found through the output folder and the project's references.
                    AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
                    try
                    {
                        a = System.Reflection.Assembly.LoadFrom(output_folder + "\\" + afr.Location);
                    }
                    catch (Exception ex)
                    {
                        error.AppendLine("Execption while trying to load assembly " + afr.Location);
                        PrintInnerException(ex, ref error);
                        fail = true;
                        _AnyTestFailures = true;
                        continue;
                    }
                    foreach(WSSXSDTypesFull.SafeControlDefinition sc in afr.SafeControls)
                    {
                        WSSXSDTypesFull.SafeControlDefinition _safecontrol = sc;
                        try
                        {
                            // GetTypes throws when a type's dependency cannot be loaded; the catch
                            // records that as a failure for this safe control.
                            Type[] types = a.GetTypes();
                            // Matching is case-insensitive, but Distinct keeps the namespace
                            // strings as written, and exactly one must remain. For example, types
                            // in My.Controls and My.Controls.Sub give one match for My.Controls
                            // and pass. Types in My.Controls and my.controls give two and fail,
                            // and no match fails too.
                            IEnumerable<string> uniqueNS = types.Where((Type names) => { return names.Namespace != null && names.Namespace.ToLower().Equals(_safecontrol.Namespace.ToLower()); }).Select((Type names) => { return names.Namespace; }).Distinct();
                            if (uniqueNS.Count() != 1)
                            {
                                error.AppendLine("The namespace " + _safecontrol.Namespace + " is not in the assembly " + afr.Location);
                                fail = true;
                                _AnyTestFailures = true;
                            }
                        }
                        catch (Exception e)
                        {
                            fail = true;
                            _AnyTestFailures = true;
                            PrintInnerException(e, ref error);
                        }
                    }
                }
            }
            // Template files are looked up relative to the CabStructure folder.
            foreach(WSSXSDTypesFull.TemplateFileReference tfr in _manifest.TemplateFiles)
            {
                if(!File.Exists(_cabStructureFolderPath + "\\" + tfr.Location))
                {
                    error.AppendLine(_cabStructureFolderPath + "\\" + tfr.Location + "does not exist");
                    fail = true;
                    _AnyTestFailures = true;
                    continue;
                }
            }
            // Passes only when no assembly, namespace or template file check set fail; the message
            // lists every collected error.
            Assert.AreEqual(false, fail, error.ToString());
        }

        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            string dll_name = args.Name.Substring(0, args.Name.IndexOf(","));
            string dll_path = string.Empty;
            if (File.Exists(output_folder + "\\" + dll_name + ".dll"))
            {
                dll_path = output_folder + "\\" + dll_name + ".dll";
                return Assembly.LoadFrom(dll_path);
            }
            // Reads _Project, which LoadCabXMLs builds once the manifest has loaded.
            dll_path = FindReferencePath(_Project.References, dll_name);
            if (dll_path != string.Empty)
                return Assembly.LoadFrom(dll_path);
            foreach (ProjectData pd in _Project.ProjectReferences)
            {
                dll_path = FindReferencePath(pd.References, dll_name);
                if (dll_path != string.Empty)
                    return Assembly.LoadFrom(dll_path);
            }
            return Assembly.LoadFrom(args.Name);
        }

        /// <summary>
        /// Returns the first hint path that ends in &lt;dll_name&gt;.dll, compared
        /// case-insensitively. An empty string is the not-found signal that
        /// CurrentDomain_AssemblyResolve tests for.
        /// </summary>
        private string FindReferencePath(List<ReferenceData> references, string dll_name)
        {
            foreach (ReferenceData rd in references)
            {
                if (rd.HintPath.ToLower().EndsWith(dll_name.ToLower() + ".dll"))
                    return rd.HintPath;
            }
            return string.Empty;
        }

        /// <summary>
        /// Checks that every ElementFile path exists and that each feature's receiver class is
        /// present in its receiver assembly. Like VerifyManifest, it gathers all errors and asserts
        /// once.
        /// </summary>
        [TestMethod]
        public void VerifyFeature()
        {
            StringBuilder error = new StringBuilder();
            bool fail = false;
            foreach(string s in _elementFiles)
            {
                if(!File.Exists(s))
                {
                    error.AppendLine("The element file " + s + " does not exist");
                    fail = true;
                    _AnyTestFailures = true;
                }
            }

            // On platforms other than any cpu, only the element file results are asserted and the
            // receiver checks are skipped.
            if (!_Platform.ToLower().Equals("any cpu"))
            {
                // this test is valid for only 32 bit because of inefficiency in locating the 
                // native dlls used by the binaries that we build
                // Since .Net loads a 32 bit dll for AnyCpu builds by default
                // the AssemblyResolve event we use to load dlls doesn't fire
                Log.Write("Skipping validation for feature receiver assemblies since the build is not for 32 bit platform");
                Assert.AreEqual(false, fail, error.ToString());
                return;
            }

            foreach(WSSFeatureData fd in _features)
            {
                // Features without a ReceiverAssembly have nothing to load.
                if (fd.FeatureXMLData.ReceiverAssembly != null)
                {
                    Assembly a = null;
                    try
                    {
                        string ReceiverAssemblyName = fd.FeatureXMLData.ReceiverAssembly.Split(new char[] { ',' })[0] + ".dll";
                        a = Assembly.LoadFrom(output_folder + "\\" + ReceiverAssemblyName);
                    }
                    catch (Exception ex)
                    {
                        error.AppendLine("Execption while trying to load feature receiver assembly " + fd.FeatureXMLData.ReceiverAssembly + ". Exception Message" + ex.Message);
                        PrintInnerException(ex, ref error);
                        fail = true;
                        _AnyTestFailures = true;
                        continue;
                    }
                    try
                    {
                        System.Type[] types = a.GetTypes();
                        // Only classes count, and each full name is compared case-insensitively
                        // with ReceiverClass. Exactly one distinct full name must match, so both
                        // absence and names differing only in case fail.
                        IEnumerable<string> uniqueRecvr = types.Where(classes => classes.IsClass && classes.FullName.ToLower().Equals(fd.FeatureXMLData.ReceiverClass.ToLower())).Select(classes => classes.FullName).Distinct();
                        if (uniqueRecvr.Count() != 1)
                        {
                            error.AppendLine("The class " + fd.FeatureXMLData.ReceiverClass + " is not in the assembly " + fd.FeatureXMLData.ReceiverAssembly);
                            fail = true;
                            _AnyTestFailures = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        fail = true;
                        _AnyTestFailures = true;
                        PrintInnerException(ex, ref error);
                    }
                    
                }
            }

            Assert.AreEqual(false, fail, error.ToString());
        }

        /// <summary>
        /// Inspects each parsed element manifest item by its runtime type name. Only
        /// ModuleDefinition items are checked, by confirming that each listed file exists. The
        /// other known types are cast and left unchecked, and unknown types fall to default.
        /// </summary>
        [TestMethod]
        public void VerifyElements()
        {
            StringBuilder error = new StringBuilder();
            bool fail = false;
            foreach (WSSElementData ed in _elements)
            {
                WSSXSDTypesFull.ElementDefinitionCollection ec = ed.ElementDefnCollection;
                // Manifests with no items are skipped.
                if (ec.Items != null && ec.Items.Length > 0)
                {
                    foreach(object o in ec.Items)
                    {
                        switch(o.GetType().Name)
                        {
                            case "ContentTypeDefinition":
                                WSSXSDTypesFull.ContentTypeDefinition ex_ct_def = (WSSXSDTypesFull.ContentTypeDefinition)o;
                                break;
                            case "ContentTypeBindingDefinition":
                                WSSXSDTypesFull.ContentTypeBindingDefinition ex_ctb_def = (WSSXSDTypesFull.ContentTypeBindingDefinition)o;
                                break;
                            case "DelegateControlDefinition":
                                WSSXSDTypesFull.DelegateControlDefinition ex_dc = (WSSXSDTypesFull.DelegateControlDefinition)o;
                                break;
                            case "CustomActionDefinition":
                                WSSXSDTypesFull.CustomActionDefinition ex_cd = (WSSXSDTypesFull.CustomActionDefinition)o;
                                break;
                            case "CustomActionGroupDefinition":
                                WSSXSDTypesFull.CustomActionGroupDefinition ex_cag = (WSSXSDTypesFull.CustomActionGroupDefinition)o;
                                break;
                            case "DocumentConverterDefinition":
                                WSSXSDTypesFull.DocumentConverterDefinition ex_dcv_def = (WSSXSDTypesFull.DocumentConverterDefinition)o;
                                break;
                            case "FeatureSiteTemplateAssociationDefinition":
                                WSSXSDTypesFull.FeatureSiteTemplateAssociationDefinition ex_fsa_def = (WSSXSDTypesFull.FeatureSiteTemplateAssociationDefinition)o;
                                break;
                            case "SharedFieldDefinition":
                                WSSXSDTypesFull.SharedFieldDefinition ex_sfl_def = (WSSXSDTypesFull.SharedFieldDefinition)o;
                                break;
                            case "HideCustomActionDefinition":
                                WSSXSDTypesFull.HideCustomActionDefinition ex_hdc_def = (WSSXSDTypesFull.HideCustomActionDefinition)o;
                                break;
                            case "ListInstanceDefinition":
                                WSSXSDTypesFull.ListInstanceDefinition ex_li_def = (WSSXSDTypesFull.ListInstanceDefinition)o;
                                break;
                            case "ListTemplateDefinition":
                                WSSXSDTypesFull.ListTemplateDefinition ex_lt_def = (WSSXSDTypesFull.ListTemplateDefinition)o;
                                break;
                            case "ModuleDefinition":
                                WSSXSDTypesFull.ModuleDefinition ex_md_def = (WSSXSDTypesFull.ModuleDefinition)o;
                                // For example, a feature at C:\Cab\F1\feature.xml with module Path
                                // Images and a file with no Path but Url logo.png gives
                                // C:\Cab\F1\Images\logo.png. With no module Path the result is
                                // C:\Cab\F1\logo.png.
                                foreach (WSSXSDTypesFull.FileDefinition file in ex_md_def.File)
                                {
                                    // The file is at <feature folder>\<Module Path>\<File Path, or else Url>.
                                    string file_path = Path.GetDirectoryName(ed.FeatureXMLPath) + (ex_md_def.Path == null ? "" : "\\" + ex_md_def.Path);
                                    if (!File.Exists(file_path + "\\" + (file.Path ?? file.Url)))
                                    {
                                        error.AppendLine("The element file " + file_path + "\\" + (file.Path ?? file.Url) + " does not exist");
                                        fail = true;
                                        _AnyTestFailures = true;
                                    }
                                }
                                break;
                            case "ReceiverDefinitionCollection":
                                WSSXSDTypesFull.ReceiverDefinitionCollection ex_dr_def = (WSSXSDTypesFull.ReceiverDefinitionCollection)o;
                                break;
                            case "UserMigratorDefinition":
                                WSSXSDTypesFull.UserMigratorDefinition ex_um_def = (WSSXSDTypesFull.UserMigratorDefinition)o;
                                break;
                            case "WorkflowDefinition":
                                WSSXSDTypesFull.WorkflowDefinition ex_wf_def = (WSSXSDTypesFull.WorkflowDefinition)o;
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            Assert.AreEqual(false, fail, error.ToString());
        }
        
        [TestMethod]
        public void VerifyPublicKey()
        {
            
        }

        /// <summary>
        /// Compares this solution's GUIDs and names against itself and against the GuidStore, then
        /// records the solution in the in-memory store. Each failing check asserts at once, so
        /// later checks and the store update run only when every earlier check passed. fail and
        /// _AnyTestFailures are set before each assert, so cleanup leaves the stored file
        /// unchanged.
        /// </summary>
        [TestMethod]
        public void VerifyGUIDs()
        {
            StringBuilder error = new StringBuilder();
            bool fail = false;
            Log.Write("Trying to collect current solution data");
            // Builds the solution entry from the features already loaded, reading their element
            // manifests and schema files again.
            SolutionData CurrentSolutionData = CollectSolutionData(_cabStructureFolderPath);
            Log.Write("Current Solution Info");
            Log.Write("Name=" + CurrentSolutionData.SolutionName);
            Log.Write("No of features=" + CurrentSolutionData.Features.Count);
            Log.Write("CabFolderPath=" + CurrentSolutionData.CabFolderPath);
            
            
            GuidStoreDataOperations guids = new GuidStoreDataOperations();
            guids.LoadCurrentSolutionGuids(CurrentSolutionData);

            Log.Write("Checking for duplicate Guids in current solution");
            // First check: a GUID repeated within this solution's own data.
            List<string> DuplicatesInSln = guids.GetDuplicateGuidsInSolution();
            if(DuplicatesInSln.Count > 0)
            {
                fail = true;
                _AnyTestFailures = true;
                error.AppendLine("There are duplicate guids in the solution.");
                foreach(string s in DuplicatesInSln)
                {
                    error.AppendLine(s);
                }
                Assert.AreEqual(false, fail, error.ToString());
            }


            // Second check: GUIDs of this solution that are already recorded in the store for
            // other solutions.
            guids.LoadGuidStoreGuids(_GuidStore, CurrentSolutionData);
            bool solutionIsDuplicate = false;
            List<string> duplicateFeatures = new List<string>();
            List<string> duplicateElements = new List<string>();
            List<string> _usedGUIDs = guids.GetAlreadyUsedinGuidStoreGuids();
            Log.Write("Checking for duplicates in GuidStore");
            Log.Write(" Count of Guids already used = " + _usedGUIDs.Count.ToString());
            if(_usedGUIDs.Count > 0)
            {
                fail = true;
                _AnyTestFailures = true;
                error.AppendLine("There are guid(s) in this solution which have been used in other solution.");
                foreach(string s in _usedGUIDs)
                {
                    error.AppendLine(s);
                }
                Assert.AreEqual(false, fail, error.ToString());
            }
            
            // Third check: solution, feature and element names already used in the store, reported
            // through the three ref outputs.
            guids.GetDuplicateNames(CurrentSolutionData, _GuidStore, ref solutionIsDuplicate, ref duplicateFeatures, ref duplicateElements);
            Log.Write("SolutionIsDuplicate=" + solutionIsDuplicate);
            Log.Write("No of duplicate features = " + duplicateFeatures.Count);
            Log.Write("No of duplicate elements = " + duplicateElements.Count);
            if(solutionIsDuplicate)
            {
                fail = true;
                _AnyTestFailures = true;
                error.AppendLine("The solution name is already in use.");
                Assert.AreEqual(false, fail, error.ToString());
            }
                
            if(duplicateFeatures.Count > 0)
            {
                fail = true;
                _AnyTestFailures = true;
                error.AppendLine("The following feature name(s) is already in use.");
                foreach(string s in duplicateFeatures)
                {
                    error.AppendLine(s);
                }
                Assert.AreEqual(false, fail, error.ToString());
            }
            
            if(duplicateElements.Count > 0)
            {
                fail = true;
                _AnyTestFailures = true;
                error.AppendLine("The following element name(s) is already in use.");
                foreach(string s in duplicateElements)
                {
                    error.AppendLine(s);
                }
                Assert.AreEqual(false, fail, error.ToString());
            }

            // Finds a store entry whose name matches case-insensitively. If IsEqualTo reports it
            // equal, nothing needs writing. Otherwise its fields are replaced in place with the
            // current data and a write is flagged. Both branches break, so only the first matching
            // entry is handled.
            foreach (SolutionData sd in _GuidStore)
            {
                if (sd.SolutionName.ToLower().Equals(CurrentSolutionData.SolutionName.ToLower()))
                {
                    if (sd.IsEqualTo(CurrentSolutionData))
                    {
                        _solutionInGuidStore = true;
                        break;
                    }
                    else
                    {
                        sd.CabFolderPath = CurrentSolutionData.CabFolderPath;
                        sd.Features = CurrentSolutionData.Features;
                        sd.SolutionGUID = CurrentSolutionData.SolutionGUID;
                        sd.SolutionName = CurrentSolutionData.SolutionName;
                        _guidStoreUpdateRequired = true;
                        break;
                    }
                }
            }
            Log.Write("IsSolutionInGuidStore = " + _solutionInGuidStore);
            Log.Write("GuidStoreUpdateRequired = " + _guidStoreUpdateRequired);
            // A solution found and updated above is not appended again.
            if (!_solutionInGuidStore && !_guidStoreUpdateRequired)
            {
                // A name not found in the store is appended, and a write is flagged for cleanup.
                _GuidStore.Add(CurrentSolutionData);
                _guidStoreUpdateRequired = true;
            }
        }

        /// <summary>
        /// Builds the solution entry for the GuidStore. The cab name is the project file name with
        /// ".cab", for example "Pkg.csproj" gives "Pkg.cab". Only content types and their
        /// FieldRefs, document converters, shared fields, workflows and schema.xml list fields are
        /// recorded as elements. Features without ElementManifests are added with no elements.
        /// </summary>
        private static SolutionData CollectSolutionData(string CabFolderPath)
        {
            // Returns null when no manifest was loaded.
            if (_manifest == null)
            {
                Log.Write("The CabStructure folder does not contain manifest.xml. Execution stopped.");
                return null;
            }
            string cab_file_name = Path.GetFileNameWithoutExtension(proj_file_path) + ".cab";
            SolutionData SData = new SolutionData(cab_file_name,_manifest.SolutionId, CabFolderPath);
            List<FeatureData> _featureList = new List<FeatureData>();
            foreach (WSSFeatureData fd in _features)
            {
                WSSXSDTypesFull.FeatureDefinition f = fd.FeatureXMLData;
                // Each feature becomes one FeatureData built from its Title and Id, in the order
                // of _features.
                FeatureData FData = new FeatureData(f.Title, f.Id);

                List<ElementInfo> _elementList = new List<ElementInfo>();
                if (f.ElementManifests != null)
                {
                    for (int i = 0; i < f.ElementManifests.Items.Length; i++)
                    {
                        switch (f.ElementManifests.ItemsElementName[i])
                        {

                            case WSSXSDTypesFull.ItemsChoiceType.ElementManifest:
                                // Takes the feature.xml path up to and including its last
                                // backslash, then adds Location. For example,
                                // C:\Cab\F1\feature.xml with elements.xml gives
                                // C:\Cab\F1\elements.xml. The manifest is read from disk again
                                // here rather than taken from _elements.
                                string elementPath = fd.FeatureXMLPath.Substring(0, fd.FeatureXMLPath.LastIndexOf('\\') + 1) + f.ElementManifests.Items[i].Location;
                                WSSXSDTypesFull.ElementDefinitionCollection n = new WSSXSDTypesFull.ElementDefinitionCollection();
                                n = (WSSXSDTypesFull.ElementDefinitionCollection)DeSerializeXML(elementPath, n.GetType());
                                if (n != null)
                                {
                                    foreach (object o in n.Items)
                                    {
                                        switch (o.GetType().Name)
                                        {
                                            case "ContentTypeDefinition":
                                                WSSXSDTypesFull.ContentTypeDefinition ex_ct_def = (WSSXSDTypesFull.ContentTypeDefinition)o;
                                                // Each recorded entry is keyed by the item's runtime
                                                // type name plus its ID and Name.
                                                FData.Elements.Add(new ElementInfo(o.GetType().Name, ex_ct_def.ID, ex_ct_def.Name));
                                                if (ex_ct_def.FieldRefs != null && ex_ct_def.FieldRefs.Items != null)
                                                {
                                                    // FieldRefs uses the same parallel-array layout as
                                                    // ElementManifests. Only entries tagged FieldRef are
                                                    // recorded, and they are recorded under the content
                                                    // type's type name, not a FieldRef type name.
                                                    for(int ct_fields_count =0; ct_fields_count < ex_ct_def.FieldRefs.Items.Length;ct_fields_count++)
                                                    {
                                                        switch(ex_ct_def.FieldRefs.ItemsElementName[ct_fields_count])
                                                        {
                                                            case WSSXSDTypesFull.ItemsChoiceType1.FieldRef:
                                                                WSSXSDTypesFull.CTFieldRefDefinition ct_fl_ref = (WSSXSDTypesFull.CTFieldRefDefinition)ex_ct_def.FieldRefs.Items[ct_fields_count];
                                                                FData.Elements.Add(new ElementInfo(o.GetType().Name, ct_fl_ref.ID, ct_fl_ref.Name));
                                                                break;
                                                        }
                                                    }
                                                }
                                                break;
                                            case "ContentTypeBindingDefinition":
                                                WSSXSDTypesFull.ContentTypeBindingDefinition ex_ctb_def = (WSSXSDTypesFull.ContentTypeBindingDefinition)o;
                                                break;
                                            case "DelegateControlDefinition":
                                                WSSXSDTypesFull.DelegateControlDefinition ex_dc = (WSSXSDTypesFull.DelegateControlDefinition)o;
                                                break;
                                            case "CustomActionDefinition":
                                                WSSXSDTypesFull.CustomActionDefinition ex_cd = (WSSXSDTypesFull.CustomActionDefinition)o;
                                                break;
                                            case "CustomActionGroupDefinition":
                                                WSSXSDTypesFull.CustomActionGroupDefinition ex_cag = (WSSXSDTypesFull.CustomActionGroupDefinition)o;
                                                break;
                                            case "DocumentConverterDefinition":
                                                WSSXSDTypesFull.DocumentConverterDefinition ex_dcv_def = (WSSXSDTypesFull.DocumentConverterDefinition)o;
                                                FData.Elements.Add(new ElementInfo(o.GetType().Name, ex_dcv_def.Id, ex_dcv_def.Name));
                                                break;
                                            case "FeatureSiteTemplateAssociationDefinition":
                                                WSSXSDTypesFull.FeatureSiteTemplateAssociationDefinition ex_fsa_def = (WSSXSDTypesFull.FeatureSiteTemplateAssociationDefinition)o;
                                                break;
                                            case "SharedFieldDefinition":
                                                WSSXSDTypesFull.SharedFieldDefinition ex_sfl_def = (WSSXSDTypesFull.SharedFieldDefinition)o;
                                                FData.Elements.Add(new ElementInfo(o.GetType().Name, ex_sfl_def.ID, ex_sfl_def.Name));
                                                break;
                                            case "HideCustomActionDefinition":
                                                WSSXSDTypesFull.HideCustomActionDefinition ex_hdc_def = (WSSXSDTypesFull.HideCustomActionDefinition)o;
                                                break;
                                            case "ListInstanceDefinition":
                                                WSSXSDTypesFull.ListInstanceDefinition ex_li_def = (WSSXSDTypesFull.ListInstanceDefinition)o;
                                                break;
                                            case "ListTemplateDefinition":
                                                WSSXSDTypesFull.ListTemplateDefinition ex_lt_def = (WSSXSDTypesFull.ListTemplateDefinition)o;
                                                break;
                                            case "ModuleDefinition":
                                                WSSXSDTypesFull.ModuleDefinition ex_md_def = (WSSXSDTypesFull.ModuleDefinition)o;
                                                break;
                                            case "ReceiverDefinitionCollection":
                                                WSSXSDTypesFull.ReceiverDefinitionCollection ex_dr_def = (WSSXSDTypesFull.ReceiverDefinitionCollection)o;
                                                break;
                                            case "UserMigratorDefinition":
                                                WSSXSDTypesFull.UserMigratorDefinition ex_um_def = (WSSXSDTypesFull.UserMigratorDefinition)o;
                                                break;
                                            case "WorkflowDefinition":
                                                WSSXSDTypesFull.WorkflowDefinition ex_wf_def = (WSSXSDTypesFull.WorkflowDefinition)o;
                                                FData.Elements.Add(new ElementInfo(o.GetType().Name, ex_wf_def.Id, ex_wf_def.Name));
                                                break;
                                            default:
                                                break;
                                        }
                                    }
                                }
                                break;
                            case WSSXSDTypesFull.ItemsChoiceType.ElementFile:
                                // Among element files, only those whose Location ends in
                                // schema.xml (case-insensitive) are parsed; their list fields are
                                // recorded under the field's runtime type name.
                                if (f.ElementManifests.Items[i].Location.ToLower().EndsWith("schema.xml"))
                                {
                                    WSSXSDTypesFull.ListDefinition ListSchmDef = new WSSXSDTypesFull.ListDefinition();
                                    string schemaPath = Path.GetDirectoryName(fd.FeatureXMLPath);
                                    schemaPath += "\\" + f.ElementManifests.Items[i].Location;
                                    ListSchmDef = (WSSXSDTypesFull.ListDefinition)DeSerializeXML(schemaPath, ListSchmDef.GetType());
                                    if (ListSchmDef != null)
                                    {
                                        foreach (WSSXSDTypesFull.FieldDefinition fl in ListSchmDef.MetaData.Fields.Field)
                                        {
                                            FData.Elements.Add(new ElementInfo(fl.GetType().Name, fl.ID, fl.Name));
                                        }
                                    }
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }
                // The feature is added even when it recorded no elements, for example when its
                // element manifests fail to deserialize.
                _featureList.Add(FData);
            }
            SData.Features = _featureList;
            return SData;
        }

        [TestMethod]
        public void VerifyProjectFile()
        {
            if (IsProjectLoaded)
            {
            }
        }

        /// <summary>
        /// Validates every .xml file under the CabStructure folder against four schemas embedded in
        /// this assembly. Each file starts with _isWellFormed set to true, and problems reported by
        /// the handler or thrown while reading clear it. The assert runs after each file, so the
        /// test stops at the first file that fails.
        /// </summary>
        [TestMethod]
        public void VerifyXMLWellFormed()
        {
            
            _cabXmlPaths = Directory.GetFiles(_cabStructureFolderPath, "*.xml", SearchOption.AllDirectories);

            XmlReaderSettings settings = new XmlReaderSettings();
            // A null target namespace makes the schema set use the namespace declared inside each
            // schema.
            settings.Schemas.Add(null, XmlReader.Create(Assembly.GetExecutingAssembly().GetManifestResourceStream(@"BVTTests.WSSXSD.wss.xsd")));
            settings.Schemas.Add(null, XmlReader.Create(Assembly.GetExecutingAssembly().GetManifestResourceStream(@"BVTTests.WSSXSD.CamlView.xsd")));
            settings.Schemas.Add(null, XmlReader.Create(Assembly.GetExecutingAssembly().GetManifestResourceStream(@"BVTTests.WSSXSD.CamlQuery.xsd")));
            settings.Schemas.Add(null, XmlReader.Create(Assembly.GetExecutingAssembly().GetManifestResourceStream(@"BVTTests.WSSXSD.CoreDefinitions.xsd")));
            settings.ValidationType = ValidationType.Schema;
            // With a handler attached, schema warnings and errors go to the handler and reading
            // continues instead of throwing, so one file can report several problems.
            settings.ValidationEventHandler += new ValidationEventHandler(wssxsdSettings_ValidationEventHandler);

            foreach (string cx in _cabXmlPaths)
            {
                _isWellFormed = true;
                using (XmlReader reader = XmlReader.Create(cx, settings))
                {
                    // Reading to the end drives validation; malformed XML throws an XmlException,
                    // which is caught and recorded.
                    try
                    {
                        while (reader.Read()) ;
                    }
                    catch (Exception e)
                    {
                        _isWellFormed = false;
                        _AnyTestFailures = true;
                        _XmlWellFormedErrors.AppendLine("Exception while reading xml file, " + cx);
                        PrintInnerException(e, ref _XmlWellFormedErrors);
                    }
                }
                Assert.AreEqual(true, IsWellFormed, cx + " is not well formed");
            }
        }

        /// <summary>
        /// Warnings and errors alike mark the current file as failing and set the class failure
        /// flag. The message and stack trace go to _XmlWellFormedErrors, prefixed with the
        /// severity.
        /// </summary>
        void wssxsdSettings_ValidationEventHandler(object sender, ValidationEventArgs e)
        {
            if (e.Severity == XmlSeverityType.Warning)
            {
                _isWellFormed = false;
                _AnyTestFailures = true;
                _XmlWellFormedErrors.AppendLine("WARNING:" + e.Message + "\n" + e.Exception.StackTrace);
                return;
            }
            else if (e.Severity == XmlSeverityType.Error)
            {
                _isWellFormed = false;
                _AnyTestFailures = true;
                _XmlWellFormedErrors.AppendLine("ERROR:" + e.Message + "\n" + e.Exception.StackTrace);
                return;
            }
        }

        /// <summary>
        /// Writes the test context directories and the resolved paths to the test output; it
        /// asserts nothing.
        /// </summary>
        [TestMethod]
        public void PrintSomething()
        {
            Console.WriteLine("This is a test");
            Console.WriteLine(testContextInstance.TestDir);
            Console.WriteLine(testContextInstance.TestLogsDir);
            Console.WriteLine(testContextInstance.TestDeploymentDir);
            Console.WriteLine("CabStructurePath = " + _cabStructureFolderPath);
            Console.WriteLine("Output Folder= " + output_folder);
            Console.WriteLine("Project File = "+ proj_file_path);
        }
    }
}
