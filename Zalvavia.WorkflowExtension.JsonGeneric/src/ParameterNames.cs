/*
 * Defines the parameter names that the escape action reads and also lists in its Parameters set.
 */
using System;

namespace Zalvavia.Workflow.Extension.JsonGeneric
{
    public static class ParameterNames
    {
        //Format: VAR_NAME = \"VALUE_NAME\"
        public const String JsonString = "json_string";
        public const String SaveValueToVariable = "save_value_to_variable";
    }
}
