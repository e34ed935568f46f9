/*
 * Extension helpers for reading attribute values by key, walking an item down to its info objects,
 * testing a folder's format, and filtering a mixed item sequence by attribute level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalvavia.docuBridge;

namespace Zalvavia.docuBridge.ExplorerService.API.Legacy.v1
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// First value of the matching attribute, or null when no attribute matches or its value
        /// sequence is empty.
        /// </summary>
        public static object ValueOf(this IEnumerable<AttributeDTO> atts, string key)
        {
            return atts.ValuesOf(key).FirstOrDefault();
        }

        public static IEnumerable<object> ValuesOf(this IEnumerable<AttributeDTO> atts, string key)
        {
            // Compares keys ignoring case, unlike DVOBaseDTO.GetAttribute, which matches exactly;
            // the first match wins.
            var att = atts.FirstOrDefault(a => a.Key.Equals(key, StringComparison.OrdinalIgnoreCase));
            return att == null ? Enumerable.Empty<object>() : att.Value;
        }

        public static IEnumerable<InfoObjectDTO> InfoObjects(this DVOBaseDTO item)
        {
            // A document yields the info objects of all its versions in version order; any item
            // that is neither document nor version is cast to InfoObjectDTO and returned alone.
            switch (item)
            {
                case DocumentDTO doc:
                    return doc.Versions.SelectMany(v => v.InfoObjects);
                case VersionDTO version:
                    return version.InfoObjects;
                default:
                    return new[] { (InfoObjectDTO)item };
            }
        }

        public static bool IsLifecycleFormat(this FolderDTO folder)
        {
            // Case-sensitive prefix test on Format; a null Format gives false.
            return folder.Format != null && folder.Format.StartsWith("ectd");
        }

        /// <summary>
        /// Filters lazily by runtime type; FolderDTO derives from InfoObjectDTO, so the InfoObject
        /// level also returns folders, and any unlisted level yields nothing.
        /// </summary>
        public static IEnumerable<DVOBaseDTO> OfLevel(this IEnumerable<DVOBaseDTO> dvos, AttributeLevel level)
        {
            switch (level)
            {
                case AttributeLevel.Document:
                    return dvos.OfType<DocumentDTO>();
                case AttributeLevel.Version:
                    return dvos.OfType<VersionDTO>();
                case AttributeLevel.InfoObject:
                    return dvos.OfType<InfoObjectDTO>();
                case AttributeLevel.Folder:
                    return dvos.OfType<FolderDTO>();
                default:
                    return Enumerable.Empty<DVOBaseDTO>();
            }
        }
    }
}
