/*
 * Declares the three internal relationship kinds: child, parent and many.
 */
namespace Zalvavia.Data.ORMapper.Internals
{
  internal enum Relationship
  {
    Child,
    Parent,
    Many
  }
}
