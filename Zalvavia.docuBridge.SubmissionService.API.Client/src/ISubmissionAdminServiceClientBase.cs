using Zalvavia.docuBridge.ExplorerService.API.Legacy.v1;
using Zalvavia.docuBridge.SubmissionService.API.Legacy.v1;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Zalvavia.docuBridge.SubmissionService.API.Client.Legacy.v1
{
    [GeneratedCode("NSwag", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public interface ISubmissionAdminServiceClientBase
    {
        Task<IEnumerable<SubmissionFormatDTO>> GetAllSubmissionFormatsAsync();

        IEnumerable<SubmissionFormatDTO> GetAllSubmissionFormats();

        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        /// <returns>OK</returns>
        Task<IEnumerable<SubmissionFormatDTO>> GetAllSubmissionFormatsAsync(CancellationToken cancellationToken);

        /// <exception cref="ApiException">A server side error occurred.</exception>
        Task<IEnumerable<AttributeTypeDTO>> GetAllNodeAttributeTypesAsync();

        /// <exception cref="ApiException">A server side error occurred.</exception>
        IEnumerable<AttributeTypeDTO> GetAllNodeAttributeTypes();

        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        Task<IEnumerable<AttributeTypeDTO>> GetAllNodeAttributeTypesAsync(CancellationToken cancellationToken);
    }
}
