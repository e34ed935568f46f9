using System.Collections.Generic;
using Zalvavia.docuBridge.SubmissionService.API.Legacy.v1;

namespace Zalvavia.docuBridge.SubmissionService.API.Client.Legacy.v1
{
    /// <summary>
    /// Work on a submission container through a snapshot handle: open it with Use, work in views,
    /// save, and Discard the handle.
    /// </summary>
    public interface ISubmissionService
    {
        string Use(string containerId);

        void Discard(string snapshotId);

        ViewDTO CreateView(string snapshotId, string partId, ViewDescriptorDTO descriptor, int? viewId = null);

        void SaveChanges(string snapshotId);

        ItemResultDTO FindItems(int viewId, FindItemCriteriaDTO criteria);

        AutoAssignResultDTO AutoAssignObject(string snapshotId, int generation, string objectId, AutoAssignOperation op, string targetBranchId = null, Dictionary<string, object> parameters = null);
    }
}
