// Stand-in for PEAK's world objects, not the game: the map's scout statues, the wind zone, hazards and creatures
// (tornado, bees, the scoutmaster, ticks), the jellyfish's slip sounds, the rocket pack and the game's helper that
// spawns resources by name. Nothing moves or hurts; what the mod starts is printed as a [game] line.
using Photon.Pun;
using UnityEngine;

/// <summary>A spawned object (from Resources) prints where it appeared.</summary>
public sealed class Spawned : MonoBehaviour
{
    private void Start() => Debug.Log($"[game] {name} spawned at {transform.position}");
}

public sealed class ScoutStatue : MonoBehaviour
{
    public Vector3 Center() => transform.position + Vector3.up;
}

public sealed class MapHandler : MonoBehaviour
{
    private static MapHandler instance;
    public ScoutStatue[] statues;
    public int segment = 1;

    public static ScoutStatue CurrentScoutStatue => instance.statues[instance.segment];
    public static ScoutStatue PreviousScoutStatue => instance.statues[instance.segment - 1];

    private void Awake() => instance = this;
}

public sealed class WindChillZone : MonoBehaviour
{
    private void RPCA_ToggleWind(bool active, Vector3 direction, float strength) =>
        Debug.Log($"[game] wind {(active ? "on" : "off")} towards {direction}, strength {strength}");
}

public sealed class EruptionSpawner : MonoBehaviour { }

public sealed class Tornado : MonoBehaviour
{
    public Transform target;
    public float tornadoLifetimeMin = 20f;
    public float tornadoLifetimeMax = 40f;

    private void Start()
    {
        Debug.Log($"[game] tornado follows {target?.root.name} for {tornadoLifetimeMin}-{tornadoLifetimeMax} s");
        Destroy(gameObject, Random.Range(tornadoLifetimeMin, tornadoLifetimeMax));
    }
}

public sealed class BeeSwarm : MonoBehaviourPun
{
    [PunRPC]
    public void SetBeesAngryRPC(bool angry) => Debug.Log($"[game] bees angry {angry}");
}

public sealed class Scoutmaster : MonoBehaviour
{
    private Character target;

    public Character currentTarget
    {
        get => target;
        set { target = value; Debug.Log($"[game] scoutmaster targets {value?.characterName}"); }
    }
}

public sealed class SoundEffect
{
    public string name;

    public void Play(Vector3 position) => Debug.Log($"[game] sound {name} at {position}");
}

public sealed class SlipperyJellyfish : MonoBehaviour
{
    public SoundEffect[] slipSFX = { new SoundEffect { name = "slip" } };
}

/// <summary>A tick: attached to a character by view id, removed over its view's RPC.</summary>
public sealed class Bugfix : MonoBehaviour
{
    private PhotonView photonView;
    private Character targetCharacter;

    private void Awake() => photonView = GetComponent<PhotonView>();

    public void AttachBug(int targetViewID) => photonView.RPC(nameof(AttachBugRPC), RpcTarget.All, targetViewID);

    [PunRPC]
    public void AttachBugRPC(int targetViewID)
    {
        targetCharacter = PhotonView.Find(targetViewID).GetComponent<Character>();
        targetCharacter.Print("has a tick");
    }

    [PunRPC]
    public void RPCA_Remove()
    {
        targetCharacter.Print("tick removed");
        Destroy(gameObject);
    }
}

public sealed class Rocketpack : MonoBehaviour
{
    public GameObject explosionPrefab;
}

/// <summary>The game's helper (global name): spawns a resource by its Resources path, here or on the players the RPC targets.</summary>
public sealed class GameUtils : MonoBehaviourPun
{
    public static GameUtils instance;

    private void Awake() => instance = this;

    public void SpawnResourceAtPositionNetworked(string resourcePath, Vector3 position, RpcTarget target) =>
        photonView.RPC(nameof(RPC_SpawnResourceAtPosition), target, resourcePath, position);

    [PunRPC]
    public void RPC_SpawnResourceAtPosition(string resourcePath, Vector3 position) =>
        Instantiate(Resources.Load<GameObject>(resourcePath), position, Quaternion.identity);
}
