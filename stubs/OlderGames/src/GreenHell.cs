// Stand-in for Green Hell's own code (global namespace, Enums, AIs), not the game: the types and members the
// older brivavel folders call, as plain fields, properties and empty bodies. Raft's Network_Player.PlayerScript
// is a Player too.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Enums
{
    public enum Hand { Left, Right }

    public enum BackpackPocket { Inventory }

    public enum InjuryPlace { LHand, RHand, LLeg, RLeg }

    public enum InjuryType { SmallWoundAbrassion, SmallWoundScratch, Laceration, LacerationCat, Rash, Worm, WormHole, Leech, LeechHole, VenomBite, SnakeBite }

    public enum InjuryState { NotHealing }

    public enum ConsumeEffect { DirtSickness }
}

namespace AIs
{
    public class AI : MonoBehaviour
    {
        public enum AIID { }

        public bool m_Hallucination;

        public AIID GetAIID() => default;

        public string GetName() => null;

        public static bool IsEnemy(AIID id) => false;

        public static bool IsSnake(AIID id) => false;

        public static bool IsScorpion(AIID id) => false;

        public static bool IsSpider(AIID id) => false;
    }

    public class AnimationModule
    {
        public bool m_StartFromRandomFrame;
    }

    public class HumanAI : AI
    {
        public AnimationModule m_AnimationModule;
    }
}

public class Player : MonoBehaviour
{
    public bool IsDead;

    public void RespawnWithoutBed(bool immediate) { }
}

public class FPPController : MonoBehaviour
{
    public float m_WalkSpeed;
    public float m_RunSpeed;
}

public class RainManager : MonoBehaviour
{
}

public static class Cheats
{
    public static bool m_GodMode;
}

public class PlayerConditionModule : MonoBehaviour
{
    public float m_NutritionCarbo;
    public float m_NutritionFat;
    public float m_NutritionProteins;
    public float m_Hydration;
    public float m_Energy;
    public float m_Dirtiness;
    public float m_MaxDirtiness;
    public int m_Sanity;

    public static PlayerConditionModule Get() => null;
}

public class PlayerSanityModule : MonoBehaviour
{
    public void ResetSanity() { }

    public int GetAIHallucinationsSanityLevel() => 0;
}

public class Disease
{
    public int m_MaxLevel;

    public bool IsActive() => false;

    public void IncreaseLevel(int level) { }
}

public class PlayerDiseasesModule : MonoBehaviour
{
    public static PlayerDiseasesModule Get() => null;

    public void HealAllDiseases() { }

    public Disease GetDisease(Enums.ConsumeEffect effect) => null;

    public void RequestDisease(Enums.ConsumeEffect effect, float delay, int level, int fromItem) { }
}

public class BIWoundSlot : MonoBehaviour
{
    public void SetInjury(Injury injury) { }
}

public class Injury
{
    public Injury m_ParentInjury;

    public BIWoundSlot GetSlot() => null;

    public Enums.InjuryPlace GetInjuryPlace() => default;

    public void RemoveBandage() { }
}

public class PlayerInjuryModule : MonoBehaviour
{
    public List<Injury> m_Injuries;

    public void ResetInjuries() { }

    public int GetInjuriesCount() => 0;

    public Injury GetInjury(int index) => null;

    public void AddInjury(Enums.InjuryType type, Enums.InjuryPlace place, BIWoundSlot slot, Enums.InjuryState state) { }
}

public class BodyInspectionController : MonoBehaviour
{
    public static BodyInspectionController Get() => null;

    public BIWoundSlot GetFreeWoundSlot(Enums.InjuryPlace place, Enums.InjuryType type, bool checkParent) => null;

    public void DestroyAnts(BIWoundSlot slot) { }

    public void DestroyMaggots(BIWoundSlot slot) { }
}

public class ItemInfo
{
    public float m_Health;
    public float m_MaxHealth;

    public bool IsTorch() => false;
}

public class Item : MonoBehaviour
{
    public ItemInfo m_Info;

    public void UpdateMe() { }
}

public class Torch : Item
{
    public float m_Fuel;
}

public class ItemsManager : MonoBehaviour
{
    public static ItemsManager Get() => null;

    public Item CreateItem(string itemName, bool callOnCreate, Vector3 position, Quaternion rotation) => null;
}

public class ItemSlot : MonoBehaviour
{
    public Item m_Item;

    public void DeleteItem() { }
}

public class InventoryBackpack : MonoBehaviour
{
    public ItemSlot GetSlotByIndex(int index, Enums.BackpackPocket pocket) => null;

    public void DropAllItems() { }
}

public class Skill
{
    public string m_Name;
    public float m_Value;

    public static T Get<T>() where T : Skill => null;
}

public class CraftingSkill : Skill
{
    public float m_InitialHealthMul;

    public float GetPlayerHealthMul() => 0f;

    public float GetItemHealthMul(Item item) => 0f;
}

public class SkillsManager : MonoBehaviour
{
    public List<Skill> m_Skills;
}

public class AIManager : MonoBehaviour
{
    public List<AIs.AI> m_ActiveAIs;

    public void DestroyAllEnemies() { }
}

public class SleepController : MonoBehaviour
{
    public void StartSleeping(object restingPlace, bool checkConditions) { }
}

public class TOD_CycleParameters
{
    public float Hour;
    public int Day;
}

public class TOD_Sky : MonoBehaviour
{
    public TOD_CycleParameters Cycle;
}

public class MainLevel : MonoBehaviour
{
    public TOD_Sky m_TODSky;

    public float GetCurrentTimeMinutes() => 0f;

    public void SetTimeConnected(TOD_CycleParameters cycle) { }

    public void UpdateCurentTimeInMinutes() { }

    public void SetDayTime(int hour, int minutes) { }
}

public class GameSettings
{
    public float m_FOVChange;

    public void ApplyFOVChange() { }
}

public class GreenHellGame : MonoBehaviour
{
    public static GreenHellGame Instance;

    public GameSettings m_Settings;

    public GameObject GetPrefab(string prefabName) => null;
}

public class CameraManager : MonoBehaviour
{
    public static CameraManager Get() => null;

    public float GetDefaultFOV() => 0f;
}

public static class SaveGame
{
    public static void Save(string slotName) { }
}

public static class LoadSaveGameMenuCommon
{
    public static string GetSlotName(bool isMultiplayer, int slot) => null;
}

public enum P2PGameVisibility { Singleplayer }

public class P2PPeer
{
    public object m_Address;
}

public class P2PNetworkReader
{
    public string ReadString() => null;
}

public class P2PNetworkMessage
{
    public P2PNetworkReader m_Reader;
}

public class P2PNetworkWriter
{
    public void StartMessage(short messageType) { }

    public void Write(string value) { }

    public void FinishMessage() { }
}

public class P2PSession
{
    public static P2PSession Instance;

    public P2PPeer LocalPeer;

    public P2PGameVisibility GetGameVisibility() => P2PGameVisibility.Singleplayer;

    public P2PPeer GetSessionMaster(bool includeLocal) => null;

    public void RegisterHandler(short messageType, Action<P2PNetworkMessage> handler) { }

    public void SendWriterToAll(P2PNetworkWriter writer, int channel) { }

    public void SendWriterTo(P2PPeer peer, P2PNetworkWriter writer, int channel) { }
}
