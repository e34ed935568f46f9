/*
 * Holds the fixed GUID that identifies each PDF workflow action. An action class reports its
 * identity by returning the matching field's `ToString()` from its `Id` property, as the two NeeS
 * check actions do. The value is the GUID in the default "D" format: 32 lowercase hex digits with
 * hyphens and no braces. Any code that compares action ids therefore sees that string and not the
 * braced literal written here. Changing a field's value changes the id string its action reports.
 */
using System;

namespace Zalvavia.Workflow.Extension.Pdf.Yapp
{
    /// <summary>
    /// The fields are `static readonly` rather than `const` because C# does not allow `const` for
    /// `Guid`. Each value is parsed once when the class is first used.
    /// </summary>
    public static class ActionIds
    {
        /// <summary>
        /// The `Guid` constructor accepts the braced form and ignores letter case. For example,
        /// this literal yields "be786795-5dc5-4f95-bd28-a17c8acb44ec" from `ToString()`. A
        /// malformed literal in any field would throw during type initialization, which would make
        /// every field of the class unusable.
        /// </summary>
        public static readonly Guid Cleanup = new Guid("{BE786795-5DC5-4F95-BD28-A17C8ACB44EC}");
        public static readonly Guid InitializeLoop = new Guid("{4A96F0F7-C0B6-46ED-84FD-E4484E6068F6}");
        public static readonly Guid GetPDFInfoItem = new Guid("{B2AB86CF-54A8-44A1-91C0-D7CA6F971010}");
        public static readonly Guid InitializationOnly = new Guid("{1721A43B-2980-4B4E-A6FD-39086D94AABD}");
        public static readonly Guid CheckPageDimensions = new Guid("{19829920-C06B-4851-B1E8-DD493484CE69}");
        public static readonly Guid CheckProtection = new Guid("{565E82BF-6889-4684-BE4F-F128A3683A12}");
        public static readonly Guid CheckForCorruptedPDF = new Guid("{6264DA87-E2CB-4E7D-8B44-D4C73073D890}");
        public static readonly Guid CheckVersion = new Guid("{5697A3A8-B613-4244-8D74-96C0102B4921}");
        /// <summary>
        /// `Check_NeeS_Criteria_1_6_and_1_7Action` returns this value's string as its `Id`. Each
        /// field must stay unique, because two actions sharing a GUID would report the same id.
        /// </summary>
        public static readonly Guid Check_NeeS_Criteria_1_6_and_1_7 = new Guid("{227B7EA2-06A1-49E5-9C91-E9077FED5311}");
        /// <summary>
        /// `Check_NeeS_Criterion_1_5Action` returns this value's string as its `Id`, in the same
        /// lowercase hyphenated form.
        /// </summary>
        public static readonly Guid Check_NeeS_Criterion_1_5 = new Guid("{5510210A-D093-4213-926B-01372E47F4A7}");
        public static readonly Guid FindPDFSubType = new Guid("{782F26D9-B408-4163-86D7-FC4C4766C7B4}");
        public static readonly Guid FindCorrupted = new Guid("{86C375A8-D9A9-45B2-8922-C03D76DDA0E6}");
        public static readonly Guid FindBookmarks = new Guid("{E1F07B6A-F183-4EAD-AEBA-ED22832BB42B}");
        public static readonly Guid FindHyperlinks = new Guid("{CB5B5E4A-D1C0-4BFF-90ED-64E5C91D6F64}");
        public static readonly Guid FindDocumentLevelJavaScript = new Guid("{ECFFEB3E-B0CB-455A-9795-DF39A9A88C1A}");
        public static readonly Guid FindAllJavaScript = new Guid("{A7085990-737A-4791-8A0B-A39FE692AC82}");
        public static readonly Guid FindPortfolioPDF = new Guid("{139AB9A0-A60D-4BC3-9723-FD4B70B3D997}");
        public static readonly Guid FindNonStandardFonts = new Guid("{DEA0466F-8FA5-40C4-ADC6-588D331BC56B}");
        public static readonly Guid FindAnnotations = new Guid("{AB9A5E77-33DB-4D02-8AC6-32C5C547FA3F}");
        public static readonly Guid FindAnnotations2 = new Guid("{DE1A694B-D908-47DA-A0C5-B2A3F49E98AB}");
        public static readonly Guid ExtractPDFText = new Guid("{B29F934E-2432-4402-B5A8-18825FB534DA}");
        public static readonly Guid CheckFastWebView = new Guid("{7272BAF7-5101-4075-801D-2C292EDB23C1}");
        public static readonly Guid HasXFAData = new Guid("{A745D3BC-0583-4AAA-88CE-14B8D8B1FD38}");
        public static readonly Guid GetPDFXFAData = new Guid("{ADDEA975-3F7D-456C-8E9F-62697BE3EFFD}");
        public static readonly Guid CheckForReferenceXObjects = new Guid("{44BBE602-6CB5-4E30-9309-2AC44DDFB5E1}");
        public static readonly Guid GetPageCount = new Guid("{E6098ECF-B120-4618-80F0-21766D6E8C12}");
        public static readonly Guid GetPageDimensions = new Guid("{7004F634-4220-4FE6-982F-7CC2B8F844A7}");
        public static readonly Guid GetBookmarksByAction = new Guid("{92DBAFD4-E47E-4924-89B0-E44D74111918}");
        public static readonly Guid GetHyperlinksByAction = new Guid("{AA192E35-AE3B-4032-ABC5-BC2CE2E75C09}");
        public static readonly Guid CheckBookmarkExistence = new Guid("{90D72EC9-7EB9-4E91-89CE-D7FED2AD36C7}");
        public static readonly Guid CheckBookmarkState = new Guid("{017973FA-A0DB-4B29-94BB-AFC8E24F70FE}");
        public static readonly Guid CheckBookmarkTotalThresholds = new Guid("{5701F5F3-62D1-4B95-BB2A-2D6DE7B6BB12}");
        public static readonly Guid CheckLinkTotalThresholds = new Guid("{DF390977-E759-43B4-AF24-2972EBADA845}");
        public static readonly Guid GetLayoutAndMagnification = new Guid("{2FB0B0F4-C350-43DF-B051-2926B905CB71}");
        public static readonly Guid CheckInitialView = new Guid("{7BAF1E69-2E61-4770-8A88-838E8C555ECC}");
        public static readonly Guid IsAcroForm = new Guid("{98BC3100-5602-478F-9863-766D9759BBCE}");
        public static readonly Guid Check_VNeeS_010 = new Guid("{16E269BF-6198-4698-8005-0A70ADF1A5E1}");
        public static readonly Guid GetAllPDFFormFields = new Guid("{0C7C7880-42AA-460D-A5FA-FCB8D7AB3ABD}");
        public static readonly Guid GetPDFFormFieldValue = new Guid("{A8D38EAF-16BF-4529-8829-641EF22F0B2F}");
        public static readonly Guid CheckForImageCompression = new Guid("{E7B42B18-DB96-4B1B-A268-1F57EC8C7222}");
        public static readonly Guid GetImageResolution = new Guid("{7002BDA0-478B-49FC-BA4B-0B0D568DFAFF}");
        public static readonly Guid Check_VNeeS_011 = new Guid("{5DA3C4F4-7376-40DE-9261-C8C779D6372B}");
        public static readonly Guid Check_VNeeS_011_CTD = new Guid("{131A78DC-9044-4DE7-99F3-3453001ED189}");
        public static readonly Guid GetPDFMetaData = new Guid("{19003AB9-0390-46EF-8372-092683924DE4}");
    }
}
