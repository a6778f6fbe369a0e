/*
 * Runs the DVD plug-in in the example host over two generated video files in a fresh temporary
 * folder. It checks the disc size display, the burn dialog, DVD authoring, the player launch and
 * error handling. Each test gets its own folder tree from the constructor, and Dispose deletes it
 * along with everything the run wrote. Convert starts an authoring run and waits on the progress
 * window, and DatedName predicts the folder name a run picks in the current second. Vob gives the
 * path of a title's VOB file so its bytes can be compared with the source.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using AlnoZa.AppFxApi.Defs;
using AlnoZa.Controls;
using AlnoZa.DialogForms;
using AlnoZa.Resources;
using AlnoZa.Utils;
using Host;
using Microsoft.Win32;
using Xunit;
using static AlnoZa.Tests.HostRun;

namespace AlnoZa.Tests
{
    public class DvdPluginTests : IDisposable
    {
        private const string DvdPlugin = "AlnoZa.DownloaderYT2DvdAppExt.AppExtender, AlnoZa.DownloaderYT2DvdAppExt";
        /// <summary>
        /// A random name keeps each test's files apart, since xUnit builds a new instance per test.
        /// </summary>
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        private readonly string output;
        private readonly string[] videos;

        public DvdPluginTests()
        {
            output = Directory.CreateDirectory(Path.Combine(dir, "out")).FullName;
            // 3000000 plus 2242880 bytes is 5242880, exactly 5 MB in 1024-based units, which the
            // size tests expect.
            videos = new[] { Video("a.mp4", 3000000), Video("b.mp4", 2242880) };
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private string Video(string name, int size)
        {
            string path = Path.Combine(dir, name);
            // The byte pattern makes the files non-empty, so a VOB can be compared byte for byte
            // with its source.
            File.WriteAllBytes(path, Enumerable.Range(0, size).Select(i => (byte)(i * 7)).ToArray());
            return path;
        }

        private void WithDvdHost(Action<HostForm> body)
        {
            // The host gets the output folder and both videos, and it is shown before the body
            // runs.
            With(DvdPlugin, host =>
            {
                host.Show();
                body(host);
            }, output, videos);
        }

        private static void SelectAllFiles(HostForm host)
        {
            // Selecting each item is expected to update the size bar and label, as a user's
            // selection would.
            foreach (ListViewItem item in Find<Dl2View>(host, "Dl2View").Items)
                item.Selected = true;
        }

        private static string[] Lines(FormProgress progress)
        {
            return progress.Controls.OfType<ListView>().Single().Items.Cast<ListViewItem>().Select(item => item.Text).ToArray();
        }

        /// <summary>Sends CONVERT and waits for the result line, or for a window hidden by Cancel.</summary>
        private static FormProgress Convert(HostForm host, IList<string> files, int preset, Action<FormProgress> whileRunning = null)
        {
            host.Plugin.DoAction(ACT.CONVERT, host, files, host.Presets.Presets[preset]);
            // The newest progress window belongs to this run, since HostRun disposes the windows
            // of earlier tests.
            var progress = Application.OpenForms.OfType<FormProgress>().Last();
            // whileRunning acts before any waiting, so a Cancel click lands while the run is still
            // going.
            if (whileRunning != null)
                whileRunning(progress);
            Pump(() => !progress.Visible || progress.Controls.OfType<FlowLayoutPanel>().Single().Controls[1].Visible);
            return progress;
        }

        /// <summary>The name the plug-in gives a run's folder in this second; waits for the second's first half.</summary>
        private static string DatedName()
        {
            // A name taken after the half second could belong to the next second by the time the
            // run names its folder. Waiting keeps both in the same second.
            while (DateTime.Now.Millisecond > 500)
                Thread.Sleep(20);
            var now = DateTime.Now;
            // Slashes in the date and colons in the time become underscores, so the result is a
            // single folder name.
            return string.Format("DVD ({0} {1})", now.ToShortDateString().Replace('/', '_'), now.ToLongTimeString().Replace(':', '_'));
        }

        private static string Vob(string dvdDir, int title)
        {
            // {0:00} pads the title number to two digits, so title 1 is VIDEO_TS/VTS_01_1.VOB.
            return Path.Combine(dvdDir, "VIDEO_TS", string.Format("VTS_{0:00}_1.VOB", title));
        }

        [Fact]
        public void PresetsAndInitializedAddTheSizeBarAndLabels()
        {
            WithDvdHost(host =>
            {
                Assert.NotNull(Find<ComboBox>(host, "cmbCategory"));
                // The plug-in is expected to shrink the file list and move the destination label
                // up to make room for the size bar.
                Assert.True(Find<Dl2View>(host, "Dl2View").Height < 300);
                Assert.True(Find<Label>(host, "lblConvDst").Top < 320);
                Assert.Equal(CommonData.CreateDVD, Find<Button>(host, "btnBurn").Text);
                Assert.Single(host.Controls.OfType<DiscSizeBar>());
                var labels = host.Controls.OfType<Label>().Select(label => label.Text).ToArray();
                // Assert.Subset checks that all four of these texts are among the host's label
                // texts.
                Assert.Subset(new HashSet<string>(labels), new HashSet<string> { CommonData.OccupiedSpace, "0.00 MB", CommonData.Dvd, CommonData.DvdDl });
            });
        }

        [Fact]
        public void SelectingFilesUpdatesTheBarAndTheSizeLabel()
        {
            WithDvdHost(host =>
            {
                SelectAllFiles(host);
                // With both videos selected the total is 5242880 bytes, shown as "5.00 MB".
                Assert.Equal(5242880f, host.Controls.OfType<DiscSizeBar>().Single().Value);
                Assert.Contains(host.Controls.OfType<Label>(), label => label.Text == "5.00 MB");
            });
        }

        [Theory]
        [InlineData(DialogResult.OK, 2, true)]
        [InlineData(DialogResult.Cancel, 1, false)]
        public void BurnOpensTheDialogOnTheStoredChoiceAndOkStoresTheNewOne(DialogResult answer, int stored, bool createDvd)
        {
            WithDvdHost(host =>
            {
                // The dialog must open on stored choice 1; the answer then sets index 2.
                host.Props.set(PN.DVD_bin_type.ToString(), 1);
                int shown = -1;
                OnDialog(form =>
                {
                    var dialog = (LaunchBurnerForm)form;
                    shown = dialog.Index;
                    dialog.Index = 2;
                    // OK stores index 2 and sets CREATE_DVD; Cancel leaves 1 stored and CREATE_DVD
                    // false.
                    dialog.DialogResult = answer;
                });
                host.Plugin.DoAction(ACT.BURN_DVD, host, null, null);
                Assert.Equal(1, shown);
                Assert.Equal(stored, host.Props.getInt(PN.DVD_bin_type.ToString()));
                Assert.Equal(createDvd, host.Plugin.Get(PN.CREATE_DVD));
            });
        }

        [Fact]
        public void CreateDvdAuthorsTheSelectedFilesIntoADatedFolderAndDeletesThem()
        {
            // Read before the run because the sources are deleted afterwards.
            var sources = videos.Select(File.ReadAllBytes).ToArray();
            WithDvdHost(host =>
            {
                SelectAllFiles(host);
                // The burn dialog is answered with index 2 and OK; the handler is set up before
                // the click that opens it.
                OnDialog(form =>
                {
                    ((LaunchBurnerForm)form).Index = 2;
                    form.DialogResult = DialogResult.OK;
                });
                Find<Button>(host, "btnBurn").PerformClick();
                var progress = Application.OpenForms.OfType<FormProgress>().Last();
                // Waiting for the second video to be deleted as well makes sure the cleanup after
                // success has finished.
                Pump(() => Lines(progress).Contains(CommonData.ConversionCompleteSuccessful) && !File.Exists(videos[1]));

                string dvdDir = (string)host.Plugin.Get(PN.OUTPUT_DIR);
                // Backslashes become slashes so that the Path methods can split the folder the
                // plug-in built wherever '/' is the separator.
                Assert.Equal(output, Path.GetDirectoryName(dvdDir.Replace('\\', '/')));
                Assert.StartsWith("DVD (", Path.GetFileName(dvdDir.Replace('\\', '/')));
                Assert.DoesNotContain(":", Path.GetFileName(dvdDir.Replace('\\', '/')));
                // The progress lines are the folder, the creation step and the success line, in
                // that order.
                Assert.Equal(new[] { dvdDir, CommonData.DVDVideoCreation, CommonData.ConversionCompleteSuccessful }, Lines(progress));
                Assert.Equal(sources[0], File.ReadAllBytes(Vob(dvdDir, 1)));
                Assert.Equal(sources[1], File.ReadAllBytes(Vob(dvdDir, 2)));
                string titles = File.ReadAllText(Path.Combine(dvdDir, "titles.txt"));
                // Preset 0 is expected to give 720x576 at 25 fps and PAL.
                Assert.Contains("Title 2: 720x576 25 fps", titles);
                Assert.Contains("PAL True", titles);
                Assert.False(File.Exists(videos[0]));
            });
        }

        [Theory]
        [InlineData(0, "")]
        [InlineData(1, "/burn")]
        [InlineData(2, null)]
        public void AfterCreationTheRecordedPlayerPlaysOrBurnsTheDvd(int action, string burnArgument)
        {
            string player = Path.Combine(dir, "player.sh");
            string arguments = Path.Combine(dir, "arguments.txt");
            // The script writes each argument on its own line into arguments.txt, so the file
            // shows exactly what the player was started with.
            File.WriteAllText(player, "#!/bin/sh\nprintf '%s\\n' \"$@\" > '" + arguments + "'\n");
            Process.Start("chmod", "+x " + player).WaitForExit();
            // Registering the script under the player's id makes the plug-in start it. The finally
            // block removes the value so that other tests do not start it.
            using (var key = Registry.LocalMachine.CreateSubKey(Programs.APP_PATHS_REG_KEY))
                key.SetValue(Programs.ID.DVD_NavigatorSD.ToString(), player);
            try
            {
                WithDvdHost(host =>
                {
                    host.Props.set(PN.DVD_bin_type.ToString(), action);
                    Convert(host, videos, 0);
                    string dvdDir = (string)host.Plugin.Get(PN.OUTPUT_DIR);
                    // Choice 2 starts no player; the file still missing after half a second is
                    // taken as proof.
                    if (burnArgument == null)
                    {
                        Thread.Sleep(500);
                        Assert.False(File.Exists(arguments));
                        return;
                    }
                    // The trailing newline shows the script has finished writing.
                    Pump(() => File.Exists(arguments) && File.ReadAllText(arguments).EndsWith("\n"));
                    // Choice 0 gives only the VIDEO_TS path; choice 1 adds /burn, each on its own
                    // line.
                    Assert.Equal(dvdDir + "\\VIDEO_TS\n" + burnArgument + (burnArgument == "" ? "" : "\n"), File.ReadAllText(arguments));
                });
            }
            finally
            {
                using (var key = Registry.LocalMachine.CreateSubKey(Programs.APP_PATHS_REG_KEY))
                    key.DeleteValue(Programs.ID.DVD_NavigatorSD.ToString());
            }
        }

        [Theory]
        [InlineData(false, true)]
        [InlineData(true, false)]
        public void CreateDvdRefusesWithoutFilesOrPreset(bool withFiles, bool withPreset)
        {
            WithDvdHost(host =>
            {
                bool refused = false;
                // The refusal appears as a modal window; closing it lets DoAction return.
                OnDialog(form =>
                {
                    refused = true;
                    form.Close();
                });
                host.Plugin.DoAction(ACT.CONVERT, host, withFiles ? videos : new string[0], withPreset ? host.Presets.Presets[0] : null);
                Assert.True(refused);
                // A refused run sets no output folder and creates none.
                Assert.Null(host.Plugin.Get(PN.OUTPUT_DIR));
                Assert.Empty(Directory.GetDirectories(output));
            });
        }

        [Fact]
        public void AnOutputFolderThatIsAlreadyDatedGetsTheNewFolderBesideIt()
        {
            WithDvdHost(host =>
            {
                // The output setting already carries a name of the dated form. The run's folder is
                // expected to be made in its parent, output, not inside it.
                string dated = Path.Combine(output, DatedName());
                host.Props.set(PN.OUTPUT_DIR.ToString(), dated);
                Convert(host, videos, 0);
                Assert.Equal(output, Path.GetDirectoryName(((string)host.Plugin.Get(PN.OUTPUT_DIR)).Replace('\\', '/')));
            });
        }

        [Fact]
        public void WhenTheTempFolderCannotBeMadeTheDvdStays()
        {
            WithDvdHost(host =>
            {
                // DatedName gives the folder this run will pick, so the run meets an existing
                // folder that holds an extra file. The test expects the VOB to be written there
                // all the same.
                string dvdDir = Directory.CreateDirectory(Path.Combine(output, DatedName())).FullName;
                File.WriteAllText(Path.Combine(dvdDir, "alone"), "");
                Convert(host, videos, 0);
                Assert.True(File.Exists(Vob(dvdDir, 1)));
            });
        }

        [Fact]
        public void KeepSourceFilesKeepsThemAndOnlyTwentyFiveFpsIsPal()
        {
            WithDvdHost(host =>
            {
                // With preset 1 and the sources kept, the titles are expected at 29.97 fps and not
                // PAL.
                host.Props.set(PN.KEEP_SOURCE_FILES.ToString(), true);
                Convert(host, videos, 1);
                // The pause and the pass over pending events give any deletion time to happen
                // before the files are checked.
                Thread.Sleep(300);
                Application.DoEvents();
                Assert.True(videos.All(File.Exists));
                string titles = File.ReadAllText(Path.Combine((string)host.Plugin.Get(PN.OUTPUT_DIR), "titles.txt"));
                Assert.Contains("29.97 fps", titles);
                Assert.Contains("PAL False", titles);
            });
        }

        [Fact]
        public void AnEngineFailureShowsTheErrorLineAndKeepsTheSources()
        {
            WithDvdHost(host =>
            {
                // The missing second file makes the run fail. The lines are then the folder and
                // the error line, and the first source stays.
                var progress = Convert(host, new[] { videos[0], Path.Combine(dir, "missing.mp4") }, 0);
                Assert.Equal(new[] { (string)host.Plugin.Get(PN.OUTPUT_DIR), CommonData.ConversionError }, Lines(progress));
                Assert.True(File.Exists(videos[0]));
            });
        }

        [Fact]
        public void CancelInTheProgressWindowStopsTheRun()
        {
            WithDvdHost(host =>
            {
                // Controls[0] of the button panel is clicked at once, while the run is still
                // going.
                var progress = Convert(host, videos, 0, form => ((Button)form.Controls.OfType<FlowLayoutPanel>().Single().Controls[0]).PerformClick());
                // Gives the run time to stop before checking three things: the window is hidden,
                // no success line was written and no first VOB exists.
                Thread.Sleep(500);
                Application.DoEvents();
                Assert.False(progress.Visible);
                Assert.DoesNotContain(CommonData.ConversionCompleteSuccessful, Lines(progress));
                Assert.False(File.Exists(Vob((string)host.Plugin.Get(PN.OUTPUT_DIR), 1)));
            });
        }
    }
}
