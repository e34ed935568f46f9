/*
 * Fixed Guid identifiers for the database workflow actions. Each action's Id property returns one
 * of these through Guid.ToString(), so the reported Id is the lowercase hyphenated form without
 * the braces written in the literals below.
 */
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using System;

namespace Zalvavia.Workflow.Extension.Database
{
    /// <summary>
    /// Holds only static readonly fields with no behaviour. The Guids are parsed from string
    /// literals once, when the class is first used.
    /// </summary>
    public static class ActionIds
    {
        /// <summary>
        /// The ZALVAVIA.Data actions share this class with the provider-specific ones; every Guid
        /// here must stay unique across all actions.
        /// </summary>
        public static readonly Guid ZalvaviaData_Query = new("{9068A65B-0D54-48DA-986E-B0FA2C2705E1}");
        /// <summary>
        /// Each action class reads its own field here, for example ZalvaviaData_SelectAction reads
        /// ZalvaviaData_Select. Editing a value changes the Id that its action reports.
        /// </summary>
        public static readonly Guid ZalvaviaData_Select = new("{D6414D3A-AECF-4C5B-95B8-850666AF6973}");

        /// <summary>
        /// The provider-specific IDs follow, grouped by the prefix before the underscore.
        /// </summary>
        public static readonly Guid Oracle_CallStoredProcedure = new("{9A87E3C7-532C-46FC-980F-CB5AD5D11156}");
        public static readonly Guid Oracle_Query = new("{3B71680F-38B5-468F-B8B8-36217C7CED84}");
        public static readonly Guid Oracle_Update = new("{897862EE-3381-45C1-94D5-709D1D8DC4CE}");

        public static readonly Guid PostgreSQL_CallStoredProcedure = new("{C5CBF8E5-3AE4-47BD-8F0F-5991789B6EC1}");
        public static readonly Guid PostgreSQL_Query = new("{CE972598-EA6D-47CB-9B9E-EA0F4374DC92}");
        public static readonly Guid PostgreSQL_Select = new("{40789223-B6D3-4492-B373-617FBBA10D21}");
        public static readonly Guid Sqlite_Create = new("{E9E996AC-7C81-4889-A306-065262CA840F}");
        public static readonly Guid Sqlite_Query = new("{D4A02B13-D165-4D2F-AE5B-51CA35C6B3EE}");
        public static readonly Guid Sqlite_Select = new("{A0F39A5E-EF74-4910-A434-ED5D4454C1A4}");
        public static readonly Guid SQLServer_Query = new("{E41D946F-5794-4059-B1A9-0F1AF3DFF384}");
        public static readonly Guid SQLServer_Update = new("{DF803C0E-1C1F-48AC-9F2E-73894D8B33CC}");

        public static readonly Guid SSCE_Create = new("{F56D8492-13FB-44AF-9772-9C73873F21D5}");
        public static readonly Guid SSCE_Query = new("{D0BF6C3E-AF76-494E-AD18-1EE3BC98D1D3}");
        public static readonly Guid SSCE_Update = new("{63601C9C-3F72-46A6-848A-812A9456401C}");
    }
}
