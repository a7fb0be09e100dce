// Writes a few rows into a fresh SQLite file through DbContext<T> and prints one filtered, sorted page.
using ElviTor.Libs.Common;
using ElviTor.Libs.DataBase;
using Microsoft.Data.Sqlite;

// A fresh, uniquely named folder keeps runs from sharing a database file.
var folder = Path.Combine(Path.GetTempPath(), "LibsExample-" + Guid.NewGuid().ToString("N"));
Directory.CreateDirectory(folder);
var connectString = "Data Source=" + Path.Combine(folder, "example.db");
using (var connection = new SqliteConnection(connectString))
{
    connection.Open();
    using var command = connection.CreateCommand();
    // The table is created by hand first; its columns carry the names of Fruit's properties.
    command.CommandText = "CREATE TABLE Fruit (id INTEGER PRIMARY KEY AUTOINCREMENT, create_time TEXT, update_time TEXT, name TEXT, color TEXT, price INTEGER)";
    command.ExecuteNonQuery();
}

// Must be set before Init; an empty DbType in the config means SQLite.
AppsettingsUtility.Config.DbConnectString = connectString;
DataBase.Init("");
var fruits = new DbContext<Fruit>();
foreach (var (name, color, price) in new[] { ("apple", "red", 5), ("banana", "yellow", 3), ("cherry", "red", 12), ("lemon", "yellow", 4), ("plum", "purple", 7) })
{
    fruits.Insert(new Fruit { name = name, color = color, price = price });
}
Console.WriteLine($"{fruits.GetList().Count} rows in {connectString}");

// Fruit priced above 3, most expensive first, two to a page.
for (int page = 1; page <= 2; page++)
{
    // Going by the rows inserted, banana is dropped and four rows match: cherry 12 and plum 7 on
    // page 1, apple 5 and lemon 4 on page 2.
    var result = fruits.PageList(new FruitRequest { price = "gt-3", sort = "-price", page = page, size = 2 });
    Console.WriteLine($"page {result.page} of {result.total} matching rows:");
    foreach (var fruit in result.list)
    {
        Console.WriteLine($"  #{fruit.id} {fruit.name,-7} {fruit.color,-7} {fruit.price,3}");
    }
}

// Red fruit whose name has an "e", only the name and price columns.
var red = fruits.PageList(new FruitRequest { color = "red", name = "e", fields = "name,price" });
// Going by the data, apple (5) and cherry (12) match: both are red and contain "e".
Console.WriteLine("red with an e: " + string.Join(", ", red.list.Select(u => $"{u.name} ({u.price})")));

// Pooled connections keep the database file open, which can make Directory.Delete fail, so the
// client is dropped and the pools cleared first.
DataBase._db = null;
SqliteConnection.ClearAllPools();
Directory.Delete(folder, true);

public class Fruit : BaseDbModel
{
    public string name { get; set; }
    public string color { get; set; }
    public int price { get; set; }
}

public class FruitRequest : BasePageListRequest
{
    /// <summary>
    /// Marks name for substring matching rather than equality.
    /// </summary>
    [Like]
    public string name { get; set; }
    public string color { get; set; }
    /// <summary>
    /// A string, so it can carry an operator prefix such as "gt-3".
    /// </summary>
    public string price { get; set; }
}
