/*
 * One offered update. The nullable members may be absent from the received data, and
 * ImportantSections carry typed text blocks.
 */
namespace Zalvavia.eValidator.SharedLib.Models
{
    public class AvailableUpdateDto
    {
        public string Version { get; set; }
        public string DownloadUrl { get; set; }
        public string? ReleaseNotesUrl { get; set; }
        public bool? Recommended { get; set; }
        public AvailableUpdateImportantSectionDto[]? ImportantSections { get; set; }
    }
}
