using System.Collections.Generic;

namespace Ac.Products
{
  /// <summary>
  /// List of component ids
  /// </summary>
  public class ComponentIds : List<string>
  {
    public override string ToString()
    {
      return string.Join(",", this);
    }
  }
}
