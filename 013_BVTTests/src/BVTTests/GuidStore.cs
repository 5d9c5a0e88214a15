// Stands in for the missing GuidStore types: the GuidStore is the list of every solution a build has
// verified (SolutionData with its features and their elements' IDs and names), kept as XML in version
// control (TFSGuidStoreAccessor); GuidStoreDataOperations runs VerifyGUIDs' checks over it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace BVTTests
{
    public class SolutionData
    {
        public SolutionData() { Features = new List<FeatureData>(); }

        public SolutionData(string solutionName, string solutionGuid, string cabFolderPath) : this()
        {
            SolutionName = solutionName;
            SolutionGUID = solutionGuid;
            CabFolderPath = cabFolderPath;
        }

        [XmlAttribute] public string SolutionName { get; set; }
        [XmlAttribute] public string SolutionGUID { get; set; }
        [XmlAttribute] public string CabFolderPath { get; set; }
        public List<FeatureData> Features { get; set; }

        /// <summary>Same name (ignoring case), GUID, folder, and features with the same elements in the same order.</summary>
        public bool IsEqualTo(SolutionData other)
        {
            return Key() == other.Key();
        }

        private string Key()
        {
            return SolutionName.ToLower() + "|" + GuidStoreDataOperations.NormalId(SolutionGUID) + "|" + CabFolderPath + "|" + string.Join(";", Features.Select(f =>
                f.Title + "," + GuidStoreDataOperations.NormalId(f.Id) + string.Concat(f.Elements.Select(e => "," + e.ElementType + ":" + GuidStoreDataOperations.NormalId(e.ID) + ":" + e.Name))));
        }
    }

    public class FeatureData
    {
        public FeatureData() { Elements = new List<ElementInfo>(); }

        public FeatureData(string title, string id) : this()
        {
            Title = title;
            Id = id;
        }

        [XmlAttribute] public string Title { get; set; }
        [XmlAttribute] public string Id { get; set; }
        public List<ElementInfo> Elements { get; set; }
    }

    public class ElementInfo
    {
        public ElementInfo() { }

        public ElementInfo(string elementType, string id, string name)
        {
            ElementType = elementType;
            ID = id;
            Name = name;
        }

        [XmlAttribute] public string ElementType { get; set; }
        [XmlAttribute] public string ID { get; set; }
        [XmlAttribute] public string Name { get; set; }
    }

    /// <summary>
    /// A GUID names one thing: a solution, a feature or an element. Only an element's GUID may recur,
    /// and only under the same name: a content type's FieldRef repeats the ID and name of the field it
    /// refers to, a field of the same solution or one of SharePoint's own. IDs that are not GUIDs
    /// (content type IDs) are left to the name checks. The store's entry with the current solution's
    /// name is that solution's earlier record and is not compared with it.
    /// </summary>
    public class GuidStoreDataOperations
    {
        private class GuidUse
        {
            public string Guid, Name, Owner;
            public bool IsElement;
        }

        private List<GuidUse> _current = new List<GuidUse>();
        private List<GuidUse> _store = new List<GuidUse>();

        internal static string NormalId(string id)
        {
            Guid g;
            return id == null ? "" : Guid.TryParse(id, out g) ? g.ToString() : id.ToLower();
        }

        private static bool SameName(string a, string b)
        {
            return (a ?? "").ToLower() == (b ?? "").ToLower();
        }

        private static IEnumerable<GuidUse> Uses(SolutionData s)
        {
            List<GuidUse> uses = new List<GuidUse> { new GuidUse { Guid = s.SolutionGUID, Name = s.SolutionName, Owner = "solution " + s.SolutionName } };
            foreach (FeatureData f in s.Features)
            {
                uses.Add(new GuidUse { Guid = f.Id, Name = f.Title, Owner = "feature " + f.Title + " of " + s.SolutionName });
                uses.AddRange(f.Elements.Select(e => new GuidUse { Guid = e.ID, Name = e.Name, IsElement = true, Owner = e.ElementType + " " + e.Name + " of " + s.SolutionName }));
            }
            Guid g;
            return uses.Where(u => u.Guid != null && Guid.TryParse(u.Guid, out g)).Select(u => { u.Guid = NormalId(u.Guid); return u; });
        }

        private static bool Clash(List<GuidUse> uses)
        {
            return uses.Count > 1 && (uses.Any(u => !u.IsElement) || uses.Select(u => (u.Name ?? "").ToLower()).Distinct().Count() > 1);
        }

        private static string Describe(List<GuidUse> uses)
        {
            return uses[0].Guid + " is used by " + string.Join("; ", uses.Select(u => u.Owner));
        }

        public void LoadCurrentSolutionGuids(SolutionData current)
        {
            _current = Uses(current).ToList();
        }

        public List<string> GetDuplicateGuidsInSolution()
        {
            return _current.GroupBy(u => u.Guid).Select(g => g.ToList()).Where(Clash).Select(Describe).ToList();
        }

        public void LoadGuidStoreGuids(List<SolutionData> store, SolutionData current)
        {
            _store = store.Where(s => !SameName(s.SolutionName, current.SolutionName)).SelectMany(Uses).ToList();
        }

        public List<string> GetAlreadyUsedinGuidStoreGuids()
        {
            return _current.GroupBy(u => u.Guid).Select(g => g.Concat(_store.Where(u => u.Guid == g.Key)).ToList())
                .Where(uses => uses.Any(u => _store.Contains(u)) && Clash(uses)).Select(Describe).ToList();
        }

        /// <summary>
        /// A name clash is another stored solution with the same name but a different GUID, a feature
        /// of another solution with the same title but a different ID, or an element of another
        /// solution of the same type and name but a different ID.
        /// </summary>
        public void GetDuplicateNames(SolutionData current, List<SolutionData> store, ref bool solutionIsDuplicate, ref List<string> duplicateFeatures, ref List<string> duplicateElements)
        {
            solutionIsDuplicate = store.Any(s => SameName(s.SolutionName, current.SolutionName) && NormalId(s.SolutionGUID) != NormalId(current.SolutionGUID));
            foreach (SolutionData other in store.Where(s => !SameName(s.SolutionName, current.SolutionName)))
            {
                foreach (FeatureData f in current.Features)
                {
                    if (other.Features.Any(o => SameName(o.Title, f.Title) && NormalId(o.Id) != NormalId(f.Id)))
                        duplicateFeatures.Add(f.Title + " (also in " + other.SolutionName + ")");
                    foreach (ElementInfo e in f.Elements.Where(e => other.Features.SelectMany(o => o.Elements).Any(o => o.ElementType == e.ElementType && SameName(o.Name, e.Name) && NormalId(o.ID) != NormalId(e.ID))))
                        duplicateElements.Add(e.ElementType + " " + e.Name + " (also in " + other.SolutionName + ")");
                }
            }
        }
    }
}
