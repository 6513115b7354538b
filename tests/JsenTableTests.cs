/*
 * Tests JsenTable on rows read from a SQLite file. The constructor fills the file with one row
 * covering each column type and one all-null row, and Dispose closes and deletes it. Serialize
 * writes a header (version, name, row count, options) and a tab-separated column list of name:type
 * letter, optionally followed by database and CLR type names. Deserialize reads the text back into
 * typed rows, or, on request, keeps the row text unparsed in RowsRaw. A second, headerless plain
 * form escapes control characters so that each row stays on one line.
 */
using System;
using System.IO;
using Jalmevik.Data;
using Xunit;

// JsenTable text form of a reader, and back.
public class JsenTableTests : IDisposable
{
    readonly string file = Path.GetTempFileName();
    readonly SQLite db = new SQLite();

    public JsenTableTests()
    {
        db.DBFile = file;
        db.Open();
        db.Execute("create table j(i int, sm smallint, l bigint, d double, m decimal, t datetime, b blob, s varchar(20))");
        // The text holds a tab, a newline and a carriage return, to check that they survive a
        // format that separates fields by tabs and rows by newlines.
        db.Execute("insert into j values(1, 2, 9000000000, 1.25, 2.5, '2024-01-05 10:11:12', x'0aff', 'a\tb\nc\rd')");
        db.Execute("insert into j values(null, null, null, null, null, null, null, null)");
    }

    public void Dispose()
    {
        db.Close();
        File.Delete(file);
        File.Delete(file + ".txt");
    }

    [Fact]
    public void SerializeAndDeserializeEverySupportedType()
    {
        string text;
        using (var dr = db.GetReader("select * from j"))
            text = JsenTable.Serialize(dr, JsenTableSerializeOptionEnum.dbtype | JsenTableSerializeOptionEnum.clrtype);
        Assert.StartsWith("V1\n\n2\ndbtype, clrtype\n0\ni:I,INT,Int32\tsm:I,smallint,Int16\tl:L,bigint,Int64\td:D,double,Double\t"
            + "m:M,decimal,Decimal\tt:T,datetime,DateTime\tb:B,BLOB,Byte[]\ts:S,varchar(20),String\n", text);

        var table = JsenTable.Deserialize(new StringReader(text));
        Assert.Equal(2, table.Rows.Length);
        Assert.Equal(8, table.Columns.Length);
        var row = table[0];
        // Lookup by name ignores case, so "I" finds column i.
        Assert.Equal(1, row.GetInt32("I"));
        Assert.Equal(2, row.GetInt32(1));
        Assert.Equal(9000000000L, row.GetInt64("l"));
        // GetInt64 widens the Int32 column.
        Assert.Equal(1L, row.GetInt64("i"));
        Assert.Equal(1.25, row["d"]);
        Assert.Equal(2.5m, row.GetDecimal("m"));
        Assert.Equal(new DateTime(2024, 1, 5, 10, 11, 12), row.GetDateTime("t"));
        Assert.Equal(new byte[] { 0x0a, 0xff }, row.GetBytes("b"));
        Assert.Equal("a\tb\nc\rd", row.GetString("s"));
        Assert.Equal("a\tb\nc\rd", table.GetItemString(0, "s"));
        Assert.Equal("sm", row.GetName(1));
        Assert.Equal(7, row.GetOrdinal("S"));
        Assert.Equal("M", row.GetJsenTypeName("m"));
        Assert.Equal("decimal", row.GetDbTypeName("m"));
        Assert.Equal("Decimal", row.GetClrTypeName(4));
        Assert.False(row.IsDBNull("s"));
        for (int i = 0; i < 8; i++)
            Assert.True(table[1].IsDBNull(i));

        // With true the rows stay unparsed: Rows is null and RowsRaw holds the data lines. In that
        // text the datetime is written as 01/05/2024 10:11:12, the blob as hex "0AFF", each null
        // as a backquote, and the control characters of s are left as they are.
        var raw = JsenTable.Deserialize(new StringReader(text), true);
        Assert.Null(raw.Rows);
        Assert.Equal("1\t2\t9000000000\t1.25\t2.5\t01/05/2024 10:11:12\t0AFF\ta\tb\nc\rd\n`\t`\t`\t`\t`\t`\t`\t`", raw.RowsRaw);

        using (var dr = db.GetReader("select i from j where 1 = 0"))
            text = JsenTable.Serialize(dr, JsenTableSerializeOptionEnum.none);
        // An empty result ends right after the column list with no newline, and the "none" option
        // writes only the type letter.
        Assert.Equal("V1\n\n0\nnone\n0\ni:I", text);
        table = JsenTable.Deserialize(new StringReader(text));
        Assert.Empty(table.Rows);
        Assert.Single(table.Columns);
        // An empty column line gives a table with no columns.
        Assert.Empty(JsenTable.Deserialize(new StringReader("V1\nname\n0\nnone\n0\n")).Columns);
        // Only version V1 can be read; V2 throws NotSupportedException.
        Assert.Throws<NotSupportedException>(() => JsenTable.Deserialize(new StringReader("V2\n")));
        // A bool column has no type letter.
        var flags = new System.Data.DataTable();
        flags.Columns.Add("flag", typeof(bool));
        Assert.Throws<NotSupportedException>(() => JsenTable.Serialize(flags.CreateDataReader(), JsenTableSerializeOptionEnum.none));
    }

    [Fact]
    public void PlainTextForms()
    {
        using (var dr = db.GetReader("select i, s, d, m from j"))
            Assert.Equal("1\ta\ab\vc\bd\t1.25\t2.5\n\t\t\t\n", JsenTable.Serialize(dr));
        // The file is filled with 99 characters first, so the check shows that Serialize to a path
        // overwrites the file rather than appending.
        File.WriteAllText(file + ".txt", new string('x', 99));
        using (var dr = db.GetReader("select i, s, d, m from j"))
            JsenTable.Serialize(dr, file + ".txt");
        Assert.Equal("1\ta\ab\vc\bd\t1.25\t2.5\n\t\t\t\n", File.ReadAllText(file + ".txt"));
    }
}
