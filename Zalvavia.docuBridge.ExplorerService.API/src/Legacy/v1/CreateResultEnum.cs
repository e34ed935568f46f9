/*
 * Creation result kinds, exposed to data-contract serialization under the contract name
 * CreateResult.
 */
using System.Runtime.Serialization;

namespace Zalvavia.docuBridge.ExplorerService.API.Legacy.v1
{

    [DataContract(Name="CreateResult")]
    public enum CreateResultEnum
    {
        [EnumMember] Document = 0,
        [EnumMember] Version,
        [EnumMember] Object
    }
}
