// Stands in for the rest of the xsd.exe output of SharePoint's wss.xsd, which the repo lacks (only
// WSSObjectModelTypeDefinitions.cs, a fragment, is here): the manifest.xml, feature.xml,
// elements.xml and schema.xml types the tests read, with only the members they use. The manifest's
// lists, which the tests walk without a null check, start empty, so a manifest without one reads as
// "none" (XmlSerializer leaves an absent list alone but sets an unwrapped array with no items to null).
using System.Xml.Serialization;

namespace WSSXSDTypesFull
{
    /// <summary>
    /// XmlRoot fixes the element name and namespace a manifest must start with; XmlSerializer
    /// rejects a document whose root differs with an InvalidOperationException.
    /// </summary>
    [XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/")]
    [XmlRoot("Solution", Namespace = "http://schemas.microsoft.com/sharepoint/")]
    public class Solution
    {
        /// <summary>
        /// An unnamed XmlAttribute takes the field's name with its case, so this reads the
        /// SolutionId attribute and stays null when the attribute is absent.
        /// </summary>
        [XmlAttribute] public string SolutionId;
        /// <summary>
        /// Each XmlArrayItem array is a wrapper element named after the field, with repeated items
        /// inside: a FeatureManifests element holding two FeatureManifest elements gives two
        /// entries, each with its Location attribute.
        /// </summary>
        [XmlArrayItem("FeatureManifest")] public FeatureManifestReference[] FeatureManifests = new FeatureManifestReference[0];
        [XmlArrayItem("Assembly")] public AssemblyFileReference[] Assemblies = new AssemblyFileReference[0];
        [XmlArrayItem("TemplateFile")] public TemplateFileReference[] TemplateFiles = new TemplateFileReference[0];
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/")]
    public class FeatureManifestReference { [XmlAttribute] public string Location; }

    [XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/")]
    public class AssemblyFileReference
    {
        [XmlAttribute] public string Location;
        /// <summary>
        /// Unlike the three arrays of Solution, this one has no initializer, so an assembly without
        /// a SafeControls wrapper leaves it null.
        /// </summary>
        [XmlArrayItem("SafeControl")] public SafeControlDefinition[] SafeControls;
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/")]
    public class SafeControlDefinition { [XmlAttribute] public string Namespace; }

    [XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/")]
    public class TemplateFileReference { [XmlAttribute] public string Location; }

    /// <summary>
    /// The manifest only points to feature files through FeatureManifestReference.Location; this
    /// type is the root for reading such a file.
    /// </summary>
    [XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/")]
    [XmlRoot("Feature", Namespace = "http://schemas.microsoft.com/sharepoint/")]
    public class FeatureDefinition
    {
        /// <summary>
        /// These attributes are named Id and Title, while ContentTypeDefinition below uses ID;
        /// names match case-sensitively, so an ID attribute on a Feature would leave Id null.
        /// </summary>
        [XmlAttribute] public string Id;
        [XmlAttribute] public string Title;
        [XmlAttribute] public string ReceiverAssembly;
        [XmlAttribute] public string ReceiverClass;
        /// <summary>
        /// Null when the feature has no ElementManifests element.
        /// </summary>
        public ElementManifestReferences ElementManifests;
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/")]
    public class ElementManifestReferences
    {
        /// <summary>
        /// Both element names map to the same type, so Items alone cannot tell them apart;
        /// XmlChoiceIdentifier makes the serializer fill ItemsElementName in step, so
        /// ItemsElementName[i] says whether Items[i] came from an ElementManifest or an
        /// ElementFile, both keeping only Location.
        /// </summary>
        [XmlElement("ElementManifest", typeof(ElementManifestReference))]
        [XmlElement("ElementFile", typeof(ElementManifestReference))]
        [XmlChoiceIdentifier("ItemsElementName")]
        public ElementManifestReference[] Items;
        [XmlIgnore] public ItemsChoiceType[] ItemsElementName;
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/")]
    public class ElementManifestReference { [XmlAttribute] public string Location; }

    /// <summary>
    /// The member names must equal the element names, since the choice identifier pairs them by
    /// name; IncludeInSchema = false keeps the enum out of any generated schema.
    /// </summary>
    [XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/", IncludeInSchema = false)]
    public enum ItemsChoiceType { ElementFile, ElementManifest }

    [XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/")]
    [XmlRoot("Elements", Namespace = "http://schemas.microsoft.com/sharepoint/")]
    public class ElementDefinitionCollection
    {
        /// <summary>
        /// Each listed element name maps to one type, so Items holds the elements as objects in
        /// document order, and a reader tells them apart by type test or cast; XmlSerializer skips
        /// elements not listed here as unknown.
        /// </summary>
        [XmlElement("ContentType", typeof(ContentTypeDefinition))]
        [XmlElement("ContentTypeBinding", typeof(ContentTypeBindingDefinition))]
        [XmlElement("Control", typeof(DelegateControlDefinition))]
        [XmlElement("CustomAction", typeof(CustomActionDefinition))]
        [XmlElement("CustomActionGroup", typeof(CustomActionGroupDefinition))]
        [XmlElement("DocumentConverter", typeof(DocumentConverterDefinition))]
        [XmlElement("FeatureSiteTemplateAssociation", typeof(FeatureSiteTemplateAssociationDefinition))]
        [XmlElement("Field", typeof(SharedFieldDefinition))]
        [XmlElement("HideCustomAction", typeof(HideCustomActionDefinition))]
        [XmlElement("ListInstance", typeof(ListInstanceDefinition))]
        [XmlElement("ListTemplate", typeof(ListTemplateDefinition))]
        [XmlElement("Module", typeof(ModuleDefinition))]
        [XmlElement("Receivers", typeof(ReceiverDefinitionCollection))]
        [XmlElement("UserMigrator", typeof(UserMigratorDefinition))]
        [XmlElement("Workflow", typeof(WorkflowDefinition))]
        public object[] Items;
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/")]
    public class ContentTypeDefinition
    {
        [XmlAttribute] public string ID;
        [XmlAttribute] public string Name;
        public ContentTypeFieldRefs FieldRefs;
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/")]
    public class ContentTypeFieldRefs
    {
        /// <summary>
        /// Same pairing as ElementManifestReferences: ItemsElementName[i] marks Items[i] as a
        /// FieldRef or a RemoveFieldRef, and both keep only ID and Name.
        /// </summary>
        [XmlElement("FieldRef", typeof(CTFieldRefDefinition))]
        [XmlElement("RemoveFieldRef", typeof(CTFieldRefDefinition))]
        [XmlChoiceIdentifier("ItemsElementName")]
        public CTFieldRefDefinition[] Items;
        [XmlIgnore] public ItemsChoiceType1[] ItemsElementName;
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/", IncludeInSchema = false)]
    public enum ItemsChoiceType1 { FieldRef, RemoveFieldRef }

    [XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/")]
    public class CTFieldRefDefinition
    {
        [XmlAttribute] public string ID;
        [XmlAttribute] public string Name;
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/")]
    public class DocumentConverterDefinition
    {
        [XmlAttribute] public string Id;
        [XmlAttribute] public string Name;
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/")]
    public class WorkflowDefinition
    {
        [XmlAttribute] public string Id;
        [XmlAttribute] public string Name;
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/")]
    public class ModuleDefinition
    {
        [XmlAttribute] public string Path;
        /// <summary>
        /// Unwrapped: File elements sit directly inside Module, each becoming one FileDefinition
        /// with its Url and Path attributes.
        /// </summary>
        [XmlElement("File")] public FileDefinition[] File;
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/")]
    public class FileDefinition
    {
        [XmlAttribute] public string Url;
        [XmlAttribute] public string Path;
    }

    /// <summary>
    /// Root of a list's schema.xml; its fields are reached as MetaData.Fields.Field, and any link
    /// of that chain is null when its element is absent.
    /// </summary>
    [XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/")]
    [XmlRoot("List", Namespace = "http://schemas.microsoft.com/sharepoint/")]
    public class ListDefinition { public ListMetaDataDefinition MetaData; }

    [XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/")]
    public class ListMetaDataDefinition { public ListFieldDefinitions Fields; }

    /// <summary>
    /// Field elements sit directly in Fields with no further wrapper.
    /// </summary>
    [XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/")]
    public class ListFieldDefinitions { [XmlElement("Field")] public FieldDefinition[] Field; }

    [XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/")]
    public partial class FieldDefinition
    {
        [XmlAttribute] public string ID;
        [XmlAttribute] public string Name;
    }

    // Element kinds the tests only cast to: no members used.
    [XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/")] public class ContentTypeBindingDefinition { }
    /// <summary>
    /// A type without members still lets XmlSerializer create an object for its element, so the
    /// element's kind can be tested; its attributes and children are not kept.
    /// </summary>
    [XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/")] public class DelegateControlDefinition { }
    [XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/")] public class CustomActionDefinition { }
    [XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/")] public class CustomActionGroupDefinition { }
    [XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/")] public class FeatureSiteTemplateAssociationDefinition { }
    [XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/")] public class HideCustomActionDefinition { }
    [XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/")] public class ListInstanceDefinition { }
    [XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/")] public class ListTemplateDefinition { }
    [XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/")] public class ReceiverDefinitionCollection { }
    [XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/")] public class UserMigratorDefinition { }

    // Types WSSObjectModelTypeDefinitions.cs names but nothing here reads (CAML view rendering):
    // declared so that fragment compiles.
    public class FieldRefDefinition { }
    /// <summary>
    /// These hold no data; only their names and base classes are declared.
    /// </summary>
    public class CaseDefinition : CamlViewElement { }
    public class ForEachElement : CamlViewElement { }
    public class ScriptQuoteDefinition : CamlViewElement { }
    public class IfNewDefinition : CamlViewElement { }
    public class ToolbarDefinition : CamlViewRoot { }
    public class SetVarDefinition : CamlViewElement { }
    public class GetVarDefinition : HtmlRenderingElement { }
    public class LimitDefinition : HtmlRenderingElement { }
    public class ListPropertyDefinition : HtmlRenderingElement { }
    public class FilterLinkDefinition : HtmlRenderingElement { }
    public class UrlBaseNameDefinition { }
    public class HttpHostDefinition { }
    public class IfEqualDefinition { }
    public class IfHasRightsDefinition { }
    public class IfNegDefinition { }
    public class IfSubStringDefinition { }
    public class SwitchDefinition { }
    public class SelectOptionsDefinition { }
    public class ServerPropertyDefinition { }
    public class ThreadStampDefinition { }
    public class URLDefinition { }
    /// <summary>
    /// An empty enum still compiles as a type; its only value is the default zero.
    /// </summary>
    public enum ItemsChoiceType4 { }
    public enum TRUEFALSE { }
    public enum CounterType { }
}
