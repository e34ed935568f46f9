/*
 * Holds the fixed GUID that identifies each Office Documents workflow action, and each action
 * class exposes its entry as a string through its Id property. The values are parsed once, when
 * the static class is first used, and do not change at run time.
 */
using System;

namespace Zalvavia.Workflow.Extension.OfficeDocuments
{
    /// <summary>
    /// Defines action IDs of the Office Documents extension.
    /// </summary>
    public static class ActionIds
    {
        /// <summary>
        /// Guid.ToString() with no format gives the lowercase, hyphenated form without braces, so
        /// an Id such as AddImageAction.Id does not match the braced literal character for
        /// character; compare the values as Guid or in that string form. If a literal here failed
        /// to parse, the first use of this class would throw a TypeInitializationException.
        /// </summary>
        public static readonly Guid AddImage = Guid.Parse("{F516ABFA-83AC-40CA-A540-F0EDAF8A37DB}");
        public static readonly Guid AddSetCellSegment = Guid.Parse("{BEB6603C-8D57-49F5-BEEC-03EDBBB959AF}");
        public static readonly Guid AddWorksheet = Guid.Parse("{0455C5F9-9E77-4A4D-98AC-9DAA9D986FA5}");
        public static readonly Guid AutomaticExcelCleanup = Guid.Parse("{F48581E9-182D-448D-84DF-FD5C33773267}");
        public static readonly Guid AutomaticWordCleanup = Guid.Parse("{C2F16EA0-8ED7-4EAD-A159-A0A580237759}");
        public static readonly Guid CloseExcelDocument = Guid.Parse("{BB4FE381-93DC-4952-98F7-C708809C01C1}");
        public static readonly Guid CloseWordDocument = Guid.Parse("{92A1A331-B916-4D0B-AC57-268D826CD80B}");
        public static readonly Guid ExcelToXml = Guid.Parse("{E4A87A7C-D1FE-43DC-8F88-108BCFB9C9AF}");
        public static readonly Guid GetCellContent = Guid.Parse("{F22CEB2F-D91D-4C35-A17B-A379C7DDCE01}");
        public static readonly Guid GetCellFontStyle = Guid.Parse("{EBED4897-B6AE-4E3C-A114-0E360849CFAE}");
        public static readonly Guid GetCellStyle = Guid.Parse("{B9F6A92D-649B-43D9-8015-29A8DB22BF7A}");
        public static readonly Guid GetNextParagraph = Guid.Parse("{B72A79EA-8E23-4336-8E17-A0D4B186D5A3}");
        public static readonly Guid MergeCells = Guid.Parse("{9027D8EC-BA16-4102-B1C5-DE116837796C}");
        public static readonly Guid OpenExcelDocument = Guid.Parse("{800F787D-04CC-4DA3-8A92-325229140BCE}");
        public static readonly Guid OpenWordDocument = Guid.Parse("{B1C3059E-8BD7-417C-97F2-6A55FBA49E51}");
        public static readonly Guid RemoveImage = Guid.Parse("{1CF59BFC-6FB8-4FA4-9095-DF87B27BEE15}");
        public static readonly Guid RemoveWorksheet = Guid.Parse("{6CCAB1A5-878C-47E0-ABDD-98B24DC6F37B}");
        public static readonly Guid SaveDocument = Guid.Parse("{E9CE0FE3-314C-4114-8925-FA9B76295456}");
        public static readonly Guid SerializeToText = Guid.Parse("{DA17EB47-7A5C-4B3A-940A-F1C44088808F}");
        public static readonly Guid SetCellContent = Guid.Parse("{9B19BDA4-4A8F-4576-80CF-B64DA48F2C65}");
        public static readonly Guid SetCellStyle = Guid.Parse("{FE838F26-6F94-4D30-99D7-0DE7A4636B40}");
    }
}
