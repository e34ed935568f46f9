/*
 * Exercises the object mapper against the shared PostgreSQL fixture. The mappings XML ties Shelf
 * and Book to tables in schema lib, and Book rows link to a shelf through nShelfIdFk. xUnit makes
 * a new class instance for every test, and the constructor drops and recreates the schema, so each
 * test starts from empty tables. Writes go through Persist, which tracks objects in an isolated
 * context and commits one transaction. Reads go straight through the shared space.
 */
using System.Text;
using Zalvavia.Data.ORMapper;

namespace Zalvavia.Data.Tests;

public class Shelf
{
    public long Id { get; set; }
    public string Name { get; set; }
    /// <summary>
    /// Starts as an empty list, so a collection initializer such as Books = { ... } adds to it
    /// instead of needing a new list.
    /// </summary>
    public IList<Book> Books { get; set; } = new List<Book>();
}

public class Book
{
    public long Id { get; set; }
    /// <summary>
    /// Mapped to nShelfIdFk, the same column that the Child relation of Shelf uses.
    /// </summary>
    public long ShelfId { get; set; }
    public string Title { get; set; }
    public int Pages { get; set; }
}

public class ObjectSpaceTests : IClassFixture<PostgresServer>
{
    /// <summary>
    /// Shelf uses keyType Auto. Pages has nullValue 0, which is what a NULL or missing nPages reads
    /// as.
    /// </summary>
    private const string MappingsXml = """
        <mappings>
          <entity type="Zalvavia.Data.Tests.Shelf" table="LIB.SHELF" keyMember="Id" keyType="Auto">
            <attribute member="Id" field="nId" />
            <attribute member="Name" field="sName" />
            <relation relationship="Child" member="Books" type="Zalvavia.Data.Tests.Book" field="nShelfIdFk" />
          </entity>
          <entity type="Zalvavia.Data.Tests.Book" table="LIB.BOOK" keyMember="Id">
            <attribute member="Id" field="nId" />
            <attribute member="ShelfId" field="nShelfIdFk" />
            <attribute member="Title" field="sTitle" />
            <attribute member="Pages" field="nPages" nullValue="0" />
          </entity>
        </mappings>
        """;

    private readonly ObjectSpace _space;
    private readonly PostgresServer _server;

    public ObjectSpaceTests(PostgresServer server)
    {
        _server = server;
        var connector = new DbConnector(server.ConnectionString);
        // CASCADE also drops the tables, so nothing from an earlier test remains.
        connector.ExecuteCommand("DROP SCHEMA IF EXISTS lib CASCADE");
        connector.ExecuteCommand("CREATE SCHEMA lib");
        connector.ExecuteCommand("CREATE TABLE lib.shelf (nid bigserial PRIMARY KEY, sname varchar(100))");
        // The NOT NULL foreign key means a book can only be inserted once its shelf has an id, and
        // must be removed before its shelf.
        connector.ExecuteCommand("CREATE TABLE lib.book (nid bigserial PRIMARY KEY, nshelfidfk bigint NOT NULL REFERENCES lib.shelf (nid), stitle varchar(100), npages int)");
        _space = new ObjectSpace(new MemoryStream(Encoding.UTF8.GetBytes(MappingsXml)), server.ConnectionString, 0, 5);
    }

    [Fact]
    public void PersistsQueriesUpdatesAndDeletesAnObjectGraph()
    {
        // The books are built with ShelfId 0. The later check that each read book's ShelfId equals
        // shelf.Id shows that persisting the graph filled the key in.
        var shelf = new Shelf { Name = "Novels", Books = { new Book { Title = "Emma", Pages = 400 }, new Book { Title = "Ulysses" } } };
        Persist(space =>
        {
            // The shelf and its books are all tracked as inserted, and the graph is persisted from
            // the shelf as root.
            space.StartTracking(shelf, InitialState.Inserted);
            space.StartTracking(shelf.Books.Cast<object>().ToArray(), InitialState.Inserted);
        }, shelf);

        // GetFieldName turns the member path into its mapped column, and the name goes in as the
        // parameter @p_Name.
        var query = new ObjectQuery<Shelf>(_space.QueryHelper.GetFieldName("Shelf.Name") + " = @p_Name", string.Empty);
        query.AddParameter("@p_Name", "Novels");
        var read = Assert.Single(_space.GetCollection(query));
        Assert.Equal(shelf.Id, read.Id);
        // The expected order is insertion order: Emma, then Ulysses.
        Assert.Equal(new[] { "Emma", "Ulysses" }, read.Books.Select(b => b.Title));
        Assert.All(read.Books, b => Assert.Equal(shelf.Id, b.ShelfId));
        // nPages NULL is read as the mapping's null value.
        Assert.Equal(0, read.Books[1].Pages);

        var book = read.Books[0];
        book.Title = "Persuasion";
        Persist(space => space.StartTracking(book, InitialState.Updated), book, PersistDepth.SingleObject);
        Assert.Equal("Persuasion", _space.GetObject<Book>(book.Id).Title);

        // Children are deleted before their parent, which the foreign key requires.
        Persist(space =>
        {
            space.StartTracking(read.Books.Cast<object>().ToArray(), InitialState.Unchanged);
            space.MarkForDeletion(read.Books.Cast<object>().ToArray());
            space.StartTracking(read, InitialState.Unchanged);
            space.MarkForDeletion(read);
        }, read);
        Assert.Null(_space.GetObject<Shelf>(shelf.Id));
        // The filter "1=1" reads every book, which confirms that the books went with the shelf.
        Assert.Empty(_space.GetCollection<Book>("1=1"));
    }

    [Fact]
    public void ExecuteDeleteTakesTheExpressionValueAsParameterAndRollsBack()
    {
        // The quote in O'Brien checks that the delete expression carries the value as a parameter.
        // StartTracking is called here without a state, so its default applies.
        foreach (var shelf in new[] { "A", "B", "O'Brien" }.Select(name => new Shelf { Name = name }))
            Persist(space => space.StartTracking(shelf), shelf);
        var expression = _space.QueryHelper.GetExpression("Shelf.Name", "O'Brien", ComparisonOperators.Equals);

        using (var space = _space.IsolatedContext)
        using (var transaction = space.BeginTransaction())
        {
            // Exactly one row matches. The rollback then restores it, which the next assertion
            // checks through the shared space.
            Assert.Equal(1, transaction.ExecuteDelete(typeof(Shelf), expression));
            transaction.Rollback();
        }
        Assert.Single(_space.GetCollection<Shelf>(expression));

        using (var space = _space.IsolatedContext)
        using (var transaction = space.BeginTransaction())
        {
            transaction.ExecuteDelete(typeof(Shelf), expression);
            transaction.Commit();
        }
        // OrderBy makes the check independent of the order in which rows come back.
        Assert.Equal(new[] { "A", "B" }, _space.GetCollection<Shelf>("1=1").Select(s => s.Name).OrderBy(n => n));
    }

    [Fact]
    public void ReadsOnePage()
    {
        foreach (var shelf in new[] { "C", "A", "D", "B" }.Select(name => new Shelf { Name = name }))
            Persist(space => space.StartTracking(shelf), shelf);
        // Empty filter, ordered by Name, with arguments 2 and 2. The expected C, D are the third
        // and fourth of the sorted names A, B, C, D.
        var page = _space.GetCollection(new ObjectQuery<Shelf>(string.Empty, _space.QueryHelper.GetFieldName("Shelf.Name"), 2, 2));
        Assert.Equal(new[] { "C", "D" }, page.Select(s => s.Name));
    }

    [Fact]
    public void MapsARecordThatLacksMappedColumnsToTheNullValues()
    {
        var mapper = new ObjectMappings(new MemoryStream(Encoding.UTF8.GetBytes(MappingsXml))).GetMapper<Book>();
        // The query returns only nid and stitle. The mapper must fall back for the missing
        // columns, so ShelfId becomes 0 and Pages its nullValue 0.
        using var reader = new DbConnector(_server.ConnectionString).GetDataReader("SELECT 7::bigint AS nid, 'Emma' AS stitle");
        reader.Read();
        var book = mapper.Map(reader);
        Assert.Equal((7L, "Emma", 0L, 0), (book.Id, book.Title, book.ShelfId, book.Pages));
    }

    [Fact]
    public void RefusesToDeleteAnUntrackedObject()
    {
        using var space = _space.IsolatedContext;
        // A new Shelf was never tracked, so marking it for deletion must throw.
        Assert.Throws<InvalidOperationException>(() => space.MarkForDeletion(new Shelf()));
    }

    /// <summary>
    /// Tracks objects in an isolated context and persists the root in one transaction.
    /// </summary>
    private void Persist(Action<ObjectSpace> track, object root, PersistDepth depth = PersistDepth.ObjectGraph)
    {
        using var space = _space.IsolatedContext;
        using var transaction = space.BeginTransaction();
        track(space);
        transaction.PersistChanges(root, depth);
        transaction.Commit();
    }
}
