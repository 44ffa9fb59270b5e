using System.Collections.Generic;
using System.Xml.Serialization;

namespace Ac.Products
{
  /// <summary>
  /// Package file of an installed product: its parameters and components
  /// </summary>
  public class Package
  {
    [XmlIgnore]
    static public string FileName = "Ac.Products.Package.xml";

    public List<Parameter> Parameters = new List<Parameter>();

    public Components Components = new Components();

    [XmlIgnore]
    public string LoadedFromFile;
  }

  public class Parameter
  {
    [XmlAttribute]
    public string Key;

    [XmlAttribute]
    public string Value;
  }
}
