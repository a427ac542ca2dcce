/*
 * Adds a renamable event to the reward container. The displayed name is translated from the
 * reward's EventID for the given game. Choosing a new name maps it back to an ID, and the ID the
 * reward was first stored under is remembered. GetEventStorageKey and RestorePreviousEventID use
 * that remembered ID.
 */
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Service.ChannelPoints;
using UnitySharedTools.Data;
using Newtonsoft.Json;

namespace InteractiveGameClientWPF.Feature
{
  public class CustomPointEventDataContainer : BasePointEventDataContainer
  {
    [JsonIgnore]
    protected string gameName;

    [JsonIgnore]
    protected string oldEventID;

    public CustomPointEventDataContainer()
    {

    }

    public override string GetEventStorageKey()
    {
      // Falls back to the current ID when no storage key has been recorded.
      return oldEventID ?? Reward.EventID;
    }

    public override void SetEventStorageKey(string key)
    {
      oldEventID = key;
    }

    public override void RestorePreviousEventID()
    {
      if (Reward != null)
      {
        // If no key was ever recorded, this sets the reward's EventID to null.
        Reward.EventID = oldEventID;
      }
    }

    public CustomPointEventDataContainer(CustomReward reward, string gameName)
    {
      this.gameName = gameName;

      if (reward != null)
      {
        Reward = reward;
        cost = reward.Cost;
        isEnabled = reward.IsEnabled;
        SetEventStorageKey(reward.EventID);
      }
    }

    [JsonIgnore]
    public override string DisplayedName
    {
      get
      {
        return Lang.Instance.SafeGetGameEvent(Reward.EventID, gameName, Tools.Error);
      }
      set
      {
        var eventId = Lang.Instance.SafeGetGameEventIdByTrans(value, gameName, "");
        var oldId = Reward.EventID;
        if (oldId == eventId)
        {
          return;
        }

        if (ChannelPointsService.IsValidPointKey(eventId))
        {
          // Using oldEventID first keeps the original key across repeated renames: for A to B,
          // then B to C, the storage key stays A.
          SetEventStorageKey(oldEventID ?? oldId);
          Reward.EventID = eventId;
        }

        // Raised even when the translated ID is invalid and the reward was left unchanged, so the
        // binding reads the current name again.
        RaiseNotifyPropertyChanged(nameof(DisplayedName));
        TriggerOnRewardChangedInLookMode();
      }
    }
  }
}
