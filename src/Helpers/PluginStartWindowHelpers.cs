/*
 * Shows the WindowUsers dialog on its own STA thread, which WPF windows require, and hands its
 * result to the caller. Calls must come in order: StartWindow, then ThreadJoin to wait until the
 * dialog closes, then GetResult. The window, thread and token source are shared static state, so a
 * second StartWindow replaces them.
 */
using Resto.Front.Api.DallaTra.Windows.View;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace Resto.Front.Api.DallaTra.Helpers
{
    internal static class PluginStartWindowHelpers
    {
        private static WindowUsers _windowUsers;
        private static Thread _thread;
        private static CancellationTokenSource _cancellationTokenSource;

        public static void StartWindow()
        {
            _cancellationTokenSource = new CancellationTokenSource();
            _thread = new Thread(() =>
            {
                _windowUsers = new WindowUsers
                {
                    ShowActivated = true
                };

                _windowUsers.Closed += (sender, args) =>
                {
                    _cancellationTokenSource.Cancel();
                };

                // CurrentDispatcher creates this thread's dispatcher, and Invoke on the same
                // thread runs the call right away.
                Dispatcher.CurrentDispatcher.Invoke(() =>
                {
                    PutWindowForeground(_windowUsers);
                });

                _windowUsers.ShowDialog();

                // ShowDialog returns once the window closes; shutting the dispatcher down then
                // lets the thread end so ThreadJoin returns.
                Dispatcher.CurrentDispatcher.InvokeShutdown();
            });

            _thread.SetApartmentState(ApartmentState.STA);
            _thread.Start();
        }

        public static void ThreadJoin() => _thread.Join();

        /// <summary>
        /// Null until the new thread has created the window, so read it only after ThreadJoin.
        /// </summary>
        public static Tuple<int, string, string> GetResult() => _windowUsers.Result;

        private static void PutWindowForeground(Window window)
        {
            try
            {
                window.Activate();
                window.Topmost = true;
                window.Focus();
            }
            catch (Exception)
            {
                //ignore, because perhaps Dispatcher of window was already shut down
            }
        }
    }
}
