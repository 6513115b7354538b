/*
 * Exercises the file helpers of base_function and NoName inside a temporary folder that the
 * constructor creates and Dispose deletes. Because xUnit builds a new instance for each test,
 * every test gets its own folder. The tests cover reading text in the encoding detected from its
 * bytes, writing, appending and BOM marking, and recursive listing and deletion. They also check
 * file info for present and missing files, and the Base64, hex, hashing and SetEncrypt/DecEncrypt
 * helpers.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Jalmevik;
using Jalmevik.Forest;
using Xunit;

// Files, encodings and the small codes of NoName and base_function.
public class FileTests : IDisposable
{
    /// <summary>
    /// The Guid in the name keeps instances and parallel runs from sharing a folder.
    /// </summary>
    readonly string dir = Path.Combine(Path.GetTempPath(), "files-" + Guid.NewGuid().ToString("N"));

    public FileTests() { Directory.CreateDirectory(dir); }

    public void Dispose() { if (Directory.Exists(dir)) Directory.Delete(dir, true); }

    [Fact]
    public void TextIsReadInTheEncodingItWasWritten()
    {
        const string text = "货号 A01\r\n价格 12.5";
        // These are UTF-8 with and without a BOM, UTF-16 little-endian and UTF-16 big-endian.
        // GetType must report each writer's code page, so even a BOM-less UTF-8 file has to be
        // recognised from its bytes.
        var kinds = new[] { new UTF8Encoding(true), new UTF8Encoding(false), Encoding.Unicode, Encoding.BigEndianUnicode };
        for (int i = 0; i < kinds.Length; i++)
        {
            var f = Path.Combine(dir, i + ".txt");
            File.WriteAllText(f, text, kinds[i]);
            Assert.Equal(text, base_function.readFile(f));
            Assert.Equal(kinds[i].CodePage, NoName.GetType(f).CodePage);
        }
        // Here 0x80 is a continuation byte with no lead byte before it, which is not valid UTF-8,
        // so IsUTF8Byte must say false.
        File.WriteAllBytes(Path.Combine(dir, "bad.txt"), new byte[] { 0x41, 0x80, 0x41 });
        Assert.False(NoName.IsUTF8Byte(Path.Combine(dir, "bad.txt")));
        // A missing file reads as an empty string rather than throwing.
        Assert.Equal("", base_function.readFile(Path.Combine(dir, "none.txt")));
    }

    [Fact]
    public void WritingAppendingAndMarkingUtf8()
    {
        var f = Path.Combine(dir, "a.txt");
        var bom = new byte[] { 0xEF, 0xBB, 0xBF };
        // ue_writeFile replaces the file's contents: after the second write only the new text
        // remains, with no BOM.
        Assert.True(base_function.ue_writeFile(f, "旧"));
        Assert.True(base_function.ue_writeFile(f, "中文"));
        Assert.Equal(Encoding.UTF8.GetBytes("中文"), File.ReadAllBytes(f));
        // The second call finds the BOM already there and adds nothing, yet it still returns true.
        Assert.True(base_function.FileAppendBOM(f));
        Assert.True(base_function.FileAppendBOM(f));
        Assert.Equal(bom.Concat(Encoding.UTF8.GetBytes("中文")), File.ReadAllBytes(f));
        // The read-back shows that AppendFile puts a line break before the appended text, and that
        // readFile drops the BOM.
        base_function.AppendFile(f, "A");
        Assert.Equal("中文" + Environment.NewLine + "A", base_function.readFile(f));
        Assert.False(base_function.FileAppendBOM(Path.Combine(dir, "none.txt")));
        // Writing into a folder that does not exist returns false; the folder is not created.
        Assert.False(base_function.ue_writeFile(Path.Combine(dir, "no", "b.txt"), "x"));

        var ansi = Path.Combine(dir, "ansi.txt");
        // The file starts as bytes in Encoding.Default, and AnsiToUTF8 rewrites it as UTF-8 with a
        // BOM.
        File.WriteAllBytes(ansi, Encoding.Default.GetBytes("价格 12.5"));
        base_function.AnsiToUTF8(ansi);
        Assert.Equal(bom.Concat(Encoding.UTF8.GetBytes("价格 12.5")), File.ReadAllBytes(ansi));
    }

    [Fact]
    public void DirectoriesAreListedOnceAndDeletedWhole()
    {
        Directory.CreateDirectory(Path.Combine(dir, "t", "sub.d"));
        foreach (var n in new[] { "a.txt", "b.dat", "sub.d/c.txt" }) File.WriteAllText(Path.Combine(dir, "t", n), n);
        // A read-only file in a subfolder makes DeleteDirectory below prove it can remove such
        // files too.
        File.SetAttributes(Path.Combine(dir, "t", "sub.d", "c.txt"), FileAttributes.ReadOnly);
        // The default search goes into subfolders. The folder sub.d matches "*.*" by name but must
        // not be listed, because only files are returned.
        var all = base_function.GetDirectoryFileList(Path.Combine(dir, "t"), "*.*").Select(Path.GetFileName).OrderBy(n => n);
        Assert.Equal(new[] { "a.txt", "b.dat", "c.txt" }, all);
        // "*.txt" matches a.txt and sub.d/c.txt, giving 2; with TopDirectoryOnly only a.txt
        // remains.
        Assert.Equal(2, base_function.GetDirectoryFileList(Path.Combine(dir, "t"), "*.txt").Count);
        Assert.Equal(new[] { "a.txt" }, base_function.GetDirectoryFileList(Path.Combine(dir, "t"), "*.txt", SearchOption.TopDirectoryOnly)
            .Select(Path.GetFileName));
        Assert.Empty(base_function.GetDirectoryFileList(Path.Combine(dir, "none"), "*.*"));

        var zf = base_function.GetFileInfo(Path.Combine(dir, "t", "sub.d", "c.txt"));
        // path keeps a trailing backslash, and Name is FileName without its extension.
        Assert.True(zf.path.EndsWith("t\\sub.d\\") && zf.FileName == "c.txt" && zf.extension == ".txt" && zf.Name == "c");
        // The size is 11 bytes because the file's text is its own relative name, "sub.d/c.txt".
        Assert.Equal(11, zf.FileSize);
        var missing = base_function.GetFileInfo(Path.Combine(dir, "none.dll"));
        // A missing file gives fixed fallback values for the time and for the version ("0.0")
        // instead of an exception.
        Assert.Equal(new DateTime(1990, 1, 1), missing.moditime);
        Assert.Equal("0.0", missing.Version);

        Assert.True(base_function.DeleteDirectory(Path.Combine(dir, "t")));
        Assert.False(Directory.Exists(Path.Combine(dir, "t")));
        // Deleting a folder that is already gone still returns true.
        Assert.True(base_function.DeleteDirectory(Path.Combine(dir, "t")));
        Directory.CreateDirectory(Path.Combine(dir, "u", "v"));
        File.WriteAllText(Path.Combine(dir, "u", "v", "w.txt"), "w");
        File.SetAttributes(Path.Combine(dir, "u", "v", "w.txt"), FileAttributes.ReadOnly);
        // DeleteFolder removes the whole tree even though a nested file is read-only.
        base_function.DeleteFolder(Path.Combine(dir, "u"));
        Assert.False(Directory.Exists(Path.Combine(dir, "u")));
    }

    [Fact]
    public void CodesAndPaths()
    {
        Assert.Equal("YWJj", base_function.Base64("abc"));
        // The non-ASCII round trip shows that Base64 and UnBase64 use the same text encoding.
        Assert.Equal("中文a", base_function.UnBase64(base_function.Base64("中文a")));
        // The result is compared as 32 lowercase hex digits.
        Assert.Equal("4144e195f46de78a3623da7364d04f11", NoName.MD5EncodeString("a"));
        // The call takes 2 bytes starting at index 1, which are 10 and 255, giving lowercase
        // "0aff".
        Assert.Equal("0aff", NoName.BytesToHexString(new byte[] { 1, 10, 255, 3 }, 1, 2));
        var secret = NoName.SetEncrypt(19960901, "店长 pass1");
        // DecEncrypt is given 0, not the number SetEncrypt was given, and still returns the
        // original text.
        Assert.Equal("店长 pass1", NoName.DecEncrypt(0, secret));
        // Input of only two bytes gives null rather than an exception.
        Assert.Null(NoName.DecEncrypt(0, Convert.ToBase64String(new byte[] { 1, 8 })));
        Assert.Null(NoName.BYEEncrypt(1, "x"));
        // GetQuoteID returns the text inside square brackets, or the whole text when there are no
        // brackets.
        Assert.Equal("A01", NoName.GetQuoteID("[A01]门店"));
        Assert.Equal("A01", NoName.GetQuoteID("A01"));
    }
}
