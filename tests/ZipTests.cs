/*
 * Each test gets a fresh temp folder holding src with a UTF-8 text file, a binary file, and
 * sub/a.txt. Dispose deletes the folder. Archives are checked by unzipping and comparing sorted
 * relative paths or bytes.
 */
using System;
using System.IO;
using System.Linq;
using Jalmevik.Forest;
using Xunit;

// Zip.Compress in its forms and Decompress back to the same bytes and folders.
public class ZipTests : IDisposable
{
    readonly string dir = Path.Combine(Path.GetTempPath(), "zip-" + Guid.NewGuid().ToString("N"));

    public ZipTests()
    {
        Directory.CreateDirectory(Path.Combine(dir, "src", "sub"));
        File.WriteAllText(Path.Combine(dir, "src", "a.txt"), "货 a");
        File.WriteAllBytes(Path.Combine(dir, "src", "b.dat"), new byte[] { 0, 1, 2, 255 });
        File.WriteAllText(Path.Combine(dir, "src", "sub", "a.txt"), "sub a");
    }

    public void Dispose() { Directory.Delete(dir, true); }

    string[] Unzip(string zip, string password = "")
    {
        var to = Path.Combine(dir, "out-" + Guid.NewGuid().ToString("N"));
        Assert.Equal(0, Zip.Decompress(zip, to, password));
        // Every call extracts into a new out- folder and requires Decompress to return 0. The
        // Substring removes that folder and its separator, leaving paths relative to it.
        return Directory.GetFiles(to, "*", SearchOption.AllDirectories).Select(f => f.Substring(to.Length + 1)).OrderBy(f => f).ToArray();
    }

    [Fact]
    public void FolderComesBackWithItsSubfoldersAndBytes()
    {
        var zip = Path.Combine(dir, "src.zip");
        // Compress returns the number of files added: three here, including the one under sub.
        Assert.Equal(3, Zip.Compress(Path.Combine(dir, "src"), zip));
        var to = Path.Combine(dir, "back");
        Zip.Decompress(zip, to);
        foreach (var f in new[] { "a.txt", "b.dat", "sub/a.txt" })
            Assert.Equal(File.ReadAllBytes(Path.Combine(dir, "src", f)), File.ReadAllBytes(Path.Combine(to, f)));
        Assert.Equal(3, Directory.GetFiles(to, "*", SearchOption.AllDirectories).Length);
    }

    [Fact]
    public void SourceFormsPasswordAndFullPath()
    {
        string src = Path.Combine(dir, "src"), zip = Path.Combine(dir, "x.zip");
        // A single file is stored under its bare name.
        Assert.Equal(1, Zip.Compress(Path.Combine(src, "b.dat"), zip));
        Assert.Equal(new[] { "b.dat" }, Unzip(zip));
        // "a;b" of files, and "dir\*.txt": a pattern after the last backslash, subfolders kept.
        Assert.Equal(2, Zip.Compress(Path.Combine(src, "b.dat") + ";;" + Path.Combine(src, "a.txt"), zip));
        Assert.Equal(new[] { "a.txt", "b.dat" }, Unzip(zip));
        Assert.Equal(2, Zip.Compress(src + "\\*.txt", zip));
        Assert.Equal(new[] { "a.txt", "sub/a.txt" }, Unzip(zip));

        Assert.Equal(1, Zip.Compress(new[] { Path.Combine(src, "sub", "a.txt") }.ToList(), zip, "pw"));
        // A wrong password makes Decompress throw, which Unzip lets through.
        Assert.ThrowsAny<Exception>(() => Unzip(zip, "wrong"));
        Assert.Equal(new[] { "a.txt" }, Unzip(zip, "pw"));
        // "fullpath": folders are taken from the archive's own folder.
        Assert.Equal(1, Zip.Compress(new[] { Path.Combine(src, "sub", "a.txt") }.ToList(), Path.Combine(src, "f.zip"), "", "fullpath"));
        Assert.Equal(new[] { "sub/a.txt" }, Unzip(Path.Combine(src, "f.zip")));
    }

    [Fact]
    public void DottedFoldersPartsWithoutFolderAndFilesOutsideTheFirstFolder()
    {
        string src = Path.Combine(dir, "src"), zip = Path.Combine(dir, "x.zip");
        Directory.CreateDirectory(Path.Combine(dir, "v1.2"));
        File.WriteAllText(Path.Combine(dir, "v1.2", "c.txt"), "c");
        // A folder whose name has a dot is still taken as a folder, so its entry is just c.txt.
        Assert.Equal(1, Zip.Compress(Path.Combine(dir, "v1.2"), zip));
        Assert.Equal(new[] { "c.txt" }, Unzip(zip));
        // The missing none.txt is skipped, leaving the two matches of *.txt.
        Assert.Equal(2, Zip.Compress(Path.Combine(src, "*.txt") + ";none.txt", zip));
        // A file outside the first file's folder keeps its whole folder.
        Assert.Equal(2, Zip.Compress(new[] { Path.Combine(src, "sub", "a.txt"), Path.Combine(src, "a.txt") }.ToList(), zip));
        // The expected entry is the full path with any leading slash trimmed.
        Assert.Equal(new[] { "a.txt", (src + "/a.txt").TrimStart('/') }, Unzip(zip));
    }
}
