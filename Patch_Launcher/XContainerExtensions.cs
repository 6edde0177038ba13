namespace Patch_Launcher {
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Xml.Linq;

  public static class XContainerExtensions {
    // Elements whose local name equals name under the given comparison.
    public static IEnumerable<XElement> Descendants(this XContainer container, string name, StringComparison comparison) {
      return container.Descendants().Where(element => String.Equals(element.Name.LocalName, name, comparison));
    }
  }
}
