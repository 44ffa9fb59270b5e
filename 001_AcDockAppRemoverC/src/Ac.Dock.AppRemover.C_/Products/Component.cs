/*
 * Holds a package's components for XML serialization; each component keeps its major version in
 * Definition and its minor and build versions beside it.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Ac.Products
{
  public class Components : List<Component>
  {
    public Component GetComponent(string id)
    {
      // Returns the first component with an equal Id, or null when none matches.
      return Find(x => x.Id == id);
    }
  }

  /// <summary>
  /// Component of a package, one app
  /// </summary>
  public class Component
  {
    [XmlAttribute]
    public string Id;

    public string DisplayName;

    public ComponentDefinition Definition = new ComponentDefinition();

    public int VersionMinor;

    public int VersionBuild;

    public List<Parameter> Parameters = new List<Parameter>();
  }

  public class ComponentDefinition
  {
    public int VersionMajor;
  }
}
