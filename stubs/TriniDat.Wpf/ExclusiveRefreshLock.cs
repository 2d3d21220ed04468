// Stand-in for TriniDat.AFW.Wpf.Internal.ExclusiveRefreshLock (TriniDat application framework): runs an
// action under a key and skips it while that key is already held, so two properties that refresh each
// other do not loop. Only the members 004 calls.
namespace TriniDat.AFW.Wpf.Internal
{
    public static class ExclusiveRefreshLock
    {
        private static readonly HashSet<object> LockedKeys = new HashSet<object>();

        public static void LockExecute(object key, Action action)
        {
            if (!TryLock(key))
            {
                return;
            }
            try
            {
                action();
            }
            finally
            {
                Unlock(key);
            }
        }

        /// <summary>
        /// The key is held until the task has finished.
        /// </summary>
        public static async Task LockExecute(object key, Func<Task> action)
        {
            if (!TryLock(key))
            {
                return;
            }
            try
            {
                await action();
            }
            finally
            {
                Unlock(key);
            }
        }

        private static bool TryLock(object key)
        {
            lock (LockedKeys)
            {
                return LockedKeys.Add(key);
            }
        }

        private static void Unlock(object key)
        {
            lock (LockedKeys)
            {
                LockedKeys.Remove(key);
            }
        }
    }
}
