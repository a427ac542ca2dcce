/*
 * A WPF view model that mirrors one named set of alert settings held by an AlertParametersModel:
 * the sound path and volume, the voice text, voice and volume, the two enable flags and a
 * random-nicknames flag. Loading goes from the model to the properties through OnModelChanged
 * while write-back is switched off, so filling the properties does not push them straight back.
 * After loading, any change to a registered property runs the shared static callback. That
 * callback builds a fresh AlertParameters from all properties and hands it to the model together
 * with IsSaveOnPropertyChanged. Voice text is converted both ways between the localized default
 * shown in the UI and a stored default constant.
 */
using HelperIO;
using InteractiveGameClientWPF.Command;
using InteractiveGameClientWPF.HelperUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Speech.Synthesis;
using System.Windows;

namespace InteractiveGameClientWPF.Feature
{
  public class AlertParametersVM : DependencyObject
  {
    /// <summary>
    /// All eight properties share OnPropertyChanged as their change callback. A new property takes
    /// part in write-back only if it uses the same metadata and is also added to the object built
    /// in OnPropertyChanged() and to the copy in OnModelChanged.
    /// </summary>
    public static readonly DependencyProperty IsEnabledCommonSoundAlertProperty =
        DependencyProperty.Register("IsEnabledCommonSoundAlert", typeof(bool), typeof(AlertParametersVM),
            new PropertyMetadata(OnPropertyChanged));

    public static readonly DependencyProperty IsRandomNicknamesEnabledProperty =
        DependencyProperty.Register("IsRandomNicknamesEnabled", typeof(bool), typeof(AlertParametersVM),
            new PropertyMetadata(OnPropertyChanged));

    public static readonly DependencyProperty IsEnabledCommonVoiceAlertProperty =
        DependencyProperty.Register("IsEnabledCommonVoiceAlert", typeof(bool), typeof(AlertParametersVM), new PropertyMetadata(OnPropertyChanged));

    public static readonly DependencyProperty CommonVoiceAlertSelectedVoiceProperty =
        DependencyProperty.Register("CommonVoiceAlertSelectedVoice", typeof(string), typeof(AlertParametersVM), new PropertyMetadata(OnPropertyChanged));

    public static readonly DependencyProperty CommonVoiceAlertTextProperty =
        DependencyProperty.Register("CommonVoiceAlertText", typeof(string), typeof(AlertParametersVM), new PropertyMetadata(OnPropertyChanged));



    public static readonly DependencyProperty CommonSoundAlertPathProperty =
        DependencyProperty.Register("CommonSoundAlertPath", typeof(string), typeof(AlertParametersVM), new PropertyMetadata(OnPropertyChanged));

    public static readonly DependencyProperty CommonSoundAlertVolumeProperty =
        DependencyProperty.Register("CommonSoundAlertVolume", typeof(double), typeof(AlertParametersVM), new PropertyMetadata(OnPropertyChanged));

    public static readonly DependencyProperty CommonVoiceAlertVolumeProperty =
        DependencyProperty.Register("CommonVoiceAlertVolume", typeof(double), typeof(AlertParametersVM), new PropertyMetadata(OnPropertyChanged));



    private AlertParametersModel model;
    public AlertParametersModel Model => model;
    /// <summary>
    /// This is false while InitParameters fills the properties from the model. Without it, every
    /// property set during loading would rebuild a half-updated AlertParameters and push it back to
    /// the model.
    /// </summary>
    private bool needUpdateModelOnPropertyChanged;
    private readonly string name;
    /// <summary>
    /// Passed to the model with every update built from the properties. It defaults to true.
    /// </summary>
    public bool IsSaveOnPropertyChanged
    {
      get;
      set;
    } = true;
    /// <summary>
    /// WPF calls this when a property's value changes. Changes are forwarded only once loading has
    /// finished.
    /// </summary>
    protected static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      if (d is AlertParametersVM vm && vm.needUpdateModelOnPropertyChanged)
      {
        vm.OnPropertyChanged();
      }
    }

    /// <summary>
    /// Returns true when the text equals the default voice text in any language held by Lang, so a
    /// default saved under one language is still recognized after a language switch.
    /// </summary>
    private bool IsDefaultTextAlert(string text)
    {
      return Lang.Instance.CommonVoiceAlertDefaultText.TransValues.Values.Contains(text);
    }

    /// <summary>
    /// Blank text, or any translation of the default, is stored as
    /// AlertParameters.CommonVoiceAlertTextDefault instead of the literal string. For example,
    /// leaving the localized default untouched stores the constant, not the visible wording.
    /// </summary>
    private string GetValidVoiceAlertTextFromProperty()
    {
      var text = CommonVoiceAlertText;
      bool isDefault = string.IsNullOrWhiteSpace(text) ||
                       IsDefaultTextAlert(text);
      return isDefault ? AlertParameters.CommonVoiceAlertTextDefault : text;
    }

    /// <summary>
    /// Each call sends the complete set of current property values, not only the one that changed.
    /// </summary>
    public void OnPropertyChanged()
    {
      Model.UpdateParameters(new AlertParameters()
      {
              CommonSoundAlertPath = CommonSoundAlertPath,
        CommonSoundAlertVolume = CommonSoundAlertVolume,
        IsEnabledCommonSoundAlert = IsEnabledCommonSoundAlert,
        CommonVoiceAlertText = GetValidVoiceAlertTextFromProperty(),
        CommonVoiceAlertVolume = CommonVoiceAlertVolume,
        IsEnabledCommonVoiceAlert = IsEnabledCommonVoiceAlert,
        CommonVoiceAlertSelectedVoice = CommonVoiceAlertSelectedVoice,

        IsRandomNicknamesEnabled = IsRandomNicknamesEnabled,
      }, IsSaveOnPropertyChanged);
    }

    /// <summary>
    /// This is the reverse of GetValidVoiceAlertTextFromProperty. Blank text, any translation of
    /// the default, or the stored constant becomes the default text in the current language, so the
    /// UI always shows it localized.
    /// </summary>
    private string GetValidVoiceAlertTextFromModel()
    {
      var text = Model.Data.CommonVoiceAlertText;
      bool isDefault = string.IsNullOrWhiteSpace(text) ||
                       IsDefaultTextAlert(text) || 
                       text == AlertParameters.CommonVoiceAlertTextDefault;
      return isDefault ? Lang.Instance.CommonVoiceAlertDefaultText.Trans : text;
    }

    public void OnModelChanged()
    {
      // If an exception occurs partway through, properties already copied keep their new values
      // and later ones stay as they were. The error is logged and not rethrown.
      try
      {
        this.CommonSoundAlertPath = Model.Data.CommonSoundAlertPath;
        this.CommonSoundAlertVolume = Model.Data.CommonSoundAlertVolume;
        this.IsEnabledCommonSoundAlert = Model.Data.IsEnabledCommonSoundAlert;
        this.CommonVoiceAlertText = GetValidVoiceAlertTextFromModel();
        this.CommonVoiceAlertVolume = Model.Data.CommonVoiceAlertVolume;
        this.IsEnabledCommonVoiceAlert = Model.Data.IsEnabledCommonVoiceAlert;
        // The stored voice name is passed through AlertManager.GetValidVoice before it is shown.
        this.CommonVoiceAlertSelectedVoice = AlertManager.GetValidVoice(Model.Data.CommonVoiceAlertSelectedVoice);        
        this.IsRandomNicknamesEnabled = Model.Data.IsRandomNicknamesEnabled;
      }
      catch (Exception e)
      {
        HelperLog.LogWithConsole(string.Format("OnModelChanged unexpected error: {0}", e));
      }
    }



    public string CommonSoundAlertDescription => Lang.Instance.CommonSoundAlertDescription.Trans;
    public string CommonVoiceAlertDescription => Lang.Instance.CommonVoiceAlertDescription.Trans;
    public string CommonSoundAlertVolumeDescription => Lang.Instance.CommonSoundAlertVolumeDescription.Trans;
    public string CommonVoiceAlertVolumeDescription => Lang.Instance.CommonVoiceAlertVolumeDescription.Trans;
    public string CommonRandomNicknamesDescription => Lang.Instance.CommonRandomNicknamesDescription.Trans;

    public bool IsEnabledCommonSoundAlert
    {
      get => (bool)GetValue(IsEnabledCommonSoundAlertProperty);
      set => SetValue(IsEnabledCommonSoundAlertProperty, value);
    }

    public bool IsRandomNicknamesEnabled
    {
      get => (bool)GetValue(IsRandomNicknamesEnabledProperty);
      set => SetValue(IsRandomNicknamesEnabledProperty, value);
    }

    public bool IsEnabledCommonVoiceAlert
    {
      get => (bool)GetValue(IsEnabledCommonVoiceAlertProperty);
      set => SetValue(IsEnabledCommonVoiceAlertProperty, value);
    }


    public string CommonVoiceAlertSelectedVoice
    {
      get => (string)GetValue(CommonVoiceAlertSelectedVoiceProperty);
      set => SetValue(CommonVoiceAlertSelectedVoiceProperty, value);
    }

    public string CommonVoiceAlertText
    {
      get => (string)GetValue(CommonVoiceAlertTextProperty);
      set => SetValue(CommonVoiceAlertTextProperty, value);
    }

    /// <summary>
    /// Each read creates a new SpeechSynthesizer and lists the installed voices by name. Any
    /// failure is logged and produces an empty list, so bindings still receive a list.
    /// </summary>
    public List<string> VoicesList
    {
      get
      {
        try
        {
          List<string> list = new SpeechSynthesizer().GetInstalledVoices().Select((InstalledVoice voice) => voice.VoiceInfo.Name).ToList();
          return list;
        }
        catch (Exception ex)
        {
          HelperLog.LogWithConsole(string.Format("TTS get list error: {0}", ex));
          return new List<string>();
        }
      }
    }

    public string CommonSoundAlertPath
    {
      get => (string)GetValue(CommonSoundAlertPathProperty);
      set => SetValue(CommonSoundAlertPathProperty, value);
    }

    public double CommonSoundAlertVolume
    {
      get => (double)GetValue(CommonSoundAlertVolumeProperty);
      set => SetValue(CommonSoundAlertVolumeProperty, value);
    }

    public double CommonVoiceAlertVolume
    {
      get => (double)GetValue(CommonVoiceAlertVolumeProperty);
      set => SetValue(CommonVoiceAlertVolumeProperty, value);
    }

    /// <summary>
    /// The file dialog opens in the folder of the current path. If deriving that folder throws, it
    /// falls back to an empty directory. The dialog's result replaces the path directly and reaches
    /// the model through the property callback.
    /// </summary>
    private void SelectSoundPath()
    {
      string directory;
      try
      {
        directory = System.IO.Path.GetDirectoryName(CommonSoundAlertPath);
      }
      catch (Exception e)
      {
        directory = "";
        HelperLog.LogWithConsole(string.Format("Get default directory error: {0}", e));
      }
      CommonSoundAlertPath = Tools.SelectFilePathViaDialog(directory, CommonSoundAlertPath);
    }
    /// <summary>
    /// Each read of this property creates a new command instance.
    /// </summary>
    public virtual RelayCommand CmdSelectPath
    {
      get
      {
        return new RelayCommand(delegate (object o)
        {
          SelectSoundPath();
        }, null);
      }
    }
    public virtual RelayCommand CmdTTS
    {
      get
      {
        return new RelayCommand(delegate (object o)
        {
          try
          {
            // Opens the Windows speech settings page through the ms-settings URI. Failures are
            // only logged.
            System.Diagnostics.Process.Start("ms-settings:speech");
          }
          catch (Exception e)
          {
            HelperLog.LogWithConsole(string.Format("CmdTTS error: {0}", e));
          }
        }, null);
      }
    }
    public string DescriptionTTS => Lang.Instance.AlertDescriptionTTS.Trans;
    public string CmdTextTTS => Lang.Instance.AlertTextTTS.Trans;

    /// <summary>
    /// The order matters: the flag is cleared before the model is created or reloaded and set again
    /// only after OnModelChanged has copied its data, so loading never writes back. The first call
    /// builds the model from name; later calls reload the existing model instead.
    /// </summary>
    public void InitParameters()
    {
      needUpdateModelOnPropertyChanged = false;
      if (model == null)
      {
        model = new AlertParametersModel(name);
      }
      else
      {
        model.LoadParameters();
      }
      OnModelChanged();
      needUpdateModelOnPropertyChanged = true;
    }

    /// <summary>
    /// Loading happens here in the constructor, so a new instance already holds the stored settings
    /// for name.
    /// </summary>
    public AlertParametersVM(string name)
    {
      this.name = name;
      InitParameters();
    }
  }
}
