/*
 * Authors a DVD-Video from a list of source files on a background worker, handing each file to
 * CDvdCreatorWrapper with video and audio settings taken from a Preset and mirroring progress and
 * errors into a progress window. The constructor creates the wrapper and registers the progress
 * and status callbacks, StartConversion stores the inputs and starts the worker, and bgw_DoWork
 * waits briefly for the window and then runs CreateDvd. The success and resultMessage fields are
 * written during the run, by CreateDvd or by OnError through the status callback, and read by
 * OnWorkFinished when the worker completes. OnWorkFinished then shows the result, may play a sound
 * and may launch a player found in the registry.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using AlnoZa.AppFx;
using AlnoZa.AppFxApi;
using AlnoZa.DialogForms;
using AlnoZa.DVSDVDCreator;
using AlnoZa.Presets;
using AlnoZa.Resources;
using AlnoZa.Utils;

namespace DvdAuthoring
{
  internal partial class DvdCreationWorker : WorkerBase
  {
    private IList<string> filesToCreateDvd;
    private Preset preset;
    private bool success;
    private string resultMessage;
    /// <summary>
    /// Both delegates are held in fields after being handed to the wrapper, so they stay reachable
    /// for as long as this worker does.
    /// </summary>
    private OnStatusCallback statusCallback;
    private OnProgressCallback progressCallback;
    private CultureInfo uiCulture;
    private string outputDirectory;
    private int afterCreationAction;
    private bool closeWhenDone;
    private bool playSoundOnFinish;

    /// <summary>
    /// InitializeWorker runs before the null check, so a null log throws only after the worker has
    /// been initialized.
    /// </summary>
    public DvdCreationWorker(ILogWriter log)
    {
      InitializeWorker(this);

      if (null == log)
        throw new ArgumentNullException("log");

      Log = log;
      bgw.WorkerSupportsCancellation = true;
      Complete += OnWorkCompleted;

      // The wrapper is created before the callbacks are registered on it.
      CDvdCreatorWrapper.wr_create();
      statusCallback = new OnStatusCallback(OnStatus);
      progressCallback = new OnProgressCallback(OnProgress);
      CDvdCreatorWrapper.wr_setProgressDelegate(progressCallback);
      CDvdCreatorWrapper.wr_setStatusDelegate(statusCallback);
    }

    private void OnWorkCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
    {
      OnWorkFinished(success, resultMessage);
    }

    public string OutputDirectory
    {
      get
      {
        return outputDirectory;
      }
      set
      {
        outputDirectory = value;
      }
    }

    public int AfterCreationAction
    {
      get
      {
        return afterCreationAction;
      }
      set
      {
        afterCreationAction = value;
      }
    }

    public bool CloseWhenDone
    {
      get
      {
        return closeWhenDone;
      }
      set
      {
        closeWhenDone = value;
      }
    }

    public bool PlaySoundOnFinish
    {
      get
      {
        return playSoundOnFinish;
      }
      set
      {
        playSoundOnFinish = value;
      }
    }

    public bool Success
    {
      get
      {
        return success;
      }
    }

    /// <summary>
    /// Always returns 0. The caller's UI culture is saved so the worker thread can use the same
    /// culture for resource strings.
    /// </summary>
    public int StartConversion(IList<string> filesToCreateDVD, Preset preset)
    {
      this.preset = preset;
      filesToCreateDvd = filesToCreateDVD;
      uiCulture = Thread.CurrentThread.CurrentUICulture;

      bgw.RunWorkerAsync();

      return 0;
    }

    protected override void bgw_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
    {
      Thread.CurrentThread.CurrentUICulture = uiCulture;
      DvdCreationWorker self = sender as DvdCreationWorker;

      // Polls at most 100 times at 20 ms, about two seconds, and stops early when there is no
      // progress window or it reports Ready. Either way the run goes on.
      for (int nPoll = 0; nPoll < 100; nPoll++)
      {
        Thread.Sleep(20);
        if (self.iprogress == null || self.iprogress.Ready)
          break;
      }

      if (self.iprogress != null)
      {
        self.iprogress.SetProgress(1);
        self.iprogress.SetTotalProgress(1);
      }

      CreateDvd();
    }

    private void CreateDvd()
    {
      iprogress.AddProcessString(new ProcessingString(OutputDirectory, iprogress.GetColor(ProgressColorKind.Info)), false);
      iprogress.AddProcessString(new ProcessingString(CommonData.DVDVideoCreation, iprogress.GetColor(ProgressColorKind.Info), true), false);

      // The temporary folder is a subfolder named "alone" inside the output directory.
      string tmpDirectory = Path.Combine(OutputDirectory, "alone");

      TDVSAudioStreamOptions audioStreamOptions = new TDVSAudioStreamOptions();
      audioStreamOptions.nFormatType = preset.AudioFormat;
      audioStreamOptions.nBitRate = preset.AudioBitrate;
      audioStreamOptions.nSampleRate = preset.AudioSampleRate;
      audioStreamOptions.nChannels = preset.AudioChannels;

      TDVSVideoStreamOptions videoStreamOptions = new TDVSVideoStreamOptions();
      // Container and codec types are fixed values here, and only size, frame rate and bitrate
      // come from the preset.
      videoStreamOptions.nContainerType = 8;
      videoStreamOptions.nVideoCodecType = 70;
      videoStreamOptions.nHeight = preset.VideoHeight;
      videoStreamOptions.dFrameRate = preset.VideoFrameRate;
      videoStreamOptions.nBitRate = preset.VideoBitrate;
      videoStreamOptions.nWidth = preset.VideoWidth;

      // PAL is chosen only for an exact frame rate of 25, so a rate such as 29.97 passes false.
      bool bIsPal = videoStreamOptions.dFrameRate == 25;
      CDvdCreatorWrapper.wr_setPal(bIsPal);

      foreach (string fileToCreateDVD in filesToCreateDvd)
      {
        // Each file gets its movie id back from wr_movieAdd by reference. The same video and audio
        // options are then attached with an output index of -1.
        int nMovieId = 0;
        int nOutVideo = -1;
        int nOutAudio = -1;

        CDvdCreatorWrapper.wr_movieAdd(fileToCreateDVD, ref nMovieId);
        CDvdCreatorWrapper.wr_addOutputVideoFormat(nMovieId, nOutVideo, videoStreamOptions);
        CDvdCreatorWrapper.wr_addOutputAudioFormat(nMovieId, nOutAudio, audioStreamOptions);
      }

      // If creating the folder or setting it throws, the output directory itself becomes the
      // temporary directory.
      try
      {
        Directory.CreateDirectory(tmpDirectory);
        CDvdCreatorWrapper.wr_setTmpDirectory(tmpDirectory);
      }
      catch (Exception)
      {
        tmpDirectory = OutputDirectory;
        CDvdCreatorWrapper.wr_setTmpDirectory(tmpDirectory);
      }

      CDvdCreatorWrapper.wr_setOutputDirectory(OutputDirectory);

      try
      {
        // The code after this call treats the run as finished once it returns, and the progress
        // and status callbacks report into this worker while it runs.
        CDvdCreatorWrapper.wr_start();
      }
      catch (Exception e) { OnError(e); return; }
      finally
      {
        try
        {
          // This deletes the temporary folder recursively, unless the fallback above made it the
          // output directory, which holds the authored result. Errors are ignored so that cleanup
          // never hides the outcome of the run.
          if (tmpDirectory != OutputDirectory)
            Directory.Delete(tmpDirectory, true);
        }
        catch (Exception)
        {
        }
      }

      // A cancelled run leaves success false, and OnWorkFinished then returns without a sound or a
      // result line. A failure that the engine reported through its status during the run stands.
      if (cancelled || resultMessage == CommonData.ConversionError)
      {
        return;
      }
      success = true;
      resultMessage = CommonData.ConversionCompleteSuccessful;
    }

    /// <summary>
    /// Removes the last two process lines, normally the two added at the start of CreateDvd, and
    /// shows the output directory instead. Called both for exceptions from wr_start and for an
    /// error status from the engine.
    /// </summary>
    private void OnError(Exception exception)
    {
      iprogress.RemoveLastProcessString();
      iprogress.RemoveLastProcessString();
      iprogress.AddProcessString(OutputDirectory);

      success = false;
      resultMessage = CommonData.ConversionError;

      if (Log.IsErrorEnabled)
        Log.Error("TException: " + exception.Message);
    }

    /// <summary>
    /// The flag is set first so OnProgress stops updating the window and OnWorkFinished shows no
    /// result.
    /// </summary>
    public override void Cancel()
    {
      if (Log.IsDebugEnabled)
        Log.Debug("Canceling RA");
      cancelled = true;
      CDvdCreatorWrapper.wr_cancel();
      bgw.CancelAsync();
      iprogress.HideAndClear();
    }

    /// <summary>
    /// A failing delete ends the loop, so the files after it are left in place.
    /// </summary>
    private void DeleteSourceFiles()
    {
      try
      {
        foreach (string fileName in filesToCreateDvd)
        {
          File.Delete(fileName);
        }
      }
      catch (Exception) { }
    }

    /// <summary>
    /// A successful run with CloseWhenDone set and AfterCreationAction equal to 2 only hides the
    /// window. Every other case clears CloseWhenDone before continuing.
    /// </summary>
    private void OnWorkFinished(bool succeeded, string message)
    {
      if (succeeded && CloseWhenDone && AfterCreationAction == 2)
      {
        iprogress.HideAndClear();
        return;
      }

      CloseWhenDone = false;

      if (cancelled)
        return;

      if (PlaySoundOnFinish)
      {
        Functions.PlayFinishSound(succeeded ? Functions.FinishSound.Success : Functions.FinishSound.Error);
      }

      (iprogress as FormProgress).AddProcessString(message, succeeded ? FormProgress.CommonIcons.OK : FormProgress.CommonIcons.Error,
        iprogress.GetColor(succeeded ? ProgressColorKind.Normal : ProgressColorKind.Warning));

      // After the result line is shown, the window switches to its ready state and the player may
      // be launched.
      iprogress.DisplayMode = ProgressDisplayMode.ShowReadyAndCancel;
      StartPlayer();
    }

    private void StartPlayer()
    {
      if (!success)
        return;

      // Only AfterCreationAction values below 2 launch the player.
      if (AfterCreationAction >= 2)
        return;

      string pathDVDNavigatorSD = null;
      try
      {
        // The player path is read from the application-paths key under HKEY_LOCAL_MACHINE. A read
        // failure is logged and ends the launch.
        Regedit con = new Regedit(Programs.APP_PATHS_REG_KEY, Regedit.HKEY.HKEY_LOCAL_MACHINE, false);
        pathDVDNavigatorSD = (string)con.GetValue(Programs.ID.DVD_NavigatorSD.ToString(), "");
      }
      catch (Exception)
      {
        if (Log.IsErrorEnabled)
          Log.Error(".ксReg"
                    + "_al.bitr"
                    + "act connect error");
        return;
      }

      if (!File.Exists(pathDVDNavigatorSD))
        return;

      // Trim removes backslashes at both ends, so "D:\DVD\" becomes "D:\DVD".
      string dvdDirectory = OutputDirectory.Trim('\\');

      string arguments = string.Format(CommonData.StartPlayer3, dvdDirectory, CommonData.StartPlayer6);
      // For action 1 the argument string is wrapped in a second format around the first.
      if (AfterCreationAction == 1)
        arguments = string.Format(CommonData.StartPlayer1, arguments, CommonData.StartPlayer4);

      Process player = new Process();
      player.StartInfo.FileName = pathDVDNavigatorSD;
      player.StartInfo.Arguments = arguments;
      player.Start();

      // The window is hidden only once the player process has been started.
      iprogress.HideAndClear();
    }

    /// <summary>
    /// The engine reports a fraction, so 0.42 becomes 42. DoEvents pumps pending window messages on
    /// the calling thread, and the return value is always 0.
    /// </summary>
    private int OnProgress(double progress)
    {
      progress *= 100;

      if (!cancelled)
        iprogress.SetProgress(progress);

      System.Windows.Forms.Application.DoEvents();

      return 0;
    }

    private int OnStatus(int status, int error)
    {
      // Only status 6 is handled. The error code goes into the logged message, and the
      // ConversionError result keeps CreateDvd from marking the run successful.
      switch (status)
      {
        case 6:
          OnError(new Exception("Status type: " + error));
          break;
      }

      return 0;
    }
  }
}
