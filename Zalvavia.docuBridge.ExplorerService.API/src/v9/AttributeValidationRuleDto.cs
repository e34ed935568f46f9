/*
 * Pairs a regular expression pattern, kept as a string, with a message for that pattern.
 */
using System;
using Zalvavia.docuBridge.ExplorerService.API.v9;
using Zalvavia.docuBridge.ExplorerService.API.v9.Security;
using Zalvavia.docuBridge.ExplorerService.API.v9.Report;
using Zalvavia.docuBridge.ExplorerService.API.v9.FileRepository;
using Zalvavia.docuBridge.ExplorerService.API.v9.Content;
namespace Zalvavia.docuBridge.ExplorerService.API.v9
{
    public partial class AttributeValidationRuleDto 
    {
        /// <summary>
        /// Kept as plain text; nothing here compiles or checks the pattern.
        /// </summary>
        public System.String Regex{ get; set;}

        public System.String Message{ get; set;}
    }
}
