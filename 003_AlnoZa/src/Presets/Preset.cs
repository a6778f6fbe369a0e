using System.Collections.Generic;

namespace AlnoZa.Presets
{
    /// <summary>A conversion preset: its name, its category and the streams it produces.</summary>
    public class Preset
    {
        public string Name { get; set; }
        public string Category { get; set; }
        public int AudioFormat { get; set; }
        public int AudioBitrate { get; set; }
        public int AudioSampleRate { get; set; }
        public int AudioChannels { get; set; }
        public int VideoWidth { get; set; }
        public int VideoHeight { get; set; }
        public double VideoFrameRate { get; set; }
        public int VideoBitrate { get; set; }
    }

    /// <summary>The host's presets with the names of their categories.</summary>
    public class PresetCollection
    {
        public PresetCollection()
        {
            Categories = new List<string>();
            Presets = new List<Preset>();
        }

        public IList<string> Categories { get; set; }
        public IList<Preset> Presets { get; set; }
        public int DefaultPreset { get; set; }
    }
}
