using System;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlnoZa.Tests
{
    /// <summary>Runs a test on its own UI thread with the example host and the plug-in it names.</summary>
    public static class HostRun
    {
        public const string CategoryPlugin = "AlnoZa.YTConverterAppExt.AppExtender, AlnoZa.YTConverterAppExt";

        public static void With(string plugin, Action<HostForm> body, string outputDir = null, params string[] files)
        {
            Exception error = null;
            var thread = new Thread(() =>
            {
                try
                {
                    using (var host = new HostForm(plugin, outputDir ?? Path.GetTempPath(), files))
                        body(host);
                }
                catch (Exception e)
                {
                    error = e;
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        public static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls[name];
        }
    }
}
