/*
 * Exposes a read-only TranslatableMessage for types that carry one.
 */
namespace Lorsalia.Utilities.Generic
{
  public interface ISupportsTranslatableMessage
    {
    TranslatableMessage TranslatableMessage { get; }
    }
}
