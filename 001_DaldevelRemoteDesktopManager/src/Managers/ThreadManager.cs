using System;
using System.Threading;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Runs work on the GTK main loop thread.
    /// </summary>
    public static class ThreadManager
    {
        private static Thread mainThread;

        /// <summary>
        /// Called once by the start, on the thread that runs the main loop.
        /// </summary>
        public static void Initialize()
        {
            mainThread = Thread.CurrentThread;
        }

        public static bool IsMainThread => mainThread == null || Thread.CurrentThread == mainThread;

        /// <summary>
        /// Runs the action on the main thread; wait blocks until it has run.
        /// </summary>
        public static void Invoke(Action action, bool wait = false)
        {
            if (IsMainThread)
            {
                action();
                return;
            }
            if (!wait)
            {
                Gtk.Application.Invoke((sender, args) => action());
                return;
            }
            InvokeAndReturn(() =>
            {
                action();
                return true;
            });
        }

        /// <summary>
        /// As InvokeAndReturn; with throwException false an error is logged and default(T) is
        /// answered.
        /// </summary>
        public static T InvokeAndReturn<T>(Func<T> function, bool throwException)
        {
            try
            {
                return InvokeAndReturn(function);
            }
            catch (Exception ex) when (!throwException)
            {
                LogManager.LogError(ex);
                return default(T);
            }
        }

        public static T InvokeAndReturn<T>(Func<T> function)
        {
            if (IsMainThread)
            {
                return function();
            }
            T result = default(T);
            Exception error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                Gtk.Application.Invoke((sender, args) =>
                {
                    try
                    {
                        result = function();
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                    done.Set();
                });
                done.Wait();
            }
            if (error != null)
            {
                throw error;
            }
            return result;
        }
    }
}
