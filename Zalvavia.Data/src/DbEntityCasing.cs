/*
 * Declares three casing options for entities: None, Upper and Lower.
 */
using System.Data.Common;

using Zalvavia.Data.Logging;
using Zalvavia.Data.Providers;
using Zalvavia.Data.Schema;

namespace Zalvavia.Data
{
  public enum DbEntityCasing
  {
    None, Upper, Lower
  }
}
