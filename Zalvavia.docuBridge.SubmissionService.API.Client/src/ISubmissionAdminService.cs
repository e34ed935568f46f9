/*
 * Declares paired blocking and task-based calls that return every submission format and every node
 * attribute type, with the attribute types taken from the ExplorerService legacy DTO namespace
 * rather than the SubmissionService one.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Zalvavia.docuBridge.SubmissionService.API.Client.Legacy.v1
{
    public interface ISubmissionAdminService
    {
        #region Submission Format Management

        IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.SubmissionFormatDTO> GetAllSubmissionFormats();
        IEnumerable<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.AttributeTypeDTO> GetAllNodeAttributeTypes();

        #endregion

        #region Async Methods

        /// <summary>
        /// Task-based counterparts of the two calls above; neither accepts a cancellation token.
        /// </summary>
        Task<IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.SubmissionFormatDTO>> GetAllSubmissionFormatsAsync();
        Task<IEnumerable<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.AttributeTypeDTO>> GetAllNodeAttributeTypesAsync();

        #endregion
    }
}
