/*
 * Constant texts: the log lines plug-ins write at their steps and the Name values of host controls
 * they look up.
 */
namespace AlnoZa.Resources
{
    /// <summary>The plug-ins' log texts and the names of the host's controls they look up.</summary>
    public static class Strings
    {
        public const string LogInit = "Init...";
        public const string LogInitCompleted = "Init completed";
        public const string LogRefToPresetList = "Getting the preset list...";
        public const string LogRefToPresetListCompleted = "Got the preset list";
        public const string LogInitControlsValues = "InitControlsValues";
        public const string LogSetPresetComboItemsFiltered = "SetPresetComboItemsFiltered";
        public const string LogDoPresetValue = "DoPresetValue";
        public const string LogSetPresetComboItems = "SetPresetComboItems";
        public const string LogGetSubPresetsFiltered = "GetSubPresets";
        /// <summary>
        /// The spaces sit at the inner edges, so ActionMessage and ActionReceived fit around an
        /// action name.
        /// </summary>
        public const string ActionMessage = "Action ";
        public const string ActionReceived = " received";
        public const string ErrorMessage = "DoAction() - ";
        /// <summary>
        /// These must equal the Name given to the host's controls; the example host sets cmbPreset
        /// and btnPaste to these same names.
        /// </summary>
        public const string ControlNamePresetList = "cmbPreset";
        public const string ControlNamePasteListBtn = "btnPaste";
        public const string ControlNamePresetCategories = "cmbCategory";
        public const string CommonDataResourceName = "AlnoZa.Resources.CommonData";
    }
}
