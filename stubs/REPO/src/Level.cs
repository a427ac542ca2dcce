// Stand-in for R.E.P.O.'s level, round and UI managers, not the game: the singletons the mod reaches, holding
// plain state. Messages meant for the players' screens are printed with Debug.Log.
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using UnityEngine;

public class GameManager : MonoBehaviour
{
    public static GameManager instance;
    /// <summary>0 single player, 1 multiplayer (a Photon room).</summary>
    public int gameMode;

    private void Awake() => instance = this;

    public static bool Multiplayer() => instance.gameMode == 1;
}

public class RunManager : MonoBehaviour
{
    public static RunManager instance;
    public bool levelIsMenu;
    internal bool enemiesSpawnedRemoving;

    private void Awake() => instance = this;

    public void EnemiesSpawnedRemoveStart() => enemiesSpawnedRemoving = true;

    public void EnemiesSpawnedRemoveEnd() => enemiesSpawnedRemoving = false;
}

public class LevelGenerator : MonoBehaviour
{
    public static LevelGenerator Instance;
    public bool Generated;
    internal int EnemiesSpawnTarget;

    private void Awake() => Instance = this;
}

public class RoomVolume : MonoBehaviour
{
    public Vector3 size = new Vector3(10f, 5f, 10f);

    public bool Contains(Vector3 p)
    {
        var d = p - transform.position;
        return Mathf.Abs(d.x) <= size.x / 2 && Mathf.Abs(d.y) <= size.y / 2 && Mathf.Abs(d.z) <= size.z / 2;
    }
}

public class LevelPoint : MonoBehaviour
{
    public RoomVolume Room;
}

public class SpawnPoint : MonoBehaviour { }

public class ExtractionPoint : MonoBehaviour
{
    internal int haulGoal;

    private void HaulGoalSet(int value)
    {
        haulGoal = value;
        RoundDirector.instance.extractionHaulGoal = value;
        Debug.Log($"[game] haul goal {value}");
    }
}

public class RoundDirector : MonoBehaviour
{
    public static RoundDirector instance;
    internal int extractionHaulGoal;
    internal ExtractionPoint extractionPointCurrent;

    private void Awake() => instance = this;
}

public class EnemyDirector : MonoBehaviour
{
    public static EnemyDirector instance;
    public readonly List<EnemyParent> enemiesSpawned = new List<EnemyParent>();

    private void Awake() => instance = this;

    public void FirstSpawnPointAdd(EnemyParent enemyParent) => enemiesSpawned.Add(enemyParent);
}

public class Item : Object { }

public class StatsManager : MonoBehaviour
{
    public static StatsManager instance;
    public Dictionary<string, Item> itemDictionary = new Dictionary<string, Item>();
    public Dictionary<string, int> itemsPurchased = new Dictionary<string, int>();
    public Dictionary<string, int> itemsPurchasedTotal = new Dictionary<string, int>();
    public Dictionary<string, int> playerUpgradeSpeed = new Dictionary<string, int>();

    private void Awake() => instance = this;
}

public class PunManager : MonoBehaviour
{
    public static PunManager instance;

    private void Awake() => instance = this;

    public int UpgradePlayerSprintSpeed(string steamID, int value = 1)
    {
        var stats = StatsManager.instance.playerUpgradeSpeed;
        stats.TryGetValue(steamID, out int level);
        stats[steamID] = level + value;
        Debug.Log($"[game] sprint speed upgrade of {steamID}: {stats[steamID]}");
        return stats[steamID];
    }
}

public class TruckScreenText : MonoBehaviour
{
    public static TruckScreenText instance;

    private void Awake() => instance = this;

    public void MessageSendCustom(string playerName, string message, int emojiType) => Debug.Log($"[game] truck chat: {message}");
}

public class MissionUI : MonoBehaviour
{
    public static MissionUI instance;

    private void Awake() => instance = this;

    public void MissionText(string message, Color colorMain, Color colorFlash, float time = 3f) => Debug.Log($"[game] mission text: {message}");
}

public class LocalizationManager : MonoBehaviour
{
    public static LocalizationManager instance;

    private void Awake() => instance = this;

    public string TTSLocaleGetCode() => "en";
}

public class InventorySpot : MonoBehaviour
{
    public ItemEquippable CurrentItem;
}

public class Inventory : MonoBehaviour
{
    public static Inventory instance;
    internal readonly List<InventorySpot> spots = new List<InventorySpot>();

    private void Awake() => instance = this;

    public List<InventorySpot> GetAllSpots() => spots;
}

public static class SemiFunc
{
    public static bool IsMultiplayer() => GameManager.Multiplayer();

    public static bool IsMasterClient() => IsMultiplayer() && PhotonNetwork.IsMasterClient;

    public static bool MenuLevel() => RunManager.instance.levelIsMenu;

    public static List<PlayerAvatar> PlayerGetAll() => Object.FindObjectsOfType<PlayerAvatar>().ToList();

    public static List<LevelPoint> LevelPointsGetAll() => Object.FindObjectsOfType<LevelPoint>().ToList();

    public static List<LevelPoint> LevelPointsGetInPlayerRooms()
    {
        var players = PlayerGetAll();
        return LevelPointsGetAll().Where(p => p.Room != null && players.Any(a => p.Room.Contains(a.transform.position))).ToList();
    }

    /// <summary>Places a newly spawned enemy at the level point farthest from the players.</summary>
    public static bool EnemySpawn(Enemy enemy)
    {
        var players = PlayerGetAll();
        var point = LevelPointsGetAll().OrderByDescending(p => players.Min(a => (a.transform.position - p.transform.position).sqrMagnitude)).FirstOrDefault();
        if (point == null) return false;
        enemy.EnemyTeleported(point.transform.position);
        return true;
    }
}
