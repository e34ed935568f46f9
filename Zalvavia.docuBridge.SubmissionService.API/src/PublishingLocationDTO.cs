/*
 * Publishing pools, each with a path, type, execute permission and allowed application folder
 * level range. Also a location inside a pool, and a request for import locations by relative path
 * that can be limited to named pools.
 */
namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    public class PoolDTO
    {
        public string Name { get; set; }

        public string Path { get; set; }

        /// <summary>
        /// The minimum and maximum folder levels are not checked against each other here.
        /// </summary>
        public int MinApplicationFolderLevel { get; set; }

        public int MaxApplicationFolderLevel { get; set; }

        public PoolTypeDto Type { get; set; }

        public bool AllowExecute { get; set; }

        public string DisplayName { get; set; }
    }

    public class LocationDTO
    {
        public string PoolName { get; set; }

        public string RelativePath { get; set; }
    }

    public class GetImportLocationsRequestDTO
    {
        public string[] RelativePaths { get; set; }

        public string[] DelimitToPools { get; set; }
    }
}
