/*
 * Tests the named read/write locks of Locker. Readers may share a name, a writer is refused while
 * any reader holds it, and a reader is refused while a writer holds it. An unlock without the
 * matching lock throws ForestException. The two tests use different names because Locker is called
 * statically, so its lock state is shared.
 */
using Jalmevik;
using Xunit;

public class LockerTests
{
    [Fact]
    public void WriterIsRefusedWhileReaderHoldsTheLock()
    {
        Assert.True(Locker.LockRead("stock"));
        Assert.True(Locker.LockRead("stock"));
        Assert.False(Locker.LockWrite("stock"));
        Locker.UnlockRead("stock");
        Locker.UnlockRead("stock");
        Assert.True(Locker.LockWrite("stock"));
        Assert.False(Locker.LockRead("stock"));
        Locker.UnlockWrite("stock");
        Assert.Throws<ForestException>(() => Locker.UnlockRead("stock"));
    }

    [Fact]
    public void WriteUnlockIsRefusedWithoutTheWriteLock()
    {
        Assert.Throws<ForestException>(() => Locker.UnlockWrite("till"));
        Assert.True(Locker.LockRead("till"));
        Assert.Throws<ForestException>(() => Locker.UnlockWrite("till"));
        Locker.UnlockRead("till");
        Assert.True(Locker.LockWrite("till"));
        Assert.Throws<ForestException>(() => Locker.UnlockRead("till"));
        Locker.UnlockWrite("till");
    }
}
