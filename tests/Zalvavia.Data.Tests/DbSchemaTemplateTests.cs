/*
 * Checks that a schema template read with LoadSrc and written back with SaveSrc reproduces the SQL
 * file of a postgres procedure at the same relative path under the target. The source holds
 * shop.xml, which names procedure touch, and the SQL file under Postgres/Function. Both temp
 * folders are deleted in finally, even when the assertion fails.
 */
using Zalvavia.Data.Schema;

namespace Zalvavia.Data.Tests;

public class DbSchemaTemplateTests
{
    [Fact]
    public void SaveSrcExportsThePostgresProcedureThatLoadSrcRead()
    {
        var source = Directory.CreateTempSubdirectory("tplsrc").FullName;
        var target = Directory.CreateTempSubdirectory("tpldst").FullName;
        try
        {
            Directory.CreateDirectory(Path.Combine(source, "Postgres", "Function"));
            File.WriteAllText(Path.Combine(source, "Postgres", "Function", "touch.sql"), "CREATE PROCEDURE touch() LANGUAGE sql AS $$ SELECT 1 $$");
            File.WriteAllText(Path.Combine(source, "shop.xml"), """<schema name="shop" version="1.0"><procedure name="touch" provider="postgres" /></schema>""");

            DbSchemaTemplate.LoadSrc(Path.Combine(source, "shop.xml")).SaveSrc(Path.Combine(target, "shop.xml"));

            Assert.Equal(File.ReadAllText(Path.Combine(source, "Postgres", "Function", "touch.sql")), File.ReadAllText(Path.Combine(target, "Postgres", "Function", "touch.sql")));
        }
        finally
        {
            Directory.Delete(source, true);
            Directory.Delete(target, true);
        }
    }
}
