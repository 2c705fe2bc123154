using System;
using System.Collections.Generic;

namespace Evnonex
{
  /// <summary>
  /// Keys compare by exact character codes, with no culture or case rules.
  /// </summary>
  public class OrdinalCompareDictionary<V> : Dictionary<String, V>
  {
    public OrdinalCompareDictionary() : base(StringComparer.Ordinal) {}
  }
}
