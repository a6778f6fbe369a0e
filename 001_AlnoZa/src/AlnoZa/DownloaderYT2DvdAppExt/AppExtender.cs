/*
 * Extends the base AppExtender with DVD creation for the host main form. Init registers the burner
 * setting and looks up existing controls by name. The PRESETS_ARRIVE action builds a disc-size bar
 * and size labels once, and SELECTION_CHANGED keeps them current. BURN_DVD asks which burner to
 * use, and CONVERT makes a dated output folder, then starts a new DvdCreationWorker behind a
 * progress window whose stop handler cancels it. After a successful run the source files are
 * deleted unless the keep setting is on, and Get exposes the burn choice, a worker flag and the
 * output folder to the host.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using DvdAuthoring;
using AlnoZa.AppFx;
using AlnoZa.AppFxApi;
using AlnoZa.Controls;
using AlnoZa.YTConverterAppExt;
using AlnoZa.DialogForms;
using AlnoZa.Utils;
using AlnoZa.Resources;
using AlnoZa.Presets;

namespace AlnoZa.DownloaderYT2DvdAppExt
{
	public class AppExtender : YTConverterAppExt.AppExtender
	{
		private IList<string> Files;
		private string OutputDir;
		private List<Control> Controls = new List<Control>();

		private Dl2View Dl2View;
		private Button btnBurn;
		private Label lbl3;
		private Label lblConvDst;
		private Label lblOccupiedSpace;
		private Label SelectedFilesSize;
		private Label lblDvd;
		private Label lblDvdDl;
		private DiscSizeBar discSizeBar;
		private DvdCreationWorker myworker;
		private bool burnButtonClicked;

		public AppExtender() : base()
		{
		}

		public override void Init(ILogWriter log, Form mainForm, ILocalizedFormList locMgr, IPropsCache propsCacheAndProvider, IPropMan propman, string regKey)
		{
			base.Init(log, mainForm, locMgr, propsCacheAndProvider, propman, regKey);
			// Registers the burner choice with a default of 0, so ChooseBurner and
			// StartDvdCreation can read it before the user has picked anything.
			provider.addStorableValue(AppFxApi.Defs.PN.DVD_bin_type.ToString(), 0);
			GetControlsAndLabels();
		}

		public override object DoAction(string action, Form form, object obj1, object obj2, object obj3 = null)
		{
			// Converts the action name to the enum and forwards it; obj3 is not passed on, and
			// null is sent in its place.
			return DoAction(Helper<AppFxApi.Defs.ACT>.StringToEnum(action), form, obj1, obj2 , null);
		}

		public override object DoAction(AppFxApi.Defs.ACT action, Form form, object obj1, object obj2, object obj3 = null)
		{
			// res is never assigned, so every action returns null to the caller.
			object res = null;
			if (Log.IsInfoEnabled)
			{
				Log.Info("Begin processAction " + action + " ...");
			}
			// Any exception inside an action, including a bad cast of obj1, is logged by message
			// only and not rethrown.
			try
			{
				switch (action)
				{
					case AppFxApi.Defs.ACT.PRESETS_ARRIVE:
						presets = obj1 as PresetCollection;
						ModifyForm();
						break;
					case AppFxApi.Defs.ACT.INITIALIZED:
						btnBurn.Text = CommonData.CreateDVD;
						lblOccupiedSpace.Text = CommonData.OccupiedSpace;
						// MoveControlsUp may already have run from ModifyForm; its null guard
						// makes this second call do nothing.
						MoveControlsUp();
						break;
					case AppFxApi.Defs.ACT.BURN_DVD:
						ChooseBurner();
						break;
					case AppFxApi.Defs.ACT.CONVERT:
						StartDvdCreation(obj1 as IList<string>, obj2 as Preset);
						break;
					case AppFxApi.Defs.ACT.SELECTION_CHANGED:
						cmbCategory.Enabled = cmbPreset.Enabled;
						// obj1 must be a boxed float; any other type throws InvalidCastException,
						// which the catch below logs.
						UpdateSizeDisplay((float)obj1);
						break;
					default:
						break;
				}
			}
			catch (Exception ex)
			{
				Log.Error("processAction() - " + ex.Message);
			}
			return res;
		}

		private FormProgress GetFormProgressDialog()
		{
			// The progress window's stop handler is StopWork, which cancels whatever worker
			// myworker holds at that moment.
			FormProgress progress = new FormProgress(new FormProgress.StopProgressHandler(StopWork), parentMainForm, Log);
			progress.ShowProgressInCaption = true;
			progress.Icon = parentMainForm.Icon;
			progress.DisplayMode = ProgressDisplayMode.SubProgressMode;
			// Requires myworker to be set already, which StartDvdCreation does just before this
			// call.
			myworker.SetIProgress(progress);
			return progress;
		}

        private void StopWork()
        {
            myworker.Cancel();
        }

		protected override void ModifyForm()
		{
			// firstTimeModifyFormCall limits the control building below to one run, so repeated
			// PRESETS_ARRIVE actions add no duplicate controls.
			if (firstTimeModifyFormCall)
			{
				base.ModifyForm();
				MoveControlsUp();
				firstTimeModifyFormCall = false;

				discSizeBar = new DiscSizeBar(false);
				parentMainForm.Controls.Add(discSizeBar);
				// The bar sits 25 pixels above the paste button. The labels below take their
				// positions from the bar and from lblOccupiedSpace, so this creation order matters.
				discSizeBar.Location = new Point(btnPaste.Left, btnPaste.Top - 25 - discSizeBar.Height);
				discSizeBar.Width = discSizeBar.Width + 10;
				discSizeBar.Anchor = AnchorStyles.Bottom;

				lblOccupiedSpace = new Label();
				lblOccupiedSpace.Text = CommonData.OccupiedSpace;
				lblOccupiedSpace.Location = new Point(btnPaste.Left - 3, discSizeBar.Top - lblOccupiedSpace.Height + 3);
				lblOccupiedSpace.Anchor = AnchorStyles.Bottom;
				lblOccupiedSpace.AutoSize = true;
				parentMainForm.Controls.Add(lblOccupiedSpace);

				SelectedFilesSize = new Label();
				// Called only after lblOccupiedSpace exists, because UpdateSizeLabel positions itself
				// from it.
				UpdateSizeLabel(0f);
				SelectedFilesSize.Anchor = AnchorStyles.Bottom;
				parentMainForm.Controls.Add(SelectedFilesSize);

				lblDvd = new Label();
				lblDvd.Text = CommonData.Dvd;
				// The DVD and DVD DL captions are laid out 235 pixels apart, in a row after
				// lblOccupiedSpace.
				lblDvd.Location = new Point(lblOccupiedSpace.Left + lblOccupiedSpace.Width + 235, lblOccupiedSpace.Top);
				lblDvd.Anchor = AnchorStyles.Bottom;
				parentMainForm.Controls.Add(lblDvd);

				lblDvdDl = new Label();
				lblDvdDl.Text = CommonData.DvdDl;
				lblDvdDl.Location = new Point(lblDvd.Left + lblDvd.Width + 235, lblOccupiedSpace.Top);
				lblDvdDl.Anchor = AnchorStyles.Bottom;
				parentMainForm.Controls.Add(lblDvdDl);

				// Starts the bar at zero and the label at "0.00 MB".
				UpdateSizeDisplay(0f);
			}
		}

		private void GetControlsAndLabels()
		{
			// The `as` casts give null when a control is missing or of another type.
			btnBurn = parentMainForm.Controls["btnBurn"] as Button;
			Dl2View = parentMainForm.Controls["Dl2View"] as Dl2View;
			lblConvDst = parentMainForm.Controls["lblConvDst"] as Label;
		}

		private void MoveControlsUp()
		{
			if (Controls == null)
			{
				return;
			}
			// Shrinks the list and raises its label by 65 pixels, making room for the bar and
			// labels that ModifyForm adds.
			Dl2View.Height = Dl2View.Height - 65;
			lblConvDst.Top = lblConvDst.Top - 65;
			// Cleared once the move is done, so the guard above keeps the later call (ModifyForm,
			// then INITIALIZED) from moving them again.
			Controls = null;
		}

		public override object Get(AppFxApi.Defs.PN name)
		{
			switch (name)
			{
				case AppFxApi.Defs.PN.CREATE_DVD:
					return burnButtonClicked;
				case AppFxApi.Defs.PN.DVD_BURN_SIZE:
					// Reads myworker directly, so it depends on StartDvdCreation having created a
					// worker.
					return myworker.CloseWhenDone;
				case AppFxApi.Defs.PN.OUTPUT_DIR:
					return OutputDir;
				default:
					break;
			}
			return null;
		}

		public void UpdateSizeDisplay(float sizeInBytes)
		{
			if (discSizeBar != null)
			{
				discSizeBar.Value = sizeInBytes;
			}
			UpdateSizeLabel(sizeInBytes);
		}

		private void UpdateSizeLabel(float sizeInBytes)
		{
			// Bytes are divided twice by 1024; for example 52428800 bytes shows as "50.00 MB".
			SelectedFilesSize.Text = string.Format("{0:0.00} MB", sizeInBytes / 1024f / 1024f);
			// The label is placed just right of lblOccupiedSpace, so lblOccupiedSpace must already
			// be created and sized.
			SelectedFilesSize.Location = new Point(lblOccupiedSpace.Left + lblOccupiedSpace.Width + 5, lblOccupiedSpace.Top);
		}

		private void ChooseBurner()
		{
			LaunchBurnerForm dialog = new LaunchBurnerForm();
			// Preselects the stored burner index in the dialog.
			dialog.Index = provider.getInt(AppFxApi.Defs.PN.DVD_bin_type.ToString());
			// Only Cancel counts as refusal; any other result is taken as acceptance and its index
			// is stored.
			if (dialog.ShowDialog() == DialogResult.Cancel)
			{
				burnButtonClicked = false;
				return;
			}
			burnButtonClicked = true;
			provider.set(AppFxApi.Defs.PN.DVD_bin_type.ToString(), dialog.Index);
		}

		private void StartDvdCreation(IList<string> files, Preset preset)
		{
			if (files == null || files.Count == 0)
			{
				MessageBoxEx.Show(parentMainForm, "There are no files to create a DVD from.");
				return;
			}
			if (preset == null)
			{
				MessageBoxEx.Show(parentMainForm, "No preset is selected.");
				return;
			}
			if (Log.IsDebugEnabled)
			{
				Log.Debug("Starting DVD creation...");
			}
			// GetOutputDir creates the dated folder itself, so the existence check below normally
			// finds it present.
			OutputDir = GetOutputDir();
			try
			{
				if (!Directory.Exists(OutputDir))
				{
					Directory.CreateDirectory(OutputDir);
				}
			}
			catch (Exception ex)
			{
				Log.Debug("Cannot create the output folder '" + OutputDir + "'");
				Log.Debug(ex.Message);
				// If the folder cannot be created, the run falls back to the configured output
				// folder without the dated subfolder.
				OutputDir = provider.getString(AppFxApi.Defs.PN.OUTPUT_DIR.ToString());
				Log.Debug("Using the default output folder: " + OutputDir);
			}
			// The worker must exist before GetFormProgressDialog, because that method hands the
			// progress window to myworker. A new worker is made for each run, and its Complete
			// handler is attached before any work starts.
			myworker = new DvdCreationWorker(Log);
			myworker.Complete += myworker_Complete;
			FormProgress progress = GetFormProgressDialog();
			myworker.OutputDirectory = OutputDir;
			// The burner choice from ChooseBurner decides what the worker does after creation; the
			// two flags below come from DVD_BURN_SIZE and DVD_AUTO_BURN.
			myworker.AfterCreationAction = provider.getInt(AppFxApi.Defs.PN.DVD_bin_type.ToString());
			myworker.CloseWhenDone = provider.getBool(AppFxApi.Defs.PN.DVD_BURN_SIZE.ToString());
			myworker.PlaySoundOnFinish = provider.getBool(AppFxApi.Defs.PN.DVD_AUTO_BURN.ToString());
			// Kept so myworker_Complete knows which source files to delete after the run.
			Files = files;
			myworker.StartConversion(files, preset);
			// The progress window opens only after the conversion has been started.
			progress.ShowProgressForm(OutputDir, false);
		}

		/// <summary>
		/// Deletes the source files after a successful run unless KEEP_SOURCE_FILES is set. Paths
		/// that no longer exist are skipped. A file that fails to delete is left in place, and the
		/// loop moves on to the next file.
		/// </summary>
		private void myworker_Complete(object sender, RunWorkerCompletedEventArgs e)
		{
			if (!myworker.Success || provider.getBool(AppFxApi.Defs.PN.KEEP_SOURCE_FILES.ToString()))
			{
				return;
			}
			foreach (string s in Files)
			{
				if (File.Exists(s))
				{
					try
					{
						File.Delete(s);
					}
					catch (Exception)
					{
					}
				}
			}
		}

		private string GetOutputDir()
		{
			// Strips one trailing backslash so GetDirectoryName returns the real parent of the
			// last folder.
			string outputDir = provider.getString(AppFxApi.Defs.PN.OUTPUT_DIR.ToString());
			if (outputDir.EndsWith("\\"))
			{
				outputDir = outputDir.Substring(0, outputDir.Length - 1);
			}
			string parentDir = Path.GetDirectoryName(outputDir);
			string dateTimeName = GetDateTimeName();
			if (!string.IsNullOrEmpty(parentDir))
			{
				// lastPart keeps its leading backslash; the pattern is not anchored, so a
				// date-time name anywhere in the last folder name matches.
				string lastPart = outputDir.Substring(parentDir.Length);
				Regex regex = new Regex(GetDateTimePattern());
				if (regex.IsMatch(lastPart))
				{
					// When the configured folder is itself a dated DVD folder, the new one is made
					// beside it, not inside it, so folders do not nest across runs.
					outputDir = parentDir;
				}
			}
			if (!outputDir.EndsWith("\\"))
			{
				outputDir = outputDir + "\\";
			}
			// For a configured folder C:\Out the result is C:\Out\DVD followed by a space and the
			// bracketed date-time name.
			string dvdDir = outputDir + "DVD " + dateTimeName;
			if (!Directory.Exists(dvdDir))
			{
				Directory.CreateDirectory(dvdDir);
			}
			return dvdDir;
		}

		private string GetDateTimeName()
		{
			DateTime now = DateTime.Now;
			// Both strings follow the current culture, so their layout and separators vary by
			// machine.
			string dateNow = now.ToShortDateString();
			string timeNow = now.ToLongTimeString();
			// Each of these characters becomes '_', since '/', ':' and '\' cannot appear inside a
			// single folder name.
			string invalidChars = "/*&@:\\";
			char[] chars = invalidChars.ToCharArray();
			for (int i = 0; i < chars.Length; i++)
			{
				dateNow = dateNow.Replace(chars[i], '_');
				timeNow = timeNow.Replace(chars[i], '_');
			}
			return string.Format("({0} {1})", dateNow, timeNow);
		}

		/// <summary>
		/// The parentheses become '.', which in a regex matches any single character, and each run
		/// of digits matches any digits.
		/// </summary>
		private string GetDateTimePattern()
		{
			string name = GetDateTimeName();
			name = name.Replace('(', '.');
			name = name.Replace(')', '.');
			string digitPattern = "[0-9]+";
			Regex regex = new Regex(digitPattern);
			// Each run of digits becomes "[0-9]+", while spaces, underscores and any letters such
			// as AM or PM stay literal.
			return regex.Replace(name, digitPattern);
		}
    }
}
