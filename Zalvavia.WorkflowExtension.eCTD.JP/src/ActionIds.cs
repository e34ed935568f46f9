/*
 * Holds fixed Guid identifiers for the JP eCTD actions. CheckFileExistence_HREFAction reports the
 * string form of CheckFileExistence_HREF as its Id, so changing a value changes that action's
 * identity.
 */
using System;

namespace Zalvavia.Workflow.Extension.eCTD.JP
{
    public static class ActionIds
    {
        /// <summary>
        /// Read by CheckFileExistence_HREFAction.Id through ToString.
        /// </summary>
        public static readonly Guid CheckFileExistence_HREF = new Guid("{2A8DB0BB-BA31-4366-9357-41D86A4A5F25}");
        public static readonly Guid CheckJP_M1_and_ICH = new Guid("{9FAAFB8F-B975-4C6E-A8DE-4027B5AF10E7}");
        public static readonly Guid LeafCheck_ChecksumValue_SingleFile = new Guid("{A7FEB4DC-534A-4E4F-AFEF-E76F49B03027}");
        public static readonly Guid LeafCheck_ModFileExistence = new Guid("{2DF8C4DF-7409-4E8A-98AC-6EAD502071CB}");
        public static readonly Guid LeafCheck_ModFileProperties = new Guid("{F8EBCF48-CBC8-49C9-8C06-A014428B31FE}");
        public static readonly Guid LeafCheck_PathLength = new Guid("{EB9300ED-000D-4970-AE71-35CB81F992E8}");
    }
}
