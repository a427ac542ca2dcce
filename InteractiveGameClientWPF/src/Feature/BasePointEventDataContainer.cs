/*
 * Wraps a CustomReward so WPF can bind to it. Changes to Cost and IsEnabled are copied into the
 * reward, raise PropertyChanged, and fire a callback only outside edit mode. While in edit mode,
 * an attached property on UI elements reports invalid inputs into a counter, and the container
 * shows as invalid while that counter is above zero. SaveState and LoadState take a JSON snapshot
 * and restore from it, letting an edit be rolled back.
 */
using InteractiveGameClientWPF.Service.ChannelPoints;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Windows;
using System.Runtime.CompilerServices;

namespace InteractiveGameClientWPF.Feature
{
  public class BasePointEventDataContainer : INotifyPropertyChanged
  {
    // attached properties

    public static readonly DependencyProperty IsAnyPointValueInvalidProperty =
    DependencyProperty.RegisterAttached("IsAnyPointValueInvalid", typeof(bool), typeof(BasePointEventDataContainer), new UIPropertyMetadata(false, OnIsAnyPointValueInvalidPropertyChanged));

    public CustomReward Reward { get; set; } = new CustomReward();
    public bool IsAnyPointValueInvalid { get; set; }

    /// <summary>
    /// Holds the JSON taken by SaveState; null means there is nothing to restore. It is excluded
    /// from JSON so a snapshot never contains an earlier snapshot.
    /// </summary>
    [JsonIgnore]
    protected string storedState;

    [JsonIgnore]
    protected bool isInEditMode;

    [JsonIgnore]
    protected int isAnyValueInvalidCounter;

    /// <summary>
    /// These fields are not serialized themselves; snapshots carry their values through the public
    /// Cost and IsEnabled properties.
    /// </summary>
    protected bool isEnabled = true;
    protected int cost;

    public event PropertyChangedEventHandler PropertyChanged;

    public virtual void RaiseNotifyPropertyChanged([CallerMemberName] string propertyName = "")
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    [JsonIgnore]
    public virtual string DisplayedName { get; set; }

    [JsonIgnore]
    public virtual Action<BasePointEventDataContainer> OnRewardChangedInLookMode { get; set; }

    [JsonIgnore]
    public virtual bool IsInEditMode
    {
      get
      {
        return isInEditMode;
      }
      set
      {
        if (isInEditMode != value)
        {
          // Zeroed on every mode switch, so invalid reports from an earlier session do not carry
          // into the next one.
          isAnyValueInvalidCounter = 0;
          isInEditMode = value;
          RaiseNotifyPropertyChanged(nameof(IsInEditMode));
          // Raised as well because the derived flag depends on isInEditMode.
          RaiseNotifyPropertyChanged(nameof(IsAnyValueInvalidInEditMode));
        }
      }
    }

    [JsonIgnore]
    public virtual bool IsAnyValueInvalidInEditMode
    {
      get
      {
        // For example, with the counter at 2 but outside edit mode this returns false.
        return isInEditMode && isAnyValueInvalidCounter > 0;
      }
      set
      {
        if (value)
        {
          isAnyValueInvalidCounter++;
        }
        else
        {
          // Kept at zero or above, so an unbalanced false report cannot hide a later invalid report.
          if (isAnyValueInvalidCounter > 0)
          {
            isAnyValueInvalidCounter--;
          }
        }
        RaiseNotifyPropertyChanged(nameof(IsAnyValueInvalidInEditMode));
      }
    }

    protected void TriggerOnRewardChangedInLookMode()
    {
      if (IsInEditMode == false)
      {
        OnRewardChangedInLookMode?.Invoke(this);
      }
    }

    public virtual int Cost
    {
      get
      {
        return cost;
      }
      set
      {
        if (cost != value)
        {
          cost = value;
          // Reward must be non-null here; the value is copied in so the reward always matches the
          // bound Cost.
          Reward.Cost = value;
          RaiseNotifyPropertyChanged(nameof(Cost));
          TriggerOnRewardChangedInLookMode();
        }
      }
    }

    public virtual bool IsEnabled
    {
      get
      {
        return isEnabled;
      }
      set
      {
        if (isEnabled != value)
        {
          isEnabled = value;
          Reward.IsEnabled = value;
          RaiseNotifyPropertyChanged(nameof(IsEnabled));
          TriggerOnRewardChangedInLookMode();
        }
      }
    }



    public virtual bool SaveState()
    {
      try
      {
        // Serializes Reward, Cost, IsEnabled and IsAnyPointValueInvalid; members marked JsonIgnore
        // are left out.
        storedState = JsonConvert.SerializeObject(this);
      }
      catch (Exception err)
      {
        HelperIO.HelperLog.LogWithConsole($"Reward SaveState error: {err}");
        return false;
      }

      return true;
    }

    public virtual bool LoadState()
    {
      if (storedState == null)
      {
        return false;
      }

      bool isError = false;

      try
      {
        // Deserialized as the base type even for derived containers, so only Reward, IsEnabled and
        // Cost are copied back.
        BasePointEventDataContainer container = JsonConvert.DeserializeObject<BasePointEventDataContainer>(storedState);

        Reward = container.Reward;
        // Writes the backing fields directly, so the reward is not resynced and the look-mode
        // callback does not fire.
        isEnabled = container.IsEnabled;
        cost = container.Cost;
      }
      catch (Exception err)
      {
        HelperIO.HelperLog.LogWithConsole($"Reward LoadState error: {err}");
        isError = true;
      }

      // Cleared whether or not the restore worked, so a second LoadState without a new SaveState
      // returns false.
      storedState = null;

      // A null property name tells WPF bindings that every property may have changed.
      RaiseNotifyPropertyChanged(null);

      return isError == false;
    }

    public virtual string GetEventStorageKey()
    {
      return Reward.EventID;
    }

    /// <summary>
    /// Does nothing in the base; the base key is always the reward's current EventID.
    /// </summary>
    public virtual void SetEventStorageKey(string key)
    {

    }

    public virtual void RestorePreviousEventID()
    {

    }

    public static void OnIsAnyPointValueInvalidPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
      var source = obj as FrameworkElement;
      if (source != null)
      {
        var container = source.DataContext as BasePointEventDataContainer;
        if (container != null)
        {
          if (e.NewValue is bool)
          {
            // A true new value raises the invalid counter, and false lowers it.
            bool isValid = (bool)e.NewValue;
            container.IsAnyValueInvalidInEditMode = isValid;
          }
        }
      }
    }
  }
}
