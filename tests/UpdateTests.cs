/*
 * Tests base_function's update path against a live update server. One test starts a tcpslistener
 * of UpdateToken on a free local port, serving a temp folder, and calls GetUpdatePackage. It then
 * waits for Package.dll in the application folder to hold exactly that folder's files, and for the
 * module's working files in TEMP to be gone. The other test checks that AutoUpdate copies a good
 * ini to a .cnf backup, and that it restores the backup over a truncated ini on the next run. Each
 * finally block deletes TEMP or zgUpdate only if the test created it.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using g;
using Jalmevik;
using Jalmevik.Forest;
using UpdateServer;
using Xunit;

public class UpdateTests
{
    static bool WaitFor(Func<bool> done)
    {
        // Polls up to 200 times at 100 ms, about 20 seconds, because the package arrives on
        // another thread. The result comes from one more call after the loop, so a condition that
        // becomes true during the last sleep still passes.
        for (var i = 0; i < 200 && !done(); i++) Thread.Sleep(100);
        return done();
    }

    [Fact]
    public void GetUpdatePackageLeavesTheServersPackageAsPackageDll()
    {
        var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pkg" + Guid.NewGuid().ToString("N"))).FullName;
        File.WriteAllText(Path.Combine(folder, "a.txt"), "alpha");
        File.WriteAllText(Path.Combine(folder, "b.txt"), "beta");
        var package = Path.Combine(NoName.ApplicationPath, "Package.dll");
        var temp = Path.Combine(NoName.ApplicationPath, "TEMP");
        var hadTemp = Directory.Exists(temp);
        // The package folder is static, so it is set before the server starts listening.
        UpdateToken.PackageFolder = folder;
        var port = ServiceTests.FreePort();
        var server = new tcpslistener<UpdateToken>();
        server.Start(port);
        try
        {
            base_function.GetUpdatePackage("127.0.0.1", port);
            Assert.True(WaitFor(() => File.Exists(package)));
            using (var zip = Ionic.Zip.ZipFile.Read(package))
                Assert.Equal(new[] { "a.txt", "b.txt" }, zip.EntryFileNames.OrderBy(n => n));
            Assert.True(WaitFor(() => Directory.GetFiles(temp, NoName.ModuleFileName + ".*").Length == 0));
        }
        finally
        {
            server.Stop();
            File.Delete(package);
            Directory.Delete(folder, true);
            if (!hadTemp) Directory.Delete(temp, true);
        }
    }

    [Fact]
    public void AutoUpdateBacksUpTheIniAndRestoresADamagedOne()
    {
        var ini = Path.Combine(NoName.ApplicationPath, NoName.ModuleFileName + ".ini");
        var cnf = Path.ChangeExtension(ini, ".cnf");
        var zgUpdate = Path.Combine(NoName.ApplicationPath, "zgUpdate");
        var hadZgUpdate = Directory.Exists(zgUpdate);
        const string good = "[Main]\r\nport=7299\r\nBaseServer=YES\r\n";
        try
        {
            File.WriteAllText(ini, good);
            // A first run with a sound ini must leave a byte-identical .cnf copy, which the second
            // run later restores from.
            Assert.True(base_function.AutoUpdate());
            Assert.Equal(good, File.ReadAllText(cnf));

            File.WriteAllText(ini, "[Main]"); // cut short, as by a power loss
            Assert.True(base_function.AutoUpdate());
            Assert.Equal(good, File.ReadAllText(ini));
        }
        finally
        {
            File.Delete(ini);
            File.Delete(cnf);
            if (!hadZgUpdate) Directory.Delete(zgUpdate, true);
        }
    }
}
