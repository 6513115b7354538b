using System;
using System.IO;
using System.Linq;
using Jalmevik.Forest;
using Xunit;

// Forest.SQLDbConnection opened from an ini file, on MariaDB and on SQLite.
public class SQLDbConnectionTests : IDisposable
{
    readonly string dir = Path.Combine(Path.GetTempPath(), "data_j10_" + Guid.NewGuid().ToString("N"));
    readonly string ini;

    public SQLDbConnectionTests()
    {
        Directory.CreateDirectory(dir);
        var server = Environment.GetEnvironmentVariable("BACKEND_MARIADB").Split(':');
        ini = Path.Combine(dir, "Unimass.ini");
        File.WriteAllText(ini, "[Main]\r\nDBMS=MariaDB\r\nServer=" + server[0] + "\r\nServerPort=" + server[1]
            + "\r\nDatabase=backend_test\r\nLogid=backend\r\nLogPass=backend\r\n[Local]\r\nDBMS=SQLite\r\n");
    }

    public void Dispose()
    {
        Directory.Delete(dir, true);
    }

    SQLDbConnection OpenMariaDB()
    {
        var db = new SQLDbConnection();
        db.Open(ini, "Main");
        return db;
    }

    SQLDbConnection OpenSQLite()
    {
        var db = new SQLDbConnection { DBFile = Path.Combine(dir, "local.db") };
        db.Open(ini, "Local");
        return db;
    }

    static string Rows(SQLDbConnection db, string sql)
    {
        return string.Join(";", db.GetTable(sql).Rows.Cast<System.Data.DataRow>().Select(r => string.Join("|", r.ItemArray)));
    }

    [Fact]
    public void CopiesRowsAndDescribesTablesFromIniConnections()
    {
        var my = OpenMariaDB();
        var lite = OpenSQLite();
        try
        {
            Assert.True(my.IsConnected && lite.IsConnected);
            Assert.Equal("gbk_chinese_ci", my.GetString("select @@collation_connection"));
            my.Execute("drop table if exists data_j10_goods");
            my.Execute("create table data_j10_goods(id int primary key, name varchar(20), qty decimal(10,2), dt datetime)");
            lite.Execute("create table goods(id int primary key, name varchar(20), qty decimal(10,2), dt datetime)");
            lite.Execute("insert into goods values(1, '苹果', 1.5, '2024-01-05 10:11:12')");
            lite.Execute("insert into goods values(2, 'pear', null, null)");

            Assert.Equal(2, my.DataReaderInsertToTable(lite.GetReader("select * from goods"), "data_j10_goods"));
            // A failed row rolls its batch back: the next call can begin a transaction of its own.
            Assert.ThrowsAny<Exception>(() => my.DataReaderInsertToTable(lite.GetReader("select * from goods"), "data_j10_goods"));
            lite.Execute("update goods set qty = 9 where id = 2");
            Assert.Equal(2, my.DataReaderInsertToTable(lite.GetReader("select * from goods"), "data_j10_goods", "MARIADB", "UPDATE", "id"));
            Assert.Equal("1|苹果|1.50|01/05/2024 10:11:12;2|pear|9.00|", Rows(my, "select * from data_j10_goods order by id"));
            Assert.Equal(1, lite.DataReaderInsertToSQLiteTable(my.GetReader("select id, name from data_j10_goods where id = 2"), "goods"));
            using (var dr = lite.GetReader("select id, name from goods where id = 2"))
                Assert.Equal("update goods set name = 'pear' where 1=1  and id = 2;\r\n", my.DataReaderToUpdateSQL(dr, "goods", "ID"));
            string file = "", fields = null;
            using (var dr = lite.GetReader("select id, name from goods where id = 2"))
                Assert.True(lite.DataReaderToBulkOutFile(dr, ref file, ref fields));
            Assert.Equal("'2','pear'\n", File.ReadAllText(file));
            File.Delete(file);

            using (var dr = my.GetReader("select * from data_j10_goods order by id"))
                Assert.Equal("{\"id\":1,\"name\":\"苹果\",\"qty\":1.50,\"dt\":\"2024-01-05 10:11:12.000\"}\n"
                    + "{\"id\":2,\"name\":\"pear\",\"qty\":9.00,\"dt\":\"1900-01-01\"}\n", my.DataReaderToJson(dr));
            using (var dr = lite.GetReader("select id, name, qty from goods order by id"))
                Assert.StartsWith("insert into data_j10_goods(id,qty) values", my.BuildMariaDBInsertStatement(dr, "data_j10_goods", "insert without=name"));
            using (var dr = lite.GetReader("select id, name, qty from goods order by id"))
                Assert.Equal("id\tname\tqty\n1\t苹果\t1.5\n2\tpear\t\n", lite.ConvertToText(dr, "withheader"));

            my.Execute("create index data_j10_ix on data_j10_goods(name)");
            Assert.Equal("create table data_j10_goods(\r\nid int NOT NULL  primary key ,name varchar(20) NULL ,qty decimal(10,2) NULL ,dt datetime NULL );"
                + "create index data_j10_ix on data_j10_goods(name);", my.GetMariaDBTableSyntax("data_j10_goods"));
            Assert.Equal("", my.GetMariaDBTableSyntax("data_j10_none"));
            var keys = my.DecribeTableKeycolumn("data_j10_goods");
            Assert.Equal(",id", keys);
            Assert.Equal("insert into data_j10_goods(id,name,qty) values(5,'O''K',2.5)\r\n\r\n"
                + "insert into data_j10_goods(id,name,qty) values(6,'',null)\r\n\r\n",
                my.TextGenerateSQL("id\tname\tqty\n5\tO'K\t2.5\n6\t\t\n", "data_j10_goods"));
            Assert.Equal("delete data_j10_goods where 1=1  and id = 7\r\ninsert into data_j10_goods(name,id) values('x',7)\r\n\r\n",
                my.TextGenerateSQL("name\tid\nx\t7\n", "data_j10_goods", "update", keys));
            Assert.Equal("delete data_j10_goods where 1=1  and id = 7\r\ninsert into data_j10_goods(id,name) values(7,'x')\r\n\r\n",
                my.TextGenerateSQL("id\tname\n7\tx\n", "data_j10_goods", "update", "id"));
            Assert.Equal("insert into data_j10_goods(id) values(7)\r\n\r\n", my.TextGenerateSQL("id\n7\n", "data_j10_goods", "update"));

            Assert.True(my.ExistsObject("data_j10_goods", "U"));
            Assert.False(my.ExistsObject("data_j10_goods", "V"));
            Assert.True(lite.ExistsObject("GOODS", "table"));
            Assert.False(lite.ExistsObject("goods", "view"));

            lite.Execute("create table company(code varchar(10))");
            Assert.Equal("500001", lite.get_billid("company"));
            lite.Execute("insert into company values('500123')");
            Assert.Equal("500124", lite.get_billid("company"));
            Assert.Equal("", lite.get_billid("goods"));
        }
        finally
        {
            my.Execute("drop table if exists data_j10_goods");
            my.Close();
            lite.Close();
        }
    }

    [Fact]
    public void ExecuteZipPackageRunsScriptsByFolder()
    {
        var db = OpenMariaDB();
        try
        {
            db.Execute("drop table if exists data_j10_z; drop table if exists data_j10_zold; drop procedure if exists data_j10_zp");
            db.Execute("create table data_j10_zold(id int)");
            var zip = Path.Combine(dir, "package.zip");
            using (var z = new Ionic.Zip.ZipFile())
            {
                z.AddEntry("table/data_j10_z.sql", "create table data_j10_z(id int primary key, name varchar(10))");
                z.AddEntry("table/data_j10_zold.sql", "create table data_j10_zold(id int)");
                z.AddEntry("sqlupdate/rows.sql", "insert into data_j10_z values(1, 'a');\r\ninsert into data_j10_z values(1, 'dup');\r\ninsert into data_j10_z values(2, 'b');\r\n");
                z.AddEntry("proc/data_j10_zp.sql", "delimiter $$\r\ncreate procedure data_j10_zp() begin select 1; end$$\r\n");
                z.AddEntry("proc/bad.sql", "insert into data_j10_nope values(1)");
                z.Save(zip);
            }
            var temp = Path.Combine(dir, "script");
            Directory.CreateDirectory(temp);
            var result = db.ExecuteZipPackage(zip, ref temp, "", "table,sqlupdate,proc");
            // Only the bad script is reported; the existing table's script is skipped.
            Assert.Equal(zip + "\r\n" + Path.Combine(temp, "proc", "bad.sql") + "\r\nTable 'backend_test.data_j10_nope' doesn't exist", result);
            Assert.Equal("1|a;2|b", Rows(db, "select * from data_j10_z order by id"));
            Assert.True(db.ExistsObject("data_j10_zp", "P"));
            Assert.Throws<InvalidOperationException>(() => new SQLDbConnection { DBMS = "MariaDB" }.ExecuteProc("execute data_j10_zp"));
        }
        finally
        {
            db.Execute("drop table if exists data_j10_z; drop table if exists data_j10_zold; drop procedure if exists data_j10_zp");
            db.Close();
        }
    }

    [Fact]
    public void FormatSQLSyntaxPerDialect()
    {
        // A DBMS is set: with none, the finalizer builds an OleDbConnection, which Mono lacks.
        var db = new SQLDbConnection { DBMS = "MariaDB" };
        Assert.Equal("select ifnull(qty,0), now(), date_add(now(), INTERVAL 1 day) from t",
            db.FormatSQLSyntax("select isnull(qty,0), getdate(), dateadd(dd,1,getdate()) from t", "MariaDB"));
        Assert.Equal("select concat(code,'-',name)  as title from t", db.FormatSQLSyntax("select code+'-'+name as title from t", "MYSQL"));
        Assert.Equal("select a from t1 \r\nunion all\r\n select b from t2 where now() > x",
            db.FormatSQLSyntax("select a from t1 union all select b from t2 where getdate() > x", "MariaDB"));
        Assert.Matches(@"^select total\(qty\), '\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3}' from t$", db.FormatSQLSyntax("select sum(qty), getdate() from t", "SQLITE"));
        Assert.Equal("select dateadd(day, 1,getdate()), convert(char(10),dt,102) from t",
            db.FormatSQLSyntax("select date_add(now(), INTERVAL 1 day), date_format(dt,'%Y-%m-%d') from t", "MSSQL"));
        Assert.Equal("select isnull(qty,0), getdate(), a+b, 'x' from t", db.FormatSQLSyntax("select ifnull(qty,0), now(), a||b, \"x\" from t", "MSSQL"));
        Assert.Equal("select isnull(qty,0), getdate(), @@sqlstatus from t", db.FormatSQLSyntax("select ifnull(qty,0), now(), @@fetch_status from t", "SYBASE"));
        Assert.Equal("select ifnull(qty,0) from t", db.FormatSQLSyntax("select ifnull(qty,0) from t", "ORACLE"));
    }
}
