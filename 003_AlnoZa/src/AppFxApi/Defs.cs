namespace AlnoZa.AppFxApi.Defs
{
    /// <summary>The actions the host sends to its plug-ins through DoAction.</summary>
    public enum ACT
    {
        PRESETLIST_PREPARED,
        INIT_CTRL_VALUES,
        MAINPAGE_LEFT_PANEL_LOAD_STARTED,
        MAINFORM_LOAD_COMPLETED,
        PRESETS_ARRIVE,
        INITIALIZED,
        BURN_DVD,
        CONVERT,
        SELECTION_CHANGED
    }

    /// <summary>The names of the settings kept in the host's PropsProvider.</summary>
    public enum PN
    {
        PresetCategory,
        PresetValue,
        DVD_bin_type,
        CREATE_DVD,
        DVD_BURN_SIZE,
        DVD_AUTO_BURN,
        OUTPUT_DIR,
        KEEP_SOURCE_FILES
    }
}
