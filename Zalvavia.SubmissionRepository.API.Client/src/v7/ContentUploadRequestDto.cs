namespace Zalvavia.SubmissionRepository.API.Client.v7
{
    /// <summary>
    /// Content and its meta data to upload.
    /// </summary>
    public class ContentUploadRequestDto
    {
    }
}
