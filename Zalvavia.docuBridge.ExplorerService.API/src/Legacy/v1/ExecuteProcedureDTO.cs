/*
 * Request to run a named procedure on a set of object ids, with named parameters plus password and
 * reason text.
 */
using System.Collections.Generic;

namespace Zalvavia.docuBridge.ExplorerService.API.Legacy.v1
{
    public class ExecuteProcedureDTO
    {
        public string[] ObjectIDs { get; set; }

        public string ProcedureName { get; set; }

        public Dictionary<string, object> ExecutionParameters { get; set; }

        public string Password { get; set; }

        public string Reason { get; set; }
    }
}
