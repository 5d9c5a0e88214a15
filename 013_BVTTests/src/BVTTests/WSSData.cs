// Stands in for the missing holders of a loaded feature.xml and elements.xml: each keeps the
// deserialized file together with the path of the feature.xml it belongs to, which the tests use to
// find element and module files relative to the feature's folder.
namespace BVTTests
{
    public class WSSFeatureData
    {
        public WSSFeatureData(WSSXSDTypesFull.FeatureDefinition featureXmlData, string featureXmlPath)
        {
            FeatureXMLData = featureXmlData;
            FeatureXMLPath = featureXmlPath;
        }

        public WSSXSDTypesFull.FeatureDefinition FeatureXMLData { get; set; }
        public string FeatureXMLPath { get; set; }
    }

    public class WSSElementData
    {
        public WSSElementData(string featureXmlPath, WSSXSDTypesFull.ElementDefinitionCollection elementDefnCollection)
        {
            FeatureXMLPath = featureXmlPath;
            ElementDefnCollection = elementDefnCollection;
        }

        public string FeatureXMLPath { get; set; }
        public WSSXSDTypesFull.ElementDefinitionCollection ElementDefnCollection { get; set; }
    }
}
