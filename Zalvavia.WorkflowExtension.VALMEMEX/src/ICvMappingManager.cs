/*
 * Declares a component that builds a CvFileList from one or more CV folder paths and exposes that
 * result as CvLookup.
 */
using System.Collections.Generic;

namespace Zalvavia.Workflow.Extension.VALMEMEX
{
    public interface ICvMappingManager
    {
        CvFileList CvLookup { get; }

        CvFileList InitializeCvMappingXml(IEnumerable<string> cvFolderPaths, bool skipCvXmlCreation, bool skipCacheCreation, string reportPath, bool includeCvItemsWithEmptyStatus);
    }
}
