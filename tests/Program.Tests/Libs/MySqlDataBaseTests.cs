/*
 * Runs the core DbContext operations against a live MySQL database reached over a Unix socket,
 * dropping and recreating the table before each test. The constructor switches
 * AppsettingsUtility.Config to the MySql type and clears the cached DataBase._db, so the next
 * context opens this connection. Dispose clears the cache again and restores the saved config.
 */
using ElviTor.Libs.Common;
using ElviTor.Libs.DataBase;
using MySqlConnector;
using Xunit;

namespace Program.Tests.Libs;

/// <summary>
/// The data access on MySQL, as configured by DbType: it needs the MariaDB server and the user that
/// tests/mysql-setup.sql makes (.ci/run and the README set them up).
/// </summary>
public class MySqlDataBaseTests : IDisposable
{
    private const string ConnectString = "Server=/run/mysqld/mysqld.sock;Protocol=Unix;User ID=elvitor;Password=elvitor;Database=elvitor_test";
    private readonly AppsettingsConfig _savedConfig = AppsettingsUtility.Config;

    public MySqlDataBaseTests()
    {
        using var connection = new MySqlConnection(ConnectString);
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = "DROP TABLE IF EXISTS LibsDbItem; CREATE TABLE LibsDbItem (id INT AUTO_INCREMENT PRIMARY KEY, create_time DATETIME, update_time DATETIME, "
            + "name VARCHAR(50), `key` VARCHAR(50), score INT, category VARCHAR(50), tag VARCHAR(50), full_json TEXT)";
        command.ExecuteNonQuery();
        AppsettingsUtility.Config = new AppsettingsConfig { DbType = "MySql", DbConnectString = ConnectString };
        // Without this reset, a database cached by an earlier test would be reused instead of the
        // MySQL connection.
        DataBase._db = null;
    }

    public void Dispose()
    {
        DataBase._db = null;
        AppsettingsUtility.Config = _savedConfig;
    }

    [Fact]
    public void DbContextWritesAndPagesRowsOnMySql()
    {
        var db = new DbContext<LibsDbItem>();
        Assert.True(db.Insert(new LibsDbItem { name = "apple", key = "k1", score = 5, category = "fruit" }));
        var id = db.InsertReturnIdentity(new LibsDbItem { name = "pear", key = "k2", score = 9, category = "fruit" });
        db.Insert(new LibsDbItem { name = "leek", key = "k3", score = 7, category = "veg" });

        // Only apple and pear are fruit, and descending score puts pear 9 before apple 5.
        var page = db.PageList(new LibsDbItemRequest { category = "fruit", sort = "-score" });
        Assert.Equal(2, page.total);
        Assert.Equal(new[] { "pear", "apple" }, page.list.Select(u => u.name));

        var pear = db.GetById(id);
        pear.score = 1;
        Assert.True(db.Update(pear));
        // The update is read back by key to show that it reached the stored row.
        Assert.Equal(1, db.GetByKey("k2").score);
        Assert.True(db.Delete(id));
        // After the delete, a lookup by name finds nothing and returns null.
        Assert.Null(db.GetByName("pear"));
    }
}
