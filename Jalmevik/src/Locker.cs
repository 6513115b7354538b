/*
 * Non-blocking named reader/writer locks kept in one static dictionary guarded by a single
 * monitor. Each entry is an int pair: index 0 is 1 while a writer holds the name, and index 1
 * counts readers. The lock methods never wait; they return false when the name is busy, and
 * callers must retry. An entry is removed as soon as both values reach zero, so meeting a zero
 * pair, or unlocking a name that has no entry, throws ForestException.
 */
using System.Collections.Generic;

namespace Jalmevik
{
    public static class Locker
    {
        private static Dictionary<string, int[]> Lockers = new Dictionary<string, int[]>();

        /// <summary>
        /// Succeeds only when the name has no entry at all, so any reader or writer makes it return
        /// false.
        /// </summary>
        public static bool LockWrite(string lockname)
        {
            bool res;
            lock (Lockers)
            {
                if (Lockers.ContainsKey(lockname))
                {
                    if (Lockers[lockname][0] == 0 && Lockers[lockname][1] == 0)
                    {
                        throw new ForestException();
                    }
                    res = false;
                }
                else
                {
                    Lockers.Add(lockname, new int[] { 1, 0 });
                    res = true;
                }
            }
            return res;
        }

        public static void UnlockWrite(string lockname)
        {
            lock (Lockers)
            {
                if (Lockers.ContainsKey(lockname))
                {
                    // After the writer flag is cleared, no readers may remain, or the method
                    // throws. Calling it on a name held only by readers, such as {0,2}, also
                    // throws.
                    if (Lockers[lockname][0] == 1)
                    {
                        Lockers[lockname][0] = 0;
                    }
                    if (Lockers[lockname][0] == 0 && Lockers[lockname][1] == 0)
                    {
                        Lockers.Remove(lockname);
                    }
                    else
                    {
                        throw new ForestException();
                    }
                }
                else
                {
                    throw new ForestException();
                }
            }
        }

        /// <summary>
        /// Readers share the name: two calls give {0,2}, and a later LockWrite then returns false.
        /// While a writer holds the name, this returns false.
        /// </summary>
        public static bool LockRead(string lockname)
        {
            bool res;
            lock (Lockers)
            {
                if (Lockers.ContainsKey(lockname))
                {
                    if (Lockers[lockname][0] == 0)
                    {
                        Lockers[lockname][1]++;
                        res = true;
                    }
                    else
                    {
                        res = false;
                    }
                }
                else
                {
                    Lockers.Add(lockname, new int[] { 0, 1 });
                    res = true;
                }
            }
            return res;
        }

        public static void UnlockRead(string lockname)
        {
            lock (Lockers)
            {
                if (Lockers.ContainsKey(lockname))
                {
                    // Throws when a writer holds the name or the reader count is already zero. A
                    // pair {0,1} drops to {0,0}, and the entry is then removed.
                    if (Lockers[lockname][0] == 0 && Lockers[lockname][1] > 0)
                    {
                        Lockers[lockname][1]--;
                    }
                    else
                    {
                        throw new ForestException();
                    }
                    if (Lockers[lockname][0] == 0 && Lockers[lockname][1] == 0)
                    {
                        Lockers.Remove(lockname);
                    }
                }
                else
                {
                    throw new ForestException();
                }
            }
        }
    }
}
