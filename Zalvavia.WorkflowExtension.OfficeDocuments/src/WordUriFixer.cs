using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Zalvavia.Workflow.Extension.OfficeDocuments
{
    /// <summary>
    /// Repairs a package whose relationship parts hold external targets (hyperlinks) that are no
    /// valid URI, which stops the package from being opened.
    /// </summary>
    public static class WordUriFixer
    {
        private static readonly XNamespace RelationshipsNamespace = "http://schemas.openxmlformats.org/package/2006/relationships";

        /// <summary>
        /// Rewrites, in every .rels part of the package in <paramref name="stream"/>, each external
        /// target that does not parse as a URI with the URI that <paramref name="invalidUriHandler"/>
        /// returns for it. The stream stays open when <paramref name="leaveOpen"/> is set.
        /// </summary>
        public static void FixInvalidUri(Stream stream, Func<string, Uri> invalidUriHandler, bool leaveOpen)
        {
            using var archive = new ZipArchive(stream, ZipArchiveMode.Update, leaveOpen);

            foreach (var entry in archive.Entries.Where(e => e.Name.EndsWith(".rels", StringComparison.OrdinalIgnoreCase)).ToList())
            {
                XDocument relationships;
                try
                {
                    using var entryStream = entry.Open();
                    relationships = XDocument.Load(entryStream);
                }
                catch (XmlException)
                {
                    // Not a relationship part this method can repair.
                    continue;
                }

                var invalidTargets = relationships.Descendants(RelationshipsNamespace + "Relationship")
                    .Where(r => (string?)r.Attribute("TargetMode") == "External")
                    .Select(r => r.Attribute("Target"))
                    .Where(t => t != null && !Uri.TryCreate(t.Value, UriKind.RelativeOrAbsolute, out _))
                    .ToList();

                if (invalidTargets.Count == 0)
                {
                    continue;
                }

                foreach (var target in invalidTargets)
                {
                    target!.Value = invalidUriHandler(target.Value).ToString();
                }

                var fullName = entry.FullName;
                entry.Delete();
                using var newEntryStream = archive.CreateEntry(fullName).Open();
                relationships.Save(newEntryStream);
            }
        }
    }
}
