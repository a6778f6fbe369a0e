/*
 * Adds a category dropdown to a host main form and uses it to filter the host's existing preset
 * dropdown. Init finds the host's preset combo and paste button, narrows and shifts the preset
 * combo to make room, and hooks form resizing. The host then drives everything through DoAction:
 * PRESETLIST_PREPARED stores the preset collection and builds the category combo once,
 * INIT_CTRL_VALUES fills categories and restores the saved choice, and a category change saves its
 * index and refills the preset combo. Most actions use cmbCategory, so they only work after
 * PRESETLIST_PREPARED has created it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Text;
using System.Windows.Forms;
using AlnoZa.AppFxApi;
using AlnoZa.AppFxApi.Defs;
using AlnoZa.Controls;
using AlnoZa.Presets;
using AlnoZa.Resources;
using AlnoZa.Utils;

namespace AlnoZa.YTConverterAppExt
{
    public class AppExtender : IAppExtender
    {
        protected static ILogWriter Log;
        protected Form parentMainForm;
        protected IPropsCache propsCache;
        protected PropsProvider provider;
        /// <summary>
        /// Lets ModifyForm create and add the category combo only once, however often the preset
        /// list is prepared.
        /// </summary>
        protected bool firstTimeModifyFormCall;
        protected ComboBox cmbCategory;
        protected ComboBox cmbPreset;
        protected Button btnPaste;
        protected PresetCollection presets;

        #region API

        public AppExtender()
        {
            this.firstTimeModifyFormCall = true;
        }

        public virtual void Init(ILogWriter log, Form mainForm, ILocalizedFormList locMgr,
            IPropsCache propsCacheAndProvider, IPropMan propman, string regKey)
        {
            Log = log;
            Log.Debug(Strings.LogInit);
            propsCache = propsCacheAndProvider;
            // The same object cast to the concrete type; it is null when the host passes another
            // implementation, and it holds the saved category and preset indexes.
            provider = propsCacheAndProvider as PropsProvider;
            parentMainForm = mainForm;

            // The handler is attached before cmbCategory exists, which is why it checks for null.
            parentMainForm.SizeChanged += new EventHandler(PresetCategoryObjectMover);
            GetRefToPresetComboItems();
            Log.Debug(Strings.LogInitCompleted);
        }

        private void PresetCategoryObjectMover(object sender, EventArgs e)
        {
            if (cmbCategory != null)
            {
                cmbCategory.Top = cmbPreset.Top;
            }
        }

        private void GetRefToPresetComboItems()
        {
            Log.Debug(Strings.LogRefToPresetList);
            // Looked up by name among the form's top-level controls; the as-cast yields null if
            // that control is not a ComboBox.
            cmbPreset = parentMainForm.Controls[Strings.ControlNamePresetList] as ComboBox;

            // Shrinking the preset combo and moving it 117 px right leaves a gap on its left,
            // which ModifyForm fills with the category combo.
            cmbPreset.Width = 325;
            cmbPreset.Left += 117;

            btnPaste = parentMainForm.Controls[Strings.ControlNamePasteListBtn] as Button;
            Log.Debug(Strings.LogRefToPresetListCompleted);
        }

        public virtual object DoAction(string action, Form form, object obj1, object obj2, object obj3 = null)
        {
            return DoAction(Helper<ACT>.StringToEnum(action), form, obj1, obj2);
        }

        public virtual object DoAction(ACT action, Form form, object obj1, object obj2, object obj3 = null)
        {
            object result = null;

            // result is never assigned, so every action returns null.
            if (Log.IsInfoEnabled) Log.Info(Strings.ActionMessage + action + Strings.ActionReceived);

            try
            {
                switch (action)
                {
                    case ACT.PRESETLIST_PREPARED:
                        presets = obj1 as PresetCollection;
                        ModifyForm();
                        break;
                    case ACT.INIT_CTRL_VALUES:
                        cmbCategory.Top = cmbPreset.Top;
                        InitControlsValues();
                        break;
                    case ACT.MAINPAGE_LEFT_PANEL_LOAD_STARTED:
                        presets = obj1 as PresetCollection;
                        // A selected index of -1 makes the filter show all presets instead of one
                        // category.
                        SetPresetComboItemsFiltered(cmbCategory.SelectedIndex);
                        break;
                    case ACT.MAINFORM_LOAD_COMPLETED:
                        cmbCategory.Enabled = cmbPreset.Enabled;
                        break;
                }
            }
            catch (Exception exception)
            {
                // Exceptions from any action, such as touching cmbCategory before it exists, are
                // logged and swallowed, and DoAction still returns null.
                Log.Error(Strings.ErrorMessage + exception.Message);
            }

            return result;
        }

        protected virtual void ModifyForm()
        {
            if (!firstTimeModifyFormCall) return;
            firstTimeModifyFormCall = false;

            cmbCategory = new ComboBox();
            cmbCategory.Name = Strings.ControlNamePresetCategories;
            cmbCategory.Left = btnPaste.Left + btnPaste.Width + 15;
            cmbCategory.Top = cmbPreset.Top;
            // Fills the gap up to 10 px before the preset combo; e.g. paste button at Left 10 with
            // Width 80 gives Left 105, and a preset combo at Left 250 gives Width 250 - 105 - 10 =
            // 135.
            cmbCategory.Width = cmbPreset.Left - cmbCategory.Left - 10;
            // Anchored top and left, the dropdown does not follow resizes by itself, so the
            // SizeChanged handler realigns its Top.
            cmbCategory.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            cmbCategory.DropDownStyle = ComboBoxStyle.DropDownList;

            cmbCategory.SelectedIndexChanged += new EventHandler(cmbCategory_SelectedIndexChanged);
            parentMainForm.Controls.Add(cmbCategory);

            // Without a preset collection yet, filling waits for INIT_CTRL_VALUES.
            if (presets != null)
                InitControlsValues();
        }

        void cmbCategory_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Saves the index under the PresetCategory key before refilling, so the choice
            // survives restarts; assigning SelectedIndex in InitControlsValues also lands here.
            provider.set(PN.PresetCategory.ToString(), cmbCategory.SelectedIndex);
            SetPresetComboItemsFiltered(cmbCategory.SelectedIndex);
        }

        private void InitControlsValues()
        {
            if (Log.IsTraceEnabled) Log.Trace(Strings.LogInitControlsValues);
            var resources = new ResourceManager(Strings.CommonDataResourceName, typeof(CommonData).Assembly);
            cmbCategory.Items.Clear();
            foreach (var categoryName in presets.Categories)
            {
                // Category names double as resource keys; a missing or empty translation falls
                // back to the raw name.
                var localizedName = resources.GetString(categoryName);
                var category = String.IsNullOrEmpty(localizedName) ? categoryName : localizedName;
                cmbCategory.Items.Add(category);
            }
            // Items.Clear leaves SelectedIndex at -1, so -1 is the default when nothing is saved.
            int categoryIndex = provider.get<int>(PN.PresetCategory.ToString(), cmbCategory.SelectedIndex);

            if (cmbCategory.Items.Count > 0)
            {
                // A stale saved index is reset, e.g. saved 5 with 3 categories becomes 0; with no
                // categories the index stays -1.
                if (categoryIndex == -1 || categoryIndex > cmbCategory.Items.Count - 1)
                    categoryIndex = 0;
            }
            else
            {
                categoryIndex = -1;
            }
            // Changing SelectedIndex raises SelectedIndexChanged, which saves the index and
            // filters the presets.
            cmbCategory.SelectedIndex = categoryIndex;
        }

        /// <summary>
        /// Fills preset dropdown by items having selected category.
        /// </summary>
        private void SetPresetComboItemsFiltered(int cat)
        {
            if (Log.IsTraceEnabled) Log.Trace(Strings.LogSetPresetComboItemsFiltered);
            // No category selected: list all presets, select the first if any, and enable the
            // combo.
            if (cat == -1)
            {
                SetPresetComboItems(GuiLib.CreateCustomItemsList(presets.Presets));
                if (cmbPreset.Items.Count > 0)
                {
                    cmbPreset.SelectedIndex = 0;
                }
                cmbPreset.Enabled = true;
                return;
            }
            // The saved preset index is taken as a position in the filtered list, defaulting to
            // the collection's DefaultPreset.
            int preset = provider.get<int>(PN.PresetValue.ToString(), presets.DefaultPreset);
            SetPresetComboItems(GuiLib.CreateCustomItemsList(GetSubPresets(cmbCategory.SelectedIndex)));
            DoPresetValue(preset);
        }

        private void DoPresetValue(int preset)
        {
            if (Log.IsTraceEnabled) Log.Trace(Strings.LogDoPresetValue);
            // An out-of-range saved index falls back to the first item; an empty list stays
            // unselected.
            if ((cmbPreset != null) && (preset > -1) && (preset < cmbPreset.Items.Count))
            {
                cmbPreset.SelectedIndex = preset;
            }
            else
            {
                if (cmbPreset.Items.Count > 0)
                    cmbPreset.SelectedIndex = 0;
            }
        }

        public void SetPresetComboItems(IList<CustomListItem<CustomListItemRow>> items)
        {
            if (Log.IsTraceEnabled) Log.Trace(Strings.LogSetPresetComboItems);
            cmbPreset.Items.Clear();
            foreach (var item in items)
            {
                // Each row is wrapped with the Text of its first column as the visible label.
                cmbPreset.Items.Add(new ComboBoxItem<CustomListItem<CustomListItemRow>>(
                    item, item[0].Text));
            }
        }

        private IList<Preset> GetSubPresets(int cat)
        {
            if (Log.IsTraceEnabled) Log.Trace(Strings.LogGetSubPresetsFiltered);
            // The combo items were added in the same order as presets.Categories, so a combo index
            // maps straight to a category name; invalid indexes use the first.
            if (cat < 0 || cat >= cmbCategory.Items.Count)
                cat = 0;
            IList<Preset> subPresets = new List<Preset>();
            var categoryName = presets.Categories[cat];
            foreach (var preset in presets.Presets)
            {
                // Matching uses the raw, unlocalized category name, not the text shown in the
                // combo.
                if (preset.Category == categoryName)
                    subPresets.Add(preset);
            }
            return subPresets;
        }

        public virtual object Get(string name)
        {
            // Both Get overloads return null for every name.
            return null;
        }

        public virtual object Get(PN name)
        {
            return null;
        }

        #endregion API
    }
}
