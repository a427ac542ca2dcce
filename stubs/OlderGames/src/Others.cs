// Stand-in for the other games' own code (global namespace) the older brivavel folders call, not the games:
// Rogue Legacy 2's traits, relics, abilities, save data and player controller, and the wind Streamer that
// Patch/WindPatcher.cs patches, as plain fields, properties and empty bodies.
using System;
using UnityEngine;

public enum TraitType { None, EnemiesCensored }

public enum RelicType { }

public enum RelicModType { Common, Legendary }

public enum AbilityType { }

public enum GameEvent { PlayerUpdateLevelUpTraits }

public class GameMessenger
{
}

public static class Messenger<TMessenger, TEvent>
{
    public static void Broadcast(TEvent gameEvent, object sender, EventArgs args) { }
}

public class TraitChangedEventArgs : EventArgs
{
    public TraitChangedEventArgs(TraitType traitOne, TraitType traitTwo) { }
}

public class BaseTrait : MonoBehaviour
{
    public TraitType TraitType;
}

public class TraitManager : MonoBehaviour
{
    public static TraitManager Instance;
}

public class TraitData
{
    public string Description_2;

    public string GetTraitTitleLocID() => null;
}

public static class TraitLibrary
{
    public static TraitData GetTraitData(TraitType traitType) => null;
}

public static class LocalizationManager
{
    public static string GetString(string locID, bool isFemale) => null;
}

public class CharacterData
{
    public TraitType TraitOne;
    public TraitType TraitTwo;
    public bool IsFemale;
}

public class PlayerSaveData
{
    public CharacterData CurrentCharacter;
}

public static class SaveManager
{
    public static PlayerSaveData PlayerSaveData;
}

public class EnemyController : MonoBehaviour
{
}

public class EnemySpawnController
{
    public EnemyController EnemyInstance;
}

public class SpawnControllerManager
{
    public EnemySpawnController[] EnemySpawnControllers;
}

public class BaseRoom : MonoBehaviour
{
    public SpawnControllerManager SpawnControllerManager;
}

public class PlayerController : MonoBehaviour
{
    public BaseRoom CurrentlyInRoom;
}

public static class PlayerManager
{
    public static PlayerController GetPlayerController() => null;
}

public static class EnemiesCensored_Trait
{
    public static MonoBehaviour ApplyCensoredEffect(EnemyController enemy) => null;
}

/// <summary>The wind; Patch/WindPatcher.cs reads its fields by name.</summary>
public class Streamer : MonoBehaviour
{
}
