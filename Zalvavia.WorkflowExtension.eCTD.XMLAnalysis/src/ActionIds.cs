/*
 * Holds the fixed GUIDs that identify the XML analysis actions; each action class shown reads its
 * own field here and returns it as a string from its Id property. The values are parsed once, when
 * the class is first used, and cannot be reassigned afterwards.
 */
using System;

namespace Zalvavia.Workflow.Extension.eCTD.XMLAnalysis
{
    /// <summary>
    /// Action-IDs for XML Analysis Actions
    /// </summary>
    public static class ActionIds
    {
        /// <summary>
        /// Guid.Parse accepts the braced, upper-case form used in these literals, and ToString()
        /// later gives the lower-case hyphenated form without braces, so this value surfaces as Id
        /// "861fd449-b6ec-4886-9f48-4257289f51ef". A literal that failed to parse would throw
        /// during type initialization, and then no field here could be read.
        /// </summary>
        public static readonly Guid CheckDTDProperties                              = Guid.Parse("{861FD449-B6EC-4886-9F48-4257289F51EF}");
        /// <summary>
        /// Each literal must stay distinct from the others, since a duplicate would give two fields
        /// the same Id string after ToString(); editing a literal changes the Id of any action that
        /// reads that field.
        /// </summary>
        public static readonly Guid CheckElementHistory                             = Guid.Parse("{2C86A49E-1305-40AA-85BD-C7CF770E150A}");
        public static readonly Guid CheckFileExistence_HREF                         = Guid.Parse("{97C48E23-EA16-498D-BC5F-DF8DFD1492DD}");
        public static readonly Guid CheckStylesheetProperties                       = Guid.Parse("{46565062-15BA-4024-A8FC-788A1B34345A}");
        public static readonly Guid CheckTransition                                 = Guid.Parse("{570D9FFB-EF8C-46DD-898B-E31B7FDBEE99}");
        public static readonly Guid CheckValueHistory                               = Guid.Parse("{2FE44DCD-99A5-40BE-AD6B-F0F5F8307429}");
        public static readonly Guid CheckValueHistoryByNavigator                    = Guid.Parse("{849DA198-9C91-43C5-97E9-ACBE090F4017}");
        public static readonly Guid CreateReferencedSequencesList                   = Guid.Parse("{E4CEA8B9-C197-4EC2-8A2F-23AEEAE0EC06}");
        public static readonly Guid GetInitialSequenceInformation                   = Guid.Parse("{B00FC69F-E857-4BFA-B534-C7992F13C71B}");
        public static readonly Guid GetPreviousSequenceInformation                  = Guid.Parse("{807AD349-F477-41CC-AFB8-B7EB7318CA08}");
        public static readonly Guid GetSystemId                                     = Guid.Parse("{383C39AB-D50F-42F7-81EE-54FE23E2A400}");
        public static readonly Guid IdentifySubmissionVersion                       = Guid.Parse("{69663057-8894-4C77-B419-81F7F14D7DBE}");
        public static readonly Guid LeafCheck_ChecksumValue_Backbones               = Guid.Parse("{4858BA24-C923-432B-9B7D-58CB1C4589E0}");
        public static readonly Guid LeafCheck_ChecksumValue_SingleFile              = Guid.Parse("{521600C3-7F0C-4240-984D-E98C4ADE6B8D}");
        public static readonly Guid LeafCheck_ModFileExistence                      = Guid.Parse("{6D3D2024-8A02-4222-BB42-057F438DEF33}");
        public static readonly Guid LeafCheck_ModFileProperties                     = Guid.Parse("{1334A199-E7B9-4302-B4E8-C56B9C46C485}");
        public static readonly Guid LeafCheck_PathAndFileSyntax                     = Guid.Parse("{52850728-162E-4425-ABBA-27D3D1A67745}");
        public static readonly Guid LeafCheck_PathLength                            = Guid.Parse("{BDBE2485-9DD3-4626-B46A-63E5F6035798}");
        public static readonly Guid ResolveFileById                                 = Guid.Parse("{B5C930D2-A3DC-40EE-A21B-20CC568DF961}");
        public static readonly Guid SetLocalDoctype                                 = Guid.Parse("{CD72A499-2218-47B3-BAA3-5F796AA419B7}");
        public static readonly Guid ValidateAllBackbones                            = Guid.Parse("{C504A5F6-8367-421D-B9F0-3C305D227678}");
    }
}
