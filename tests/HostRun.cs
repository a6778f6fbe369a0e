/*
 * Runs every host test body on one STA thread that takes work from a queue, so WinForms windows
 * and message handling stay on one thread across tests. With queues a body and blocks the test
 * thread until it finishes. It then disposes all open forms and rethrows any failure on the test
 * thread. Pump and OnDialog are called from within a body on that same thread.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlnoZa.Tests
{
    /// <summary>
    /// Runs tests with the example host and the plug-in it names, all on one UI thread as in the
    /// host program; the windows a test leaves open are closed after it.
    /// </summary>
    public static class HostRun
    {
        public const string CategoryPlugin = "AlnoZa.YTConverterAppExt.AppExtender, AlnoZa.YTConverterAppExt";
        /// <summary>
        /// Holds the actions queued by With; the UI thread takes them one at a time, in order.
        /// </summary>
        private static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

        static HostRun()
        {
            var thread = new Thread(() =>
            {
                foreach (var action in work.GetConsumingEnumerable())
                    action();
            });
            // STA is required for WinForms, and a background thread lets the test process end
            // while the loop still waits.
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public static void With(string plugin, Action<HostForm> body, string outputDir = null, params string[] files)
        {
            Exception error = null;
            var done = new ManualResetEventSlim();
            work.Add(() =>
            {
                try
                {
                    // Without an output folder, the host is given the system temp folder.
                    using (var host = new HostForm(plugin, outputDir ?? Path.GetTempPath(), files))
                        body(host);
                }
                catch (Exception e)
                {
                    // Caught so that the forms below are still disposed and the failure reaches
                    // the waiting test thread.
                    error = e;
                }
                // ToArray copies the list first, since disposing a form removes it from OpenForms.
                foreach (var form in Application.OpenForms.Cast<Form>().ToArray())
                    form.Dispose();
                // Set only after cleanup, so the next test starts with no windows open.
                done.Set();
            });
            done.Wait();
            // ExceptionDispatchInfo rethrows with the stack trace from the UI thread kept.
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>Handles the window events until done is true; fails after 20 seconds.</summary>
        public static void Pump(Func<bool> done)
        {
            // DoEvents runs pending window messages, such as progress updates, while the condition
            // is polled every 10 ms.
            var end = DateTime.Now.AddSeconds(20);
            while (!done())
            {
                Assert.True(DateTime.Now < end, "Timed out");
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>Hands the next modal window that opens to answer, which closes it.</summary>
        public static void OnDialog(Action<Form> answer)
        {
            // A WinForms timer ticks on the UI thread even while ShowDialog runs its own message
            // loop, so it can find the dialog.
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (form.Modal && form.Visible)
                    {
                        // Disposed before answering, so each OnDialog call answers only one
                        // window.
                        timer.Dispose();
                        answer(form);
                        return;
                    }
                }
            };
            timer.Start();
        }

        public static T Find<T>(Form form, string name) where T : Control
        {
            // The name indexer searches only the form's direct children and gives null when none
            // matches.
            return (T)form.Controls[name];
        }
    }
}
