/*
 * Attribute for any target. Its Required flag is null when no argument is given; otherwise it
 * holds the true or false that was passed.
 */
using System;

namespace Lorsalia.Utilities.Generic {
  [AttributeUsage(AttributeTargets.All)]
  public class RequiresBackwardCompatibility : Attribute {
    public RequiresBackwardCompatibility() {
      this.Required = null;
    }
    public RequiresBackwardCompatibility(bool required) {
      this.Required = required;
    }
    public bool? Required { get; set; }
  }
}
