/*
 * Marker attribute with no members for classes, structs and enums.
 */
using System;

namespace Lorsalia.Utilities.Generic {
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum)]
  public class NeedsTranslationAttribute : Attribute {
    public NeedsTranslationAttribute()
      : base() {
    }
  }
}
