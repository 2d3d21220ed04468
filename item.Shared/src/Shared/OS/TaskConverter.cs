using System;
using System.Threading.Tasks;

namespace item.Shared.OS
{
    /// <summary>
    /// Runs a synchronous method on the thread pool, so that every blocking call has an async twin.
    /// </summary>
    public static class TaskConverter
    {
        public static Task<T> ToTaskAsync<T>(Func<T> function) => Task.Run(function);

        public static Task ToTask(Action action) => Task.Run(action);
    }
}
