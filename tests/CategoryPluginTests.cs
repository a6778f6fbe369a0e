/*
 * Drives the category plug-in inside the example host on HostRun's UI thread and checks the
 * category combo box it adds beside the preset list. The tests cover its layout and how the stored
 * category and preset indexes pick the selection. They also cover how host actions reload, filter
 * and follow the preset list, and how an action given by name is logged and answered with null.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AlnoZa.AppFxApi.Defs;
using AlnoZa.Presets;
using Xunit;
using static AlnoZa.Tests.HostRun;

namespace AlnoZa.Tests
{
    public class CategoryPluginTests
    {
        /// <summary>
        /// Reads the displayed texts so that lists can be compared as string arrays.
        /// </summary>
        private static string[] Texts(ComboBox list)
        {
            return list.Items.Cast<object>().Select(item => item.ToString()).ToArray();
        }

        [Fact]
        public void InitNarrowsThePresetListAndMakesRoomAfterThePasteButton()
        {
            With(CategoryPlugin, host =>
            {
                var presetList = Find<ComboBox>(host, "cmbPreset");
                // The preset list is already narrowed before Show, to a width of 325 starting at
                // 350.
                Assert.Equal(325, presetList.Width);
                Assert.Equal(233 + 117, presetList.Left);
                host.Show();
                // The category list is checked only after Show; it spans from 105 to 340, ending
                // 10 short of the preset list.
                var categories = Find<ComboBox>(host, "cmbCategory");
                Assert.Equal(10 + 80 + 15, categories.Left);
                Assert.Equal(presetList.Left - 10, categories.Right);
            });
        }

        /// <summary>
        /// A stored index of 1 selects Web; 5 lies outside the two categories, so the first one is
        /// selected instead.
        /// </summary>
        [Theory]
        [InlineData(1, 1)]
        [InlineData(5, 0)]
        public void PreparedPresetsFillTheCategoriesTranslatedAndSelectTheStoredOne(int stored, int selected)
        {
            With(CategoryPlugin, host =>
            {
                host.Props.set(PN.PresetCategory.ToString(), stored);
                host.Show();
                var categories = Find<ComboBox>(host, "cmbCategory");
                Assert.Equal(new[] { "DVD", "Web" }, Texts(categories));
                Assert.Equal(selected, categories.SelectedIndex);
            });
        }

        [Fact]
        public void ChoosingACategoryStoresItAndListsOnlyItsPresets()
        {
            With(CategoryPlugin, host =>
            {
                host.Show();
                var presetList = Find<ComboBox>(host, "cmbPreset");
                Assert.Equal(new[] { "DVD PAL", "DVD NTSC" }, Texts(presetList));
                // Preset index 1 is stored before switching. The Web category has only one preset,
                // so the selection falls back to index 0.
                host.Props.set(PN.PresetValue.ToString(), 1);
                Find<ComboBox>(host, "cmbCategory").SelectedIndex = 1;
                Assert.Equal(1, host.Props.getInt(PN.PresetCategory.ToString()));
                Assert.Equal(new[] { "MP4 360p" }, Texts(presetList));
                Assert.Equal(0, presetList.SelectedIndex);
                Assert.Equal("MP4 360p", host.SelectedPreset().Name);
                // Back in DVD, the stored index 1 is in range and selects the second DVD preset.
                host.Props.set(PN.PresetValue.ToString(), 1);
                Find<ComboBox>(host, "cmbCategory").SelectedIndex = 0;
                Assert.Equal("DVD NTSC", host.SelectedPreset().Name);
            });
        }

        [Fact]
        public void LaterActionsReloadFilterAndFollowThePresetList()
        {
            With(CategoryPlugin, host =>
            {
                host.Show();
                var presetList = Find<ComboBox>(host, "cmbPreset");
                var categories = Find<ComboBox>(host, "cmbCategory");

                host.Presets.Categories.Add("Audio");
                host.Plugin.DoAction(ACT.INIT_CTRL_VALUES, host, null, null);
                Assert.Equal(new[] { "DVD", "Web", "Audio" }, Texts(categories));

                // The new preset's category is "Dvd" while the shown category is "DVD"; the test
                // expects it to be listed all the same.
                var newPresets = new PresetCollection { Categories = host.Presets.Categories };
                newPresets.Presets.Add(new Preset { Name = "MP3", Category = "Dvd" });
                host.Plugin.DoAction(ACT.MAINPAGE_LEFT_PANEL_LOAD_STARTED, host, newPresets, null);
                Assert.Equal(new[] { "MP3" }, Texts(presetList));

                // The category list is expected to take its enabled state from the preset list
                // when the main form finishes loading.
                presetList.Enabled = false;
                host.Plugin.DoAction(ACT.MAINFORM_LOAD_COMPLETED, host, null, null);
                Assert.False(categories.Enabled);

                // After the preset list moves and the host is resized, the category list keeps its
                // left edge and follows the preset list's top.
                int left = categories.Left;
                presetList.Top += 40;
                host.Width += 20;
                Assert.Equal(presetList.Top, categories.Top);
                Assert.Equal(left, categories.Left);
            });
        }

        [Fact]
        public void WithoutCategoriesThePresetListHoldsEveryPreset()
        {
            With(CategoryPlugin, host =>
            {
                // With no categories, nothing is selected and no preset is filtered out.
                host.Presets.Categories.Clear();
                host.Show();
                Assert.Equal(-1, Find<ComboBox>(host, "cmbCategory").SelectedIndex);
                Assert.Equal(new[] { "DVD PAL", "DVD NTSC", "MP4 360p" }, Texts(Find<ComboBox>(host, "cmbPreset")));
            });
        }

        [Fact]
        public void ActionByNameLogsAFailureAndReturnsNull()
        {
            var log = new StringWriter();
            var console = System.Console.Out;
            // Console.SetOut is process-wide, so the plug-in's log lines reach this writer even
            // though the body runs on HostRun's thread. The finally block puts the old writer back
            // for later tests.
            System.Console.SetOut(log);
            try
            {
                // The string overload of DoAction is expected to fail inside, log the error and
                // return null rather than throw.
                With(CategoryPlugin, host =>
                    Assert.Null(host.Plugin.DoAction("INIT_CTRL_VALUES", host, null, null)));
            }
            finally
            {
                System.Console.SetOut(console);
            }
            Assert.Contains("Action INIT_CTRL_VALUES received", log.ToString());
            Assert.Contains("ERROR DoAction() - ", log.ToString());
        }
    }
}
