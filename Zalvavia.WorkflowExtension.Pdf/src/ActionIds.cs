/*
 * Holds one fixed Guid per PDFIUM workflow action. CheckBookmarkExistenceAction and
 * CheckBookmarkStateAction below each turn their entry into their Id by calling ToString, which
 * gives the lowercase hyphenated form without braces, so the braces and upper case in these
 * literals never reach the Id text. The fields are static readonly because a Guid cannot be a C#
 * const. They are parsed once, when the class is first used, and a malformed literal would make
 * that first use throw a TypeInitializationException.
 */
using System;

namespace Zalvavia.Workflow.Extension.Pdf;

/// <summary>
/// Fixed identifiers of the PDFIUM actions. Ids that the older PDFIUM export attributes carried are
/// kept, so profiles written against them still find their action; all differ from the Yapp ids.
/// </summary>
public static class ActionIds
{
    /// <summary>
    /// Returned as the Id of CheckBookmarkExistenceAction. Changing any value here changes the Id
    /// that its action reports, so a profile that names the old value no longer finds that action.
    /// </summary>
    public static readonly Guid CheckBookmarkExistence = new Guid("{4A6A7E4E-9F98-4AA0-BF34-F8DC3090B248}");
    /// <summary>
    /// Returned as the Id of CheckBookmarkStateAction, where ToString turns this literal into
    /// 2606e8cf-ba67-413e-b893-0ad7bc7ebddf.
    /// </summary>
    public static readonly Guid CheckBookmarkState = new Guid("{2606E8CF-BA67-413E-B893-0AD7BC7EBDDF}");
    public static readonly Guid CheckBookmarkTotalThresholds = new Guid("{4DCE387C-F035-42E9-BA7E-E3B05680BE5E}");
    public static readonly Guid CheckFastWebView = new Guid("{1DF9EEB8-A85B-4BCF-A70D-5E901557265A}");
    /// <summary>
    /// The Guid string constructor accepts the braced form used throughout this class, so braces
    /// here are only a matter of style.
    /// </summary>
    public static readonly Guid CheckForCorruptedPDF = new Guid("{33002F2E-48A8-4290-8344-029B4B6A0BA2}");
    public static readonly Guid CheckForImageCompression = new Guid("{AB632441-31C1-4C1A-886D-E849B5CDBD9D}");
    public static readonly Guid CheckForReferenceXObjects = new Guid("{040B046A-0C76-4F37-B3F6-7A2FAFACCEC5}");
    public static readonly Guid CheckInitialView = new Guid("{C7E8A9D2-2288-4B07-8510-2FC6EE8BCE36}");
    public static readonly Guid CheckLinkTotalThresholds = new Guid("{73DF24AC-459D-4F41-B71D-1ECE085FCDF5}");
    public static readonly Guid CheckPageDimensions = new Guid("{49C5B49C-450B-4309-AF9E-310CBC004348}");
    public static readonly Guid CheckProtection = new Guid("{CC93AAD7-8AC1-4C7B-837E-AEE7C6AFC68B}");
    public static readonly Guid CheckVersion = new Guid("{514087F8-E687-44A1-9C45-13A6050E16F0}");
    /// <summary>
    /// The Check_NeeS and Check_VNeeS fields keep their underscores as they stand. Renaming a field
    /// changes only the C# member name, while the Guid value remains the id an action reports.
    /// </summary>
    public static readonly Guid Check_NeeS_Criterion_1_5 = new Guid("{C6A4E6F8-E843-4585-8F12-F3A342B9D37D}");
    public static readonly Guid Check_NeeS_Criteria_1_6_and_1_7 = new Guid("{A505817B-AB62-4157-89F8-A5AE5F99D6D9}");
    public static readonly Guid Check_VNeeS_010 = new Guid("{F75A6FB2-BAAE-4F88-87E8-E06CE35E825A}");
    public static readonly Guid Check_VNeeS_011 = new Guid("{81CFF407-799C-4842-8134-39BD5D92BC76}");
    public static readonly Guid Check_VNeeS_011_CTD = new Guid("{A4E24B06-7AE0-4D87-94F6-89F11A7B5C3F}");
    public static readonly Guid Cleanup = new Guid("{F215A018-69E5-4946-B531-7939B8645F44}");
    public static readonly Guid ExtractText = new Guid("{27E89C43-9FE8-4279-A509-CE7C197B04DF}");
    public static readonly Guid FindAllJavaScript = new Guid("{1E6B7499-5DF8-4E30-BA32-EDDC336A5729}");
    public static readonly Guid FindAnnotations = new Guid("{95954588-52EA-4C46-AD0F-861E11D35A84}");
    /// <summary>
    /// FindAnnotations2 is a separate entry from FindAnnotations, with its own Guid. Swapping the
    /// two values would swap the Ids of whichever actions use them.
    /// </summary>
    public static readonly Guid FindAnnotations2 = new Guid("{E565EF30-51F3-494E-A280-F43475063447}");
    public static readonly Guid FindBlankPages = new Guid("{856F7C1A-48C6-4955-811C-471B7A96ED25}");
    public static readonly Guid FindBookmarks = new Guid("{D0614068-DF20-48C8-9AC4-3C4B4C91F053}");
    public static readonly Guid FindCorrupted = new Guid("{81234F63-9368-4A4D-A7D9-F964C46D33B1}");
    public static readonly Guid FindDocumentLevelJavaScript = new Guid("{56B03C18-7CFF-4274-98B7-36B34D591F94}");
    public static readonly Guid FindHyperlinks = new Guid("{5329383A-C78F-4F70-9B64-CB52733F40E5}");
    public static readonly Guid FindNonStandardFonts = new Guid("{41F59A8C-A8BB-40EA-A9CE-E483AF27AB93}");
    public static readonly Guid FindPDFSubType = new Guid("{23CC3181-448C-411D-903C-1F0892A606FB}");
    public static readonly Guid FindPagesWithIncorrectFontColors = new Guid("{695E6A90-DFC7-4D9D-9B93-FAF7046EFBE1}");
    public static readonly Guid FindPagesWithIncorrectMargins = new Guid("{20DD695D-9964-4FCD-A7E0-DE256712FFE6}");
    public static readonly Guid FindPagesWithSmallFonts = new Guid("{3B9E26F1-22BB-4E4C-A07D-30D95B381F66}");
    public static readonly Guid FindPortfolioPDF = new Guid("{1370768F-95B0-4834-84C8-774B1578B78B}");
    public static readonly Guid FindSignatures = new Guid("{B878C146-AC74-4D7F-812F-1057F8556753}");
    public static readonly Guid FindTextOnPages = new Guid("{5921B789-BA36-432D-9A78-EC071143F5A0}");
    public static readonly Guid GetAllPDFFormFields = new Guid("{2D420EB4-7BB1-46AD-A571-275955BCEE53}");
    public static readonly Guid GetBookmarksByAction = new Guid("{C4963B8F-91F3-414D-A6D0-0BD4B56AE3F3}");
    public static readonly Guid GetHyperlinksByAction = new Guid("{5D30FB02-A868-44A6-A33F-B1B087D97557}");
    public static readonly Guid GetImageResolution = new Guid("{29DFB8B4-FB3C-40D4-B9C5-33185F4DF361}");
    public static readonly Guid GetLayoutAndMagnification = new Guid("{E383C202-992F-42BD-AF88-765C46AA21A0}");
    public static readonly Guid GetPDFFormFieldValue = new Guid("{6D02A7FD-03E7-4475-AEAE-D589C1F079D0}");
    public static readonly Guid GetPDFInfoItem = new Guid("{A7391039-E8BC-4CEC-9570-7C1ABA8EB294}");
    public static readonly Guid GetPDFMetaData = new Guid("{2E101423-CABE-41DE-BE13-1820BB122A8A}");
    public static readonly Guid GetPDFXFAData = new Guid("{5B327E67-AF72-45D8-8842-03EFCAC279C6}");
    /// <summary>
    /// GetPageCount here names an action id and is unrelated to the PdfDocument.GetPageCount method
    /// that the action classes call.
    /// </summary>
    public static readonly Guid GetPageCount = new Guid("{C402238D-3BB8-456F-BDA6-7203BD210427}");
    public static readonly Guid GetPageDimensions = new Guid("{DC60B379-0F9F-415A-AD34-5D263355C53A}");
    public static readonly Guid HasXFAData = new Guid("{22FADB14-2116-4F38-8CC5-EF484A75E04B}");
    public static readonly Guid InitializationOnly = new Guid("{241D4467-F572-46AF-8805-25F814C6D14C}");
    public static readonly Guid InitializeLoop = new Guid("{F44F9884-D804-40BE-81FB-5DA5EC8F7718}");
    public static readonly Guid IsAcroForm = new Guid("{4D8CBD7A-197A-4B80-96C9-522651289177}");
    public static readonly Guid RemoveAnnotations = new Guid("{DC0822D4-A432-4FBB-B2C1-FC5752FB60F1}");
    public static readonly Guid RemoveAttachments = new Guid("{0E42B9DB-9C0B-44E3-B8C5-BBA152B782CA}");
    public static readonly Guid RemoveInfoItem = new Guid("{260FC28F-9E17-4253-945D-0F1E5694F245}");
    public static readonly Guid SetLayoutAndMagnification = new Guid("{B911A903-006D-4097-B1AD-74EED730C00C}");
    /// <summary>
    /// Each value in this class differs from the others. A new action needs a fresh Guid, since
    /// reusing one would give two actions the same Id.
    /// </summary>
    public static readonly Guid SetPDFInfoItem = new Guid("{1EFF9A90-FAED-40A5-9DBD-810EE56086C8}");
}
