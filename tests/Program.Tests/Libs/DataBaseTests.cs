/*
 * Exercises the SQLite-backed DbContext against an encrypted database file that the constructor
 * builds from scratch for each test. The constructor creates the LibsDbItem table over a raw
 * connection with a password. It then resets the shared DataBase._db and AppsettingsUtility.Config
 * so that DataBase.Init reopens that file. Finally it seeds four rows, apple, pear, leek and plum,
 * as ids 1 to 4, and the tests rely on those ids. LibsDbItemRequest carries the filter fields,
 * whose attributes choose the kind of match, and Dispose restores the shared static state and
 * deletes the folder.
 */
using AutoMapper;
using ElviTor.Libs;
using ElviTor.Libs.Common;
using ElviTor.Libs.DataBase;
using Microsoft.Data.Sqlite;
using Xunit;

namespace Program.Tests.Libs;

/// <summary>
/// Property names match the columns the constructor creates; key is quoted there with backticks.
/// </summary>
public class LibsDbItem : BaseDbModel
{
    public string name { get; set; }
    public string key { get; set; }
    public int score { get; set; }
    public string category { get; set; }
    public string tag { get; set; }
    public string full_json { get; set; }
}

/// <summary>
/// Has no table in the database file, so queries on it fail; the failed-result test uses it for
/// that.
/// </summary>
public class LibsDbMissing : BaseDbModel
{
}

/// <summary>
/// Target of the AutoMapper map in the first test; it carries only id and name.
/// </summary>
public class LibsDbItemDto
{
    public int id { get; set; }
    public string name { get; set; }
}

/// <summary>
/// Untagged properties such as tag filter by equality, and score takes an operator prefix such as
/// gt-5 or lt-6. nosuch names no column, and the tests expect it to be ignored.
/// </summary>
public class LibsDbItemRequest : BasePageListRequest
{
    [Like]
    public string name { get; set; }
    public string score { get; set; }
    [In]
    public string category { get; set; }
    [OrEq]
    public string key { get; set; }
    public string tag { get; set; }
    /// <summary>
    /// Matches the keyword against each listed column; in the seed data "eg" matches leek only
    /// through its category veg.
    /// </summary>
    [OrLike("name,category")]
    public string keyword { get; set; }
    public string nosuch { get; set; }
}

public class DataBaseTests : IDisposable
{
    // The file that DataBase.Init opens under the current folder.
    private readonly string _dir = Path.Combine(Directory.GetCurrentDirectory(), "resources");
    private readonly string _file = Path.Combine(Directory.GetCurrentDirectory(), "resources", "runtime", "System.IO.Data.Common.dll");
    /// <summary>
    /// Saved so Dispose can put back the process-wide config that the tests replace.
    /// </summary>
    private readonly AppsettingsConfig _savedConfig = AppsettingsUtility.Config;
    private readonly DbContext<LibsDbItem> _db;

    public DataBaseTests()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_file));
        // DataBase.Init is later given the same password, and it opens the file this connection
        // creates.
        using (var connection = new SqliteConnection("Data Source=" + _file + ";Password=s3cret"))
        {
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = "CREATE TABLE LibsDbItem (id INTEGER PRIMARY KEY AUTOINCREMENT, create_time TEXT, update_time TEXT, "
                + "name TEXT, `key` TEXT, score INTEGER, category TEXT, tag TEXT, full_json TEXT)";
            command.ExecuteNonQuery();
        }
        AppsettingsUtility.Config = new AppsettingsConfig();
        // Clearing the cached database makes Init open this test's file instead of one left over
        // from an earlier test.
        DataBase._db = null;
        DataBase.Init("s3cret");
        _db = new DbContext<LibsDbItem>();
        Add("apple", "k1", 5, "fruit", "2020-01-01");
        Add("pear", "k2", 9, "fruit", "");
        Add("leek", "k3", 7, "veg", "");
        Add("plum", "k4", 3, "fruit", "");
    }

    public void Dispose()
    {
        DataBase._db = null;
        AppsettingsUtility.Config = _savedConfig;
        // Pooled connections keep the file open, so they are cleared first to let Directory.Delete
        // remove it.
        SqliteConnection.ClearAllPools();
        Directory.Delete(_dir, true);
    }

    private void Add(string name, string key, int score, string category, string tag)
    {
        _db.Insert(new LibsDbItem { name = name, key = key, score = score, category = category, tag = tag, full_json = "{}" });
    }

    private List<string> Names(BasePageListRequest request)
    {
        return _db.PageList(request).list.Select(u => u.name).ToList();
    }

    [Fact]
    public void DbContextWritesReadsPagesAndDeletesRows()
    {
        Assert.True(_db.Insert(new LibsDbItem { name = "fig", key = "k5", score = 8, category = "fruit" }));
        // Five rows already exist, so the new identity is 6.
        var id = _db.InsertReturnIdentity(new LibsDbItem { name = "kale", key = "k6", score = 6, category = "veg" });
        Assert.Equal(6, id);
        Assert.Equal("kale", _db.GetById(id).name);
        Assert.Equal("leek", _db.GetByKey("k3").name);
        Assert.Equal(2, _db.GetByName("pear").id);
        Assert.Null(_db.GetByName("none"));
        Assert.Equal("apple", _db.SelectSingle(new { score = 5 }).name);
        var kale = _db.GetById(id);
        kale.score = 1;
        Assert.True(_db.Update(kale));
        Assert.Equal(1, _db.GetById(id).score);

        // After kale drops to 1, the rows scoring above 5 are pear 9, fig 8 and leek 7, so total
        // is 3. Sorted descending with size 2, page 1 holds pear and fig and page 2 holds only
        // leek. category is null because fields leaves it out.
        var request = new LibsDbItemRequest { category = "fruit,veg", score = "gt-5", sort = "-score", fields = "id,name,score", page = 2, size = 2 };
        var page = _db.PageList(request);
        Assert.Equal(3, page.total);
        Assert.Equal(new[] { "leek" }, page.list.Select(u => u.name));
        Assert.Null(page.list[0].category);
        var shaped = (IDictionary<string, object>)page.ToShapePageList("name,score").list[0];
        Assert.Equal(new[] { "name", "score" }, shaped.Keys);
        // The name filter matches by substring, and only plum contains "lu".
        var result = _db.BaseResultPageList(new LibsDbItemRequest { name = "lu", size = 10 });
        Assert.True(result.state);
        Assert.Equal("plum", Assert.Single(result.data.list).name);
        var mapper = new MapperConfiguration(c => c.CreateMap<LibsDbItem, LibsDbItemDto>()).CreateMapper();
        var mapped = _db.ToMapPageList<LibsDbItemDto>(new LibsDbItemRequest { key = "k2", size = 10 }, mapper);
        Assert.Equal("pear", Assert.Single(mapped.list).name);

        Assert.True(_db.Delete(id));
        // Deleting ids 6, 1 and 2 leaves fig, plum and leek, which are ids 5, 4 and 3, in the
        // newest-first order the assertion expects.
        Assert.True(_db.DeleteByIds(new object[] { 1, 2 }));
        Assert.Equal(new[] { "fig", "plum", "leek" }, _db.GetList().Select(u => u.name));
    }

    [Fact]
    public void InitOpensTheEncryptedFileWithItsPasswordOnly()
    {
        // Releases the pooled connection from the constructor before the raw file is read.
        SqliteConnection.ClearAllPools();
        // Plain text from the seeded rows must not appear in the file bytes, which shows the file
        // is stored encrypted.
        Assert.DoesNotContain("apple", File.ReadAllText(_file));
        AppsettingsUtility.Config = new AppsettingsConfig();
        Assert.Contains("file is not a database", Assert.Throws<SqliteException>(() => DataBase.Init("wrong")).Message);
    }

    [Fact]
    public void PageListFiltersCombineAndIgnoreNamesOutsideTheColumns()
    {
        // OrEq splits the comma list into alternatives, here k1 or k3.
        Assert.Equal(new[] { "apple", "leek" }, Names(new LibsDbItemRequest { key = "k1,k3", sort = "id" }));
        Assert.Equal(new[] { "leek" }, Names(new LibsDbItemRequest { keyword = "eg" }));
        Assert.Equal(new[] { "apple" }, Names(new LibsDbItemRequest { tag = "2020-01-01" }));
        // Names containing p are apple 5, pear 9 and plum 3, and lt-6 keeps apple and plum.
        Assert.Equal(new[] { "apple", "plum" }, Names(new LibsDbItemRequest { name = "p", score = "lt-6", sort = "id", nosuch = "x" }));
    }

    [Fact]
    public void PageListSortAndFieldsSkipNamesThatAreNotAllowed()
    {
        // Sorting by category and then by descending score gives the fruit rows pear 9, apple 5
        // and plum 3, followed by leek. full_json stays null although each row stores "{}", so it
        // is not a selectable field.
        var request = new LibsDbItemRequest { sort = "category,nosuch,-score", fields = "name,nosuch,full_json" };
        var list = _db.PageList(request).list;
        Assert.Equal(new[] { "pear", "apple", "plum", "leek" }, list.Select(u => u.name));
        Assert.All(list, u => Assert.Null(u.full_json));
        Assert.All(list, u => Assert.Null(u.category));
    }

    [Fact]
    public void BaseResultPageListReturnsAFailedResultInsteadOfThrowing()
    {
        // The query error is caught and returned as a result with state false, the type name in
        // the message and no data.
        var result = new DbContext<LibsDbMissing>().BaseResultPageList(new BasePageListRequest());
        Assert.False(result.state);
        Assert.Contains("LibsDbMissing", result.message);
        Assert.Null(result.data);
        Assert.Equal("not found", new BaseResult<int>(404, "not found").message);
        var paged = new BasePageListResult<LibsDbItem>(404, "not found");
        Assert.False(paged.state);
        Assert.Equal("not found", paged.message);
    }
}
