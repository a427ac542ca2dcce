// Stand-in for Raft's own code (global namespace, UnityEngine.AzureSky, MeshCombineStudio), not the game: the
// types and members the older brivavel folders call, as plain fields, properties and empty bodies. Game.Player
// there is a Network_Player, so the Green Hell player calls those files make through it are members here too.
using System.Collections;
using System.Collections.Generic;
using Steamworks;
using UnityEngine;

public static class ComponentManager<T>
{
    /// <summary>
    /// Stays at its default, null for a class, until something assigns it. In Raft the game
    /// registers its single component of each type here.
    /// </summary>
    public static T Value;
}

public enum Messages { Authentification, PaintBlock, PlayerRespawn, Message_CreateAINetworkBehaviour, ObjectSpawner_SpawnItem }

public enum Target { All, Other }

public enum NetworkChannel { Channel_Game }

public enum EntityType { Player }

public enum ControllerType { Normal }

public enum SlotType { Backpack }

public enum EquipSlotType { Hat }

public enum AI_NetworkBehaviourType { Decay_Shark }

public class Message
{
    public Messages Type;
}

public class Message_NetworkBehaviour : Message
{
    public Message_NetworkBehaviour() { }

    public Message_NetworkBehaviour(Messages type, MonoBehaviour_Network behaviour) { Type = type; }
}

public class Message_OnEditText : Message_NetworkBehaviour
{
    public string newText;

    public Message_OnEditText() { }

    public Message_OnEditText(Messages type, MonoBehaviour_Network behaviour, string text, uint objectIndex) : base(type, behaviour)
    {
        newText = text;
    }
}

public class Message_PaintBlock : Message_NetworkBehaviour
{
    public Message_PaintBlock(Messages type, MonoBehaviour_Network behaviour, uint blockIndex, Vector3 position, SO_ColorValue colorOne, SO_ColorValue colorTwo, int side, uint pattern) : base(type, behaviour) { }
}

public class Message_CreateAINetworkBehaviour : Message
{
    public Message_CreateAINetworkBehaviour(Messages type, NetworkIDManager idManager, uint objectIndex, Vector3 position, AI_NetworkBehaviour behaviour, object data) { Type = type; }
}

public class Message_ObjectSpawner_SpawnItem : Message_NetworkBehaviour
{
    public Message_ObjectSpawner_SpawnItem(Messages type, MonoBehaviour_Network behaviour, Vector3 position, Vector3 rotation, uint spawnerIndex, uint objectIndex, uint behaviourIndex, uint itemIndex, int poolVariation) : base(type, behaviour) { }
}

public class NetworkIDManager
{
}

public class MonoBehaviour_Network : MonoBehaviour
{
    public uint ObjectIndex;
}

public class Raft_Network : MonoBehaviour
{
    public static bool IsHost;
    public static bool InMenuScene;
    public static bool WorldHasBeenRecieved;

    public Dictionary<CSteamID, Network_Player> remoteUsers;
    public NetworkIDManager NetworkIDManager;

    /// <summary>
    /// The body is empty, so the message goes nowhere. In the game this sends it over Steam P2P to
    /// the players that target names.
    /// </summary>
    public void RPC(Message message, Target target, EP2PSend sendType, NetworkChannel channel = NetworkChannel.Channel_Game) { }
}

public class Network_Player : MonoBehaviour_Network
{
    public Raft_Network Network;
    public CSteamID steamID;
    public PersonController PersonController;
    public PlayerStats Stats;
    public PlayerInventory Inventory;
    public Player PlayerScript;
    public RessurectComponent RessurectComponent;
    public Camera Camera;
    public CharacterModelModifications currentModel;

    /// <summary>
    /// Empty here too, so nothing is sent, whereas the game sends the message over the network.
    /// </summary>
    public void SendP2P(Message message, EP2PSend sendType, NetworkChannel channel = NetworkChannel.Channel_Game) { }

    public Item GetCurrentItem(Enums.Hand hand) => null;

    public void SetWantedItem(Enums.Hand hand, Item item, bool immediate) { }

    public void SetCurrentItem(Enums.Hand hand, Item item) { }

    public void SetupActiveController() { }

    public void DropItem(Item item, bool fromHand) { }

    public void Kill() { }
}

public class RessurectComponent : MonoBehaviour
{
    public bool BeingCarried;
    public Network_Player CarriedByPlayer;

    public void StopCarryingPlayer(bool dropped) { }
}

public class PersonController : MonoBehaviour
{
    public float gravity;
    public float jumpSpeed;
    public float sprintSpeed;
    public float normalSpeed;
    public float swimSpeed;
    public ControllerType controllerType;

    public void SwitchControllerType(ControllerType type) { }
}

public class Stat
{
    public float Value;
}

public class Stat_Target : Stat
{
    public Stat statTarget;
}

public class Stat_Health : Stat_Target
{
    public void SetMaxValue(float value) { }
}

public class Stat_Oxygen : Stat
{
    public void SetOxygenLostPerSecond(float value) { }
}

public class Stat_Consumable
{
    public Stat_Target Normal;

    public void Consume(float normal, float bonus, bool log) { }
}

public class PlayerStats : MonoBehaviour
{
    public Stat_Consumable stat_thirst;
    public Stat_Consumable stat_hunger;
    public Stat_Health stat_health;
    public Stat_Oxygen stat_oxygen;
}

public class Item_Base
{
    public int UniqueIndex;
    public string UniqueName;
    public ItemInstance_Equipment settings_equipment;
}

public class ItemInstance_Equipment
{
    public EquipSlotType EquipType;
}

public class ItemInstance
{
    public string UniqueName;
    public Item_Base baseItem;
    public ItemInstance_Equipment settings_equipment;
    public int Amount;
    public int BaseItemMaxUses;

    /// <summary>
    /// Always null here, whereas the game returns a copy of the item instance.
    /// </summary>
    public ItemInstance Clone() => null;
}

public static class ItemManager
{
    /// <summary>
    /// Always null, even for a known name, whereas the game looks the item up by its unique name.
    /// </summary>
    public static Item_Base GetItemByName(string name) => null;
}

public class Slot : MonoBehaviour
{
    public ItemInstance itemInstance;
    public bool IsEmpty;
    public bool active;
    public SlotType slotType;

    public void Reset() { }

    public void SetItem(Item_Base item, int amount) { }

    public void SetItem(ItemInstance item) { }

    public void RemoveItem(int amount) { }

    public bool HasValidItemInstance() => false;

    public void IncrementUses(int uses) { }
}

public class Slot_Equip : Slot
{
}

public class Hotbar : MonoBehaviour
{
    public int GetSelectedSlotIndex() => 0;

    public void SelectHotslot(Slot slot) { }
}

public class Inventory : MonoBehaviour
{
    public List<Slot> allSlots;

    public void AddItem(string uniqueItemName, int amount) { }
}

public class PlayerInventory : Inventory
{
    public List<Slot_Equip> equipSlots;
    public Hotbar hotbar;

    public Slot GetSelectedHotbarSlot() => null;

    public void DropCurrentItem() { }

    public void DropItem(Slot slot) { }
}

public class Storage_Small : MonoBehaviour
{
    public Inventory GetInventoryReference() => null;
}

public static class StorageManager
{
    public static List<Storage_Small> allStorages;
}

public class SO_ColorValue
{
}

public static class ColorPicker
{
    public static SO_ColorValue GetColorFromUniqueIndex(uint index) => null;
}

public class Block : MonoBehaviour_Network
{
    public Item_Base buildableItem;

    public static bool IsBlockIndexFoundation(int index) => false;

    public static bool IsBlockIndexFloor(int index) => false;

    public void SetInstanceColorAndPattern(SO_ColorValue colorOne, SO_ColorValue colorTwo, int side, uint pattern) { }

    public void SetHealth(float health) { }
}

public static class BlockCreator
{
    /// <summary>
    /// Gives null rather than a list, whereas the game returns the blocks placed in the world.
    /// </summary>
    public static List<Block> GetPlacedBlocks() => null;
}

public class Anchor_Stationary : MonoBehaviour_Network
{
}

public class Anchor_Throwable_Stand : MonoBehaviour_Network
{
}

public class RaftBounds : MonoBehaviour
{
    public Vector3 Center;
}

public static class Unstuck_PointManager
{
    public static Vector3 GetClosestUnstuckPoint(Vector3 position) => default;
}

public class Plant : MonoBehaviour
{
    public void Complete() { }
}

public class PlantationSlot
{
    public Plant plant;

    public void AddWater(bool full) { }
}

public class Cropplot : MonoBehaviour
{
    public List<PlantationSlot> plantationSlots;
}

public static class PlantManager
{
    public static List<Cropplot> allCropplots;
}

public class PlayerSpecificVariables
{
    public bool alwaysHealthy;
}

public class GameModeValue
{
    public PlayerSpecificVariables playerSpecificVariables;
}

public static class GameModeValueManager
{
    /// <summary>
    /// Always null here, whereas the game returns the values of the game mode being played.
    /// </summary>
    public static GameModeValue GetCurrentGameModeValue() => null;
}

public class SpawnableFloatingObject
{
    public string poolName;
    public int poolDuplicateCount;
    public uint uniqueIndex;
}

public class ObjectSpawner : MonoBehaviour
{
    public List<SpawnableFloatingObject> spawnableObjects;
    public uint UniqueIndex;

    public void SpawnItem(Vector3 position, Vector3 rotation, SpawnableFloatingObject item, uint objectIndex, uint behaviourIndex, int poolVariation) { }
}

public class ObjectSpawnerManager : MonoBehaviour_Network
{
    public List<ObjectSpawner> spawners;
}

public static class SaveAndLoad
{
    /// <summary>
    /// Always 0, so repeated calls give the same index, whereas the game hands out a new unique
    /// object index on each call.
    /// </summary>
    public static uint GetUniqueObjectIndex() => 0;
}

public static class NetworkUpdateManager
{
    /// <summary>
    /// Always 0 as well, whereas the game gives a new unique behaviour index on each call.
    /// </summary>
    public static uint GetUniqueBehaviourIndex() => 0;
}

public class Network_Entity : MonoBehaviour_Network
{
    public bool IsDead;
    public bool IsInvurnerable;
    public Stat_Health stat_health;
}

public class Network_Host : MonoBehaviour
{
    public void DamageEntity(Network_Entity entity, Transform hitTransform, float damage, Vector3 hitPoint, Vector3 hitNormal, EntityType damageInflictor) { }
}

public class AI_NetworkBehaviour : MonoBehaviour_Network
{
    public Network_Entity networkEntity;
    public AI_NetworkBehaviourType behaviourType;
}

public class AI_NetworkBehavior_Shark : AI_NetworkBehaviour
{
}

public class NameTag : MonoBehaviour
{
    public void SetTextNetworked(string text) { }
}

public class AI_NetworkBehaviour_Domestic : AI_NetworkBehaviour
{
    public NameTag nameTag;

    public void QuickTameLate() { }
}

public class AI_StateMachine : MonoBehaviour
{
}

public class AI_State
{
    public AI_StateMachine stateMachine;
}

public class AI_State_Decay_Shark : AI_State
{
    public float decayRespawnTime;
}

public class Network_Host_Entities : MonoBehaviour_Network
{
    public int SharkCount;

    public IEnumerator CreateShark(float delay, Vector3 position, AI_NetworkBehaviourType type) { yield break; }

    public AI_NetworkBehaviour CreateAINetworkBehaviour(AI_NetworkBehaviourType type, Vector3 position) => null;

    public AI_NetworkBehaviour CreateAINetworkBehaviour(AI_NetworkBehaviourType type, Vector3 position, float scale, uint objectIndex, uint behaviourIndex) => null;
}

public class Weather
{
}

public class WeatherManager : MonoBehaviour
{
    public Weather GetCurrentWeather() => null;

    public void SetWeather(string weatherName, bool instant) { }

    public void SetWeather(Weather weather, bool instant) { }
}

public class GraphicsSettingsBox
{
    public UnityEngine.UI.Slider FOVSlider;
}

public class ControlsSettingsBox
{
    public bool InvertMouseY;
    public float MouseSensitivity;
}

public class Settings : MonoBehaviour
{
    public GraphicsSettingsBox graphicsBox;
    public ControlsSettingsBox controls;
}

public class CharacterModelModifications : MonoBehaviour
{
}

namespace UnityEngine.AzureSky
{
    public class AzureTimeOfDay
    {
        public float hour;
    }

    public class AzureSkyController : MonoBehaviour
    {
        public AzureTimeOfDay timeOfDay;
    }
}

namespace MeshCombineStudio
{
    /// <summary>The in-game console; Helper/Game.cs calls its command method by name.</summary>
    public class Console : MonoBehaviour
    {
        public static Console instance;
    }
}
