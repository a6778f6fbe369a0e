// The example host: a stand-in for the converter program that loads the plug-ins. It builds the
// controls the plug-ins look up, loads the plug-in named on its command line and sends it the
// actions at the moments the converter does.
// Usage: Host.exe "<plug-in type, assembly>" <output folder> [video files...]
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AlnoZa.AppFxApi;
using AlnoZa.AppFxApi.Defs;
using AlnoZa.Controls;
using AlnoZa.Presets;
using AlnoZa.Utils;

namespace Host
{
    /// <summary>
    /// Builds the controls under the names the plug-in looks up, fills the settings and presets,
    /// creates the plug-in and sends it the load-time actions.
    /// </summary>
    public class HostForm : Form
    {
        /// <summary>
        /// Handed to the plug-in as its settings store; the host itself writes OUTPUT_DIR and
        /// PresetValue into it.
        /// </summary>
        public readonly PropsProvider Props = new PropsProvider();
        public readonly PresetCollection Presets = new PresetCollection();
        public readonly IAppExtender Plugin;
        private readonly ComboBox cmbPreset;
        private readonly Dl2View dl2View;

        public HostForm(string pluginType, string outputDir, IEnumerable<string> files)
        {
            Text = "Example host";
            ClientSize = new Size(760, 400);
            dl2View = new Dl2View { Name = "Dl2View", View = View.Details, FullRowSelect = true, Bounds = new Rectangle(10, 10, 740, 300) };
            dl2View.Columns.Add("File", 720);
            foreach (var file in files)
                dl2View.Items.Add(file);
            dl2View.SelectedIndexChanged += delegate
            {
                // Sums the byte lengths of the selected files as a float, e.g. 2 GB and 3 GB give
                // 5e9, and passes the total as obj1.
                float size = SelectedFiles().Sum(file => (float)new FileInfo(file).Length);
                Plugin.DoAction(ACT.SELECTION_CHANGED, this, size, null);
            };
            var lblConvDst = new Label { Name = "lblConvDst", Text = "Output: " + outputDir, AutoSize = true, Location = new Point(10, 320) };
            var btnPaste = new Button { Name = "btnPaste", Text = "Paste", Bounds = new Rectangle(10, 360, 80, 25) };
            cmbPreset = new ComboBox { Name = "cmbPreset", DropDownStyle = ComboBoxStyle.DropDownList, Bounds = new Rectangle(233, 362, 442, 21) };
            cmbPreset.SelectedIndexChanged += delegate
            {
                // SelectedIndex is -1 when the selection is cleared; skipping that case leaves the
                // stored value at the last real choice.
                if (cmbPreset.SelectedIndex >= 0)
                    Props.set(PN.PresetValue.ToString(), cmbPreset.SelectedIndex);
            };
            var btnBurn = new Button { Name = "btnBurn", Text = "Convert", Bounds = new Rectangle(678, 360, 78, 25) };
            btnBurn.Click += delegate
            {
                // BURN_DVD goes first, then the plug-in is asked for CREATE_DVD; true.Equals is
                // false for null or a non-bool, so CONVERT is sent only when a boxed true comes
                // back.
                Plugin.DoAction(ACT.BURN_DVD, this, null, null);
                if (true.Equals(Plugin.Get(PN.CREATE_DVD)))
                    Plugin.DoAction(ACT.CONVERT, this, SelectedFiles(), SelectedPreset());
            };
            Controls.AddRange(new Control[] { dl2View, lblConvDst, btnPaste, cmbPreset, btnBurn });

            // Settings are keyed by the enum names, e.g. "OUTPUT_DIR".
            Props.set(PN.OUTPUT_DIR.ToString(), outputDir);
            Presets.Categories = new List<string> { "Dvd", "Web" };
            Presets.Presets = new List<Preset>
            {
                new Preset { Name = "DVD PAL", Category = "Dvd", VideoWidth = 720, VideoHeight = 576, VideoFrameRate = 25, VideoBitrate = 6000000, AudioBitrate = 192000, AudioSampleRate = 48000, AudioChannels = 2 },
                new Preset { Name = "DVD NTSC", Category = "Dvd", VideoWidth = 720, VideoHeight = 480, VideoFrameRate = 29.97, VideoBitrate = 6000000, AudioBitrate = 192000, AudioSampleRate = 48000, AudioChannels = 2 },
                new Preset { Name = "MP4 360p", Category = "Web", VideoWidth = 640, VideoHeight = 360, VideoFrameRate = 30, VideoBitrate = 1000000, AudioBitrate = 128000, AudioSampleRate = 44100, AudioChannels = 2 }
            };

            // throwOnError makes a bad type name fail at once; the name must include the assembly,
            // and the type needs a public parameterless constructor.
            Plugin = (IAppExtender)Activator.CreateInstance(Type.GetType(pluginType, true));
            // Init runs before any DoAction call, with no form list or settings manager and an
            // empty registry key.
            Plugin.Init(new ConsoleLog(), this, null, Props, null, "");
            // Load fires before the window is first shown, so the plug-in gets these actions in
            // this order before the user can act; three of them receive the presets as obj1.
            Load += delegate
            {
                Plugin.DoAction(ACT.PRESETLIST_PREPARED, this, Presets, null);
                Plugin.DoAction(ACT.PRESETS_ARRIVE, this, Presets, null);
                Plugin.DoAction(ACT.INIT_CTRL_VALUES, this, null, null);
                Plugin.DoAction(ACT.MAINPAGE_LEFT_PANEL_LOAD_STARTED, this, Presets, null);
                Plugin.DoAction(ACT.INITIALIZED, this, null, null);
                Plugin.DoAction(ACT.MAINFORM_LOAD_COMPLETED, this, null, null);
            };
        }

        public IList<string> SelectedFiles()
        {
            // Returns the texts of the selected rows, which are the file paths.
            return dl2View.SelectedItems.Cast<ListViewItem>().Select(item => item.Text).ToList();
        }

        public Preset SelectedPreset()
        {
            // The host adds no items to cmbPreset itself, so a preset comes back only when the
            // plug-in filled the combo with ComboBoxItem entries whose CustomListItem Tag is a
            // Preset; otherwise the result is null.
            var item = cmbPreset.SelectedItem as ComboBoxItem<CustomListItem<CustomListItemRow>>;
            return item == null ? null : item.Item.Tag as Preset;
        }

        /// <summary>
        /// Windows Forms needs a single-threaded apartment.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            // args[0] is the plug-in type, args[1] is the output folder and the rest are video
            // files; fewer than two arguments throws.
            Application.Run(new HostForm(args[0], args[1], args.Skip(2)));
        }
    }
}
