/*
 * Tests Jalmevik.Data.MariaDB in two parts. Without a server, it parses host and port from Server
 * and builds the connection string. Against the database named by BACKEND_MARIADB, it covers the
 * typed getters, readers, transactions with SIGNAL errors, procedure calls, object lookup, and a
 * bulk export to a file that is loaded back into a second table. Each database test creates its
 * own data_j9_ objects and drops them in finally before closing the connection.
 */
using System;
using System.IO;
using Jalmevik;
using Jalmevik.Data;
using MySql.Data.MySqlClient;
using Xunit;

// Jalmevik.Data.MariaDB on the test command's MariaDB (BACKEND_MARIADB = "127.0.0.1:port").
public class MariaDBTests
{
    public static MariaDB Connect()
    {
        // Connect returns an open connection, and the caller closes it.
        var db = new MariaDB { Server = Environment.GetEnvironmentVariable("BACKEND_MARIADB"), Username = "backend", Password = "backend", Database = "backend_test" };
        db.Open();
        return db;
    }

    [Fact]
    public void ServerParsingAndConnectionString()
    {
        // A "host:port" Server is split, so Server reads back only the host and Port becomes 3307.
        var db = new MariaDB { Server = "db.local:3307", Username = "u" };
        Assert.Equal("db.local", db.Server);
        Assert.Equal(3307, db.Port);
        // An empty password and database are left out, and every part ends with ';'.
        Assert.Equal("Data Source=db.local;Port=3307;User ID=u;", db.ConnectionString);
        // A Server without a port keeps the port parsed earlier.
        db.Server = "other";
        db.Password = "p";
        db.Database = "d";
        Assert.Equal("Data Source=other;Port=3307;User ID=u;Password=p;Database=d;", db.ConnectionString);
        // Option is appended unchanged at the end.
        db.Option = "Allow User Variables=true;";
        Assert.Equal("Data Source=other;Port=3307;User ID=u;Password=p;Database=d;Allow User Variables=true;", db.ConnectionString);
        // Port 65536 and port 70000 are out of range, and a null Server is refused. After these
        // failed sets, Server and Port keep their old values.
        Assert.Throws<ArgumentOutOfRangeException>(() => db.Server = "h:65536");
        Assert.Throws<ArgumentOutOfRangeException>(() => db.Port = 70000);
        Assert.Throws<ArgumentNullException>(() => db.Server = null);
        Assert.Equal("other", db.Server);
        Assert.Equal(3307, db.Port);
    }

    [Fact]
    public void BaseCallsTransactionsProceduresAndObjects()
    {
        var db = Connect();
        try
        {
            db.Execute("drop table if exists data_j9_t; create table data_j9_t(id int primary key, name varchar(20), f float, d decimal(10,2), s smallint, dt datetime)");
            // Execute fills {0} with its argument, and ET turns the text into a literal that can
            // be placed in the SQL.
            db.Execute("insert into data_j9_t values(1, {0}, 1.5, 2.25, 4, '2024-01-05 10:11:12')", db.ET("中文"));
            Assert.Equal("中文", db.GetString("select name from data_j9_t"));
            Assert.Equal(1.5f, db.GetFloat("select f from data_j9_t"));
            Assert.Equal(2.25m, db.GetDecimal("select d from data_j9_t"));
            Assert.Equal(2.25, db.GetDouble("select d from data_j9_t"));
            Assert.Equal(4, db.GetInt32("select s from data_j9_t"));
            Assert.Equal(1, db.GetInt32("select count(*) from data_j9_t"));
            Assert.Equal(1L, db.GetInt64("select count(*) from data_j9_t"));
            // The getters convert the box the provider gives: int, decimal, long.
            Assert.Equal(1L, db.GetInt64("select id from data_j9_t"));
            Assert.Equal(2.25f, db.GetFloat("select d from data_j9_t"));
            Assert.Equal(1m, db.GetDecimal("select count(*) from data_j9_t"));
            Assert.Equal(new DateTime(2024, 1, 5, 10, 11, 12), db.GetDateTime("select dt from data_j9_t"));
            using (var dr = db.GetReader("select id, name from data_j9_t"))
            {
                Assert.True(dr.Read());
                Assert.Equal("中文", dr.GetString("name"));
            }
            Assert.Equal(1, db.GetTable("select * from data_j9_t").Rows.Count);
            Assert.True(db.Exists("select 1 from data_j9_t where id = 1"));
            Assert.False(db.Exists("select 1 from data_j9_t where id = 2"));

            // A SIGNAL with errno 1644 or 1234 rolls back and reaches the caller as a WarningException.
            Assert.Equal(2, db.ExecuteTransaction("insert into data_j9_t(id) values(2); insert into data_j9_t(id) values(3)"));
            var w = Assert.Throws<WarningException>(() => db.ExecuteTransaction("insert into data_j9_t(id) values(4); signal sqlstate '45000' set mysql_errno = 1644, message_text = '库存不足'"));
            Assert.Equal("WarningException:库存不足", w.Message);
            Assert.Throws<WarningException>(() => db.ExecuteTransaction("insert into data_j9_t(id) values(5); signal sqlstate '02001' set mysql_errno = 1234, message_text = 'x'"));
            // Any other error comes through as MySqlException. The missing table gives error
            // number 1146, and the insert before it is rolled back.
            var e = Assert.Throws<MySqlException>(() => db.ExecuteTransaction("insert into data_j9_t(id) values(6); insert into data_j9_nope values(1)"));
            Assert.Equal(1146, e.Number);
            // Only ids 1, 2 and 3 remain, because the inserts of 4, 5 and 6 were rolled back with
            // their failing statements.
            Assert.Equal(3, db.GetInt32("select count(*) from data_j9_t"));

            // Arguments bind by position as param1, param2; a procedure's call returns 0.
            db.Execute("drop procedure if exists data_j9_p; create procedure data_j9_p(param1 int, param2 int) insert into data_j9_t(id) values(param1 * param2)");
            // 7 and 10 bind to param1 and param2, so the procedure inserts id 70.
            Assert.Equal(0, db.ExecuteProcedure("data_j9_p", 7, 10));
            Assert.True(db.Exists("select 1 from data_j9_t where id = 70"));

            db.Execute("create or replace view data_j9_v as select id from data_j9_t");
            // The type letters are U for table, V for view, P for procedure and % for any; a table
            // is not reported as a view, and a view not as a table.
            Assert.True(db.ExistsObject("data_j9_t", "U"));
            Assert.False(db.ExistsObject("data_j9_v", "U"));
            Assert.True(db.ExistsObject("data_j9_v", "V"));
            Assert.False(db.ExistsObject("data_j9_t", "V"));
            Assert.True(db.ExistsObject("data_j9_p", "P"));
            Assert.False(db.ExistsObject("data_j9_t", "P"));
            Assert.True(db.ExistsObject("data_j9_p", "%"));
            Assert.True(db.ExistsObject("data_j9_v", "%"));
            // A name containing a quote and an or-condition is looked up as a plain name and finds
            // nothing.
            Assert.False(db.ExistsObject("data_j9_t' or '1'='1", "%"));
        }
        finally
        {
            db.Execute("drop view if exists data_j9_v; drop procedure if exists data_j9_p; drop table if exists data_j9_t");
            db.Close();
        }
    }

    [Fact]
    public void BulkOutFileLoadsBackChineseRows()
    {
        var db = Connect();
        string file = null;
        try
        {
            db.Execute("drop table if exists data_j9_src; drop table if exists data_j9_dst;"
                + "create table data_j9_src(id int primary key, name varchar(20), amt decimal(10,2), memo varchar(20), ok bit(1), dt datetime);"
                + "create table data_j9_dst like data_j9_src");
            // The rows hold a quote, a backslash, a newline, a comma inside text, bit values, and
            // nulls in decimal, text and datetime columns, so the test checks that each of these
            // survives the file.
            db.Execute("insert into data_j9_src values(1, {0}, 3.5, null, 1, '2023-07-01 09:00:00'), (2, {1}, null, 'x,y', 0, null)", db.ET("汉字'引号\\\\反斜"), db.ET("换\n行"));
            string fields;
            // file goes in as null and comes back holding the path that was written. fields
            // returns the backquoted column list that the load needs.
            db.BulkSelectIntoOutFile("select * from data_j9_src order by id", ref file, out fields);
            Assert.Equal("`id`,`name`,`amt`,`memo`,`ok`,`dt`", fields);
            // Fields are single-quoted and comma-separated, with quotes and backslashes escaped by
            // a backslash. Decimals keep their scale (3.5 becomes 3.50), and NULL is written as
            // \N.
            Assert.StartsWith("'1','汉字\\'引号\\\\反斜','3.50',\\N,", File.ReadAllText(file, Talderex.DefaultEncoding));
            db.BulkLoadDataInFile("data_j9_dst", fields, file);
            // Concatenating every column of both tables shows that the load reproduced all the
            // values; "ok + 0" turns the bit into a number.
            Assert.Equal(db.GetString("select group_concat(concat_ws('|', id, name, amt, memo, ok + 0, dt) order by id) from data_j9_src"),
                db.GetString("select group_concat(concat_ws('|', id, name, amt, memo, ok + 0, dt) order by id) from data_j9_dst"));
            // The two backslashes written in the insert are stored as one, and that one comes back
            // unchanged after the load.
            Assert.Equal("汉字'引号\\反斜", db.GetString("select name from data_j9_dst where id = 1"));
        }
        finally
        {
            db.Execute("drop table if exists data_j9_src; drop table if exists data_j9_dst");
            db.Close();
            if (file != null) File.Delete(file);
        }
    }
}
