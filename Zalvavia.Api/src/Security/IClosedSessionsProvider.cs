/*
 * Declares an asynchronous source of identifiers for sessions that are closed.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Zalvavia.Api.Security;

public interface IClosedSessionsProvider
{
    Task<IEnumerable<string>> GetClosedSessionIdsAsync();
}
