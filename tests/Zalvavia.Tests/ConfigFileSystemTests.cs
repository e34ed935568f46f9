/*
 * Checks two config file systems: one reading a zip archive mounted under a base folder, and one
 * over a local folder whose schema loader must follow an include. Both tests build their input on
 * the fly, the zip in memory and the schemas in a temp folder deleted afterwards even if an assert
 * fails.
 */
using System.IO.Compression;
using System.Text;
using Zalvavia.Configuration;

namespace Zalvavia.Tests;

public class ConfigFileSystemTests
{
    [Fact]
    public void An_archive_under_a_base_folder_lists_the_files_of_the_base_folder_itself()
    {
        var zip = new MemoryStream();
        using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, leaveOpen: true))
        using (var entry = archive.CreateEntry("app.xml").Open())
        {
            entry.Write(Encoding.UTF8.GetBytes("<app/>"));
        }
        // The archive is disposed first, which writes the zip's central directory, and only then
        // is the stream rewound and handed over. Without that the reader would get an incomplete
        // zip.
        zip.Position = 0;

        using var cfs = new ArchivedConfigFileSystem(zip, baseFolder: "cfg");
        Assert.True(cfs.FolderExists("cfg"));
        // The entry sits at the archive's root but is listed as cfg/app.xml, so found paths carry
        // the base folder as their prefix.
        Assert.Equal(["cfg/app.xml"], cfs.FindFiles("cfg", "*.xml", recursive: false));
    }

    [Fact]
    public void A_schema_includes_a_file_whose_name_has_a_space()
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        try
        {
            const string xs = "http://www.w3.org/2001/XMLSchema";
            Directory.CreateDirectory(Path.Combine(root, "Schemas"));
            File.WriteAllText(Path.Combine(root, "Schemas", "common types.xsd"),
                $"<xs:schema xmlns:xs=\"{xs}\"><xs:simpleType name=\"count\"><xs:restriction base=\"xs:int\"/></xs:simpleType></xs:schema>");
            // The include names "common types.xsd" as it is, space included and not escaped as
            // %20, so the loader must resolve a relative location containing a space.
            File.WriteAllText(Path.Combine(root, "Schemas", "retry.xsd"),
                $"<xs:schema xmlns:xs=\"{xs}\"><xs:include schemaLocation=\"common types.xsd\"/><xs:element name=\"retry\" type=\"count\"/></xs:schema>");

            var schemas = new LocalConfigFileSystem(root, enableFileWatcher: false).LoadSchema("Schemas/retry.xsd");

            // The included file adds only the simple type count, which retry refers to, so retry
            // is the sole global element expected.
            Assert.Equal(1, schemas.GlobalElements.Count);
        }
        finally
        {
            Directory.Delete(root, true);
        }
    }
}
