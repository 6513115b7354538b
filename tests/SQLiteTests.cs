using System;
using System.IO;
using Jalmevik.Data;
using Xunit;

// Jalmevik.Data.SQLite on a temporary database file.
public class SQLiteTests : IDisposable
{
    readonly string file = Path.GetTempFileName();
    readonly SQLite db = new SQLite();

    public SQLiteTests()
    {
        db.DBFile = file;
        db.Open();
        db.Execute("create table goods(id integer primary key, name varchar(20), qty int, amt decimal, price double, dt datetime, memo text)");
    }

    public void Dispose()
    {
        db.Close();
        File.Delete(file);
        File.Delete(file + ".sql");
    }

    [Fact]
    public void BaseCallsParametersAndTransactions()
    {
        var insert = db.ExecuteParameter("goods");
        insert.AddParameter("name", "苹果");
        insert.AddParameter("qty", 3);
        insert.AddParameter("amt", 2.5m);
        insert.AddParameter("price", 1.25);
        insert.AddParameter("dt", new DateTime(2024, 1, 5, 10, 11, 12));
        insert.AddParameter("memo", null);
        Assert.Equal(1, insert.Execute(0));
        var update = db.ExecuteParameter("goods");
        update.AddParameter("qty", 7);
        Assert.Equal(1, update.Execute(1));

        Assert.Equal(7, db.GetInt32("select qty from goods"));
        Assert.Equal(1, db.GetInt32("select count(*) from goods"));
        Assert.Equal(1L, db.GetInt64("select id from goods where name = {0}", db.ET("苹果")));
        Assert.Equal(2.5m, db.GetDecimal("select amt from goods"));
        Assert.Equal(1.25, db.GetDouble("select price from goods"));
        Assert.Equal(new DateTime(2024, 1, 5, 10, 11, 12), db.GetDateTime("select dt from goods"));
        Assert.Equal("苹果", db.GetString("select name from goods"));
        // NULL and no row give the getters' defaults.
        Assert.Equal(0, db.GetInt32("select memo from goods"));
        Assert.Equal("", db.GetString("select name from goods where id = 99"));
        Assert.Equal(new DateTime(1900, 1, 1), db.GetDateTime("select dt from goods where id = 99"));

        using (var dr = db.GetReader("select * from goods"))
        {
            Assert.True(dr.Read());
            Assert.Equal(7, dr.GetInt32("qty"));
            Assert.Equal(7, dr.GetInt32Null("qty"));
            Assert.Equal(0, dr.GetInt32Null("memo"));
            Assert.Equal(1L, dr.GetInt64("id"));
            Assert.Equal(2.5m, dr.GetDecimal("amt"));
            Assert.Equal(1.25, dr.GetDouble("price"));
            Assert.Equal("苹果", dr.GetString("name"));
            Assert.Equal("", dr.GetStringNull("memo"));
            Assert.Equal(new DateTime(2024, 1, 5, 10, 11, 12), dr.GetDateTime("dt"));
        }
        Assert.Equal(1, db.GetTable("select * from goods").Rows.Count);
        Assert.True(db.Exists("select 1 from goods where qty = 7"));
        Assert.False(db.Exists("select 1 from goods where qty = 8"));

        Assert.Equal(2, db.ExecuteTransaction("insert into goods(name) values('a'); insert into goods(name) values('b')"));
        Assert.ThrowsAny<Exception>(() => db.ExecuteTransaction("insert into goods(name) values('c'); insert into nope values(1)"));
        Assert.Equal(3, db.GetInt32("select count(*) from goods"));
    }

    [Fact]
    public void ObjectsScriptsInsertTextAndCompress()
    {
        Assert.True(db.ExistsObject("GOODS"));
        Assert.False(db.ExistsObject("goods", "view"));
        Assert.False(db.ExistsObject("go'ods", "table"));
        Assert.True(db.TBColumnExists("goods", "qty"));
        Assert.False(db.TBColumnExists("goods", "stock"));

        var script = file + ".sql";
        File.WriteAllText(script, "create table t2(id int primary key, name varchar(20), dt datetime, ok boolean)\n\n"
            + "insert into t2 values(1, 'O''Hara', '2024-01-05 10:11:12', 1)\ninsert into t2 values(2, null, null, 0)\n");
        Assert.True(db.ExecuteSQLFile(script));
        File.WriteAllText(script, "insert into t2 values(3, 'c', null, 0)\ninsert into nope values(1)\n");
        Assert.ThrowsAny<Exception>(() => db.ExecuteSQLFile(script));
        Assert.Equal(2, db.GetInt32("select count(*) from t2"));
        Assert.False(db.ExecuteSQLFile(script + ".missing"));

        string sql;
        using (var dr = db.GetReader("select * from t2 order by id"))
            sql = db.DataReaderToInsertSQL(dr, "t3");
        Assert.Equal("insert into t3(id,name,dt,ok) values(1,'OHara','2024-01-05 10:11:12.000',1);\n"
            + "insert into t3(id,name,dt,ok) values(2,null,null,0);\n", sql);
        db.Execute("create table t3(id int primary key, name varchar(20), dt datetime, ok boolean)");
        db.ExecuteTransaction(sql);
        Assert.Equal("OHara", db.GetString("select name from t3 where id = 1"));
        using (var dr = db.GetReader("select id from t2 where id = 2"))
            Assert.Equal("insert or replace  into t3(id) values(2);\n", db.DataReaderToInsertSQL(dr, "t3", "UPDATE", "id", "YES"));
        using (var dr = db.GetReader("select id from t2 where id = 2"))
            Assert.Equal("delete from t3 where 1=1  and id = 2;\ninsert into t3(id) values(2);\n", db.DataReaderToInsertSQL(dr, "t3", "UPDATE", "id", "NO"));

        db.Execute("drop table t3");
        long before = new FileInfo(file).Length;
        db.CompressDatabase();
        Assert.True(new FileInfo(file).Length < before);
    }
}
