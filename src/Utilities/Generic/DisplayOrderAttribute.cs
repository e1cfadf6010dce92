/*
 * Field attribute that holds a display order. HIDE_IF_UNUSED equals int.MaxValue, the largest
 * possible order value.
 */
using System;

namespace Lorsalia.Utilities.Generic {
  [AttributeUsage(AttributeTargets.Field)]
  public class DisplayOrderAttribute : Attribute {
    public DisplayOrderAttribute(int order) {
      this.Order = order;
    }
    public const int HIDE_IF_UNUSED = int.MaxValue;
    public int? Order { get; set; }
  }
}
