using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Zalvavia.docuBridge.ExplorerService.API.Legacy.v1;
using Zalvavia.docuBridge.SubmissionService.API.Legacy.v1;

namespace Zalvavia.docuBridge.SubmissionService.API.Client.Legacy.v1
{
    /// <summary>
    /// Submission service administration. Routes: POST {BaseAddress}/SubmissionAdmin/{Operation} with the named arguments as a JSON
    /// object (see ApiClientBase), e.g. POST .../SubmissionAdmin/GetAllSubmissionFormats with {}.
    /// </summary>
    public class SubmissionAdminServiceClientBase : ApiClientBase, ISubmissionAdminServiceClientBase
    {
        /// <summary>
        /// "SubmissionAdmin" is the route segment for every call below, so changing it changes
        /// every URL this client posts to.
        /// </summary>
        public SubmissionAdminServiceClientBase(HttpClient httpClient) : base(httpClient, "SubmissionAdmin")
        {
        }

        /// <summary>
        /// Each operation comes in a task form, a blocking form and a cancellable form. All three
        /// must use the same operation name string, which becomes the last part of the route.
        /// </summary>
        public Task<IEnumerable<SubmissionFormatDTO>> GetAllSubmissionFormatsAsync() => CallAsync<IEnumerable<SubmissionFormatDTO>>("GetAllSubmissionFormats", new { });
        public IEnumerable<SubmissionFormatDTO> GetAllSubmissionFormats() => Call<IEnumerable<SubmissionFormatDTO>>("GetAllSubmissionFormats", new { });
        public Task<IEnumerable<SubmissionFormatDTO>> GetAllSubmissionFormatsAsync(CancellationToken cancellationToken) => CallAsync<IEnumerable<SubmissionFormatDTO>>("GetAllSubmissionFormats", new { }, cancellationToken);
        public Task<IEnumerable<AttributeTypeDTO>> GetAllNodeAttributeTypesAsync() => CallAsync<IEnumerable<AttributeTypeDTO>>("GetAllNodeAttributeTypes", new { });
        public IEnumerable<AttributeTypeDTO> GetAllNodeAttributeTypes() => Call<IEnumerable<AttributeTypeDTO>>("GetAllNodeAttributeTypes", new { });
        public Task<IEnumerable<AttributeTypeDTO>> GetAllNodeAttributeTypesAsync(CancellationToken cancellationToken) => CallAsync<IEnumerable<AttributeTypeDTO>>("GetAllNodeAttributeTypes", new { }, cancellationToken);
    }
}
