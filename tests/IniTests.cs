/*
 * Checks base_function's ini readers on one fixed text written to a temporary file. The readers
 * under test build connection strings for a section in two forms, list section names, and return
 * the raw lines of one section. For the [Local] section, whose DBMS is SQLite, only the DBParm
 * path goes into the string.
 */
using System.IO;
using Jalmevik.Forest;
using Xunit;

// Ini settings and the connection strings built from them.
public class IniTests
{
    const string Ini = "; shop settings\r\n[main]\r\ndbms = MariaDB\r\nSERVER=127.0.0.1\r\n;ServerPort=1\r\nServerPort=3307\r\n"
        + "ServerPort=3308\r\nLogID=shop\r\nLogPass=secret\r\nDriver=MariaDB ODBC 3.1 Driver\r\n\r\n[Local]\r\nDBMS=SQLite\r\nDBParm=/data/shop.db\r\n";

    [Fact]
    public void ConnectionStringComesFromTheIni()
    {
        var ini = Path.GetTempFileName();
        try
        {
            File.WriteAllText(ini, Ini);
            // Sections and keys in any case, ';' comments skipped, the first of two keys wins,
            // a missing key gives its default (Database: wumis).
            Assert.Equal("Data Source=127.0.0.1;Port=3307;User ID=shop;pooling=no;Password=secret;Database=wumis",
                base_function.GenarateConnectionString(ini));
            // The third argument selects the ODBC form, which takes its driver name from Driver.
            // The section is found even when it is written as "MAIN".
            Assert.Equal("DRIVER={MariaDB ODBC 3.1 Driver}; SERVER=127.0.0.1;DATABASE=wumis;UID=shop;PWD=secret;PORT=3307;OPTION=67108864; ",
                base_function.GenarateConnectionString(ini, "MAIN", "ODBC"));
            Assert.Equal("data source=/data/shop.db", base_function.GenarateConnectionString(ini, "local"));
            // A missing ini file gives an empty string.
            Assert.Equal("", base_function.GenarateConnectionString(ini + ".missing"));
        }
        finally { File.Delete(ini); }
    }

    [Fact]
    public void SectionsAndTheirLinesAreListed()
    {
        var ini = Path.GetTempFileName();
        try
        {
            File.WriteAllText(ini, Ini + "[]\r\n[Pos]\r\n");
            // The empty header "[]" is left out, and names keep the case they have in the file.
            Assert.Equal(new[] { "main", "Local", "Pos" }, base_function.ProFileSection(ini));
            // The section's lines come back with their CRLF endings, up to the next header, which
            // here is "[]".
            Assert.Equal("DBMS=SQLite\r\nDBParm=/data/shop.db\r\n", base_function.GetIniSectionMessage(ini, "Local"));
            // An unknown section gives an empty string.
            Assert.Equal("", base_function.GetIniSectionMessage(ini, "None"));
        }
        finally { File.Delete(ini); }
    }
}
