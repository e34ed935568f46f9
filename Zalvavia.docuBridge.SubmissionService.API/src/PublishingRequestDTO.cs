/*
 * Request to publish a container's sequence into a pool under an application name and format, with
 * an optional sequence to compare against. Also the license status result returned with a possible
 * error message.
 */
namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    public class PublishRequestDTO
    {
        public string PoolName { get; set; }

        public string ApplicationName { get; set; }

        public string ContainerId { get; set; }

        /// <summary>
        /// Sequence and CompareToSequence are int arrays, not single numbers.
        /// </summary>
        public int[] Sequence { get; set; }

        public int[] CompareToSequence { get; set; }

        public PublishingFormatDTO Format { get; set; }
    }

    public class PublishingLicenseResultDTO
    {
        public PublishingLicenseStatusDTO Status { get; set; }

        public string ErrorMessage { get; set; }
    }
}
