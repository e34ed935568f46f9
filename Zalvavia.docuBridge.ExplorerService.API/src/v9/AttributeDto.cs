/*
 * Carries one attribute of a form or view: its key, display texts, value type, current value,
 * dictionary lookup, UI flags, and the validation rules and errors that go with it.
 */
using System;
using Zalvavia.docuBridge.ExplorerService.API.v9;
using Zalvavia.docuBridge.ExplorerService.API.v9.Security;
using Zalvavia.docuBridge.ExplorerService.API.v9.Report;
using Zalvavia.docuBridge.ExplorerService.API.v9.FileRepository;
using Zalvavia.docuBridge.ExplorerService.API.v9.Content;
namespace Zalvavia.docuBridge.ExplorerService.API.v9
{
    public partial class AttributeDto 
    {
        public System.String Key{ get; set;}

        public System.String Title{ get; set;}

        public System.String HelpText{ get; set;}

        public AttributeValueTypeDto Type{ get; set;}

        /// <summary>
        /// Typed as object, so the runtime type of the value depends on what was assigned or
        /// deserialized; Type describes the kind of value it is meant to hold.
        /// </summary>
        public System.Object Value{ get; set;}

        public System.String DictionaryKey{ get; set;}

        public System.String DictionaryUrl{ get; set;}

        public System.Boolean IsKeyValuePair{ get; set;}

        public System.Boolean ManualEntry{ get; set;}

        public System.Boolean IsReadOnly{ get; set;}

        public System.Boolean IsMandatory{ get; set;}

        public System.Boolean IsMultiValue{ get; set;}

        public System.Boolean RequiresServerSideUpdate{ get; set;}

        public AttributeValidationRuleDto[] ValidationRules{ get; set;}

        public System.Boolean IsModified{ get; set;}

        public AttributeValidationErrorDto[] Errors{ get; set;}

        /// <summary>
        /// Defaults to true, so an attribute is shown unless something sets it to false.
        /// </summary>
        public System.Boolean IsVisible{ get; set;} = true;
    }
}
