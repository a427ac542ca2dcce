// Stand-in for PEAK's character classes, not the game: a character is one GameObject holding its PhotonView, its
// parts (items, inventory, afflictions, movement, climbing, customization) and ragdoll children with rigidbodies.
// State is plain data the mod reads and changes; each change it makes is printed with Debug.Log as a [game] line.
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using UnityEngine.InputSystem;

public class Character : MonoBehaviourPun
{
    public static Character localCharacter;
    public static List<Character> AllCharacters = new List<Character>();

    public string characterName;
    public CharacterData data = new CharacterData();
    public CharacterRefs refs = new CharacterRefs();
    public PlayerInventory player;
    public CharacterInput input;
    public CharacterGhost Ghost;
    private bool infiniteStamina;
    private bool locked;

    public Vector3 Center => transform.position + Vector3.up;
    public Vector3 Head => transform.position + Vector3.up * data.currentHeadHeight;

    private bool infiniteStam
    {
        get => infiniteStamina;
        set { infiniteStamina = value; Print($"infinite stamina {value}"); }
    }

    public bool statusesLocked
    {
        get => locked;
        private set { locked = value; Print($"statuses locked {value}"); }
    }

    private void Awake()
    {
        AllCharacters.Add(this);
        if (photonView.IsMine) localCharacter = this;
        player = GetComponent<PlayerInventory>();
        input = GetComponent<CharacterInput>();
        refs.afflictions = GetComponent<CharacterAfflictions>();
        refs.items = GetComponent<CharacterItems>();
        refs.movement = GetComponent<CharacterMovement>();
        refs.ragdoll = GetComponent<CharacterRagdoll>();
        refs.climbing = GetComponent<CharacterClimbing>();
        refs.ropeHandling = GetComponent<CharacterRopeHandling>();
        refs.vineClimbing = GetComponent<CharacterVineClimbing>();
        refs.balloons = GetComponent<CharacterBalloons>();
        refs.customization = GetComponent<CharacterCustomization>();
        refs.animations = GetComponent<CharacterAnimations>();
    }

    private void OnDestroy() => AllCharacters.Remove(this);

    private void Update()
    {
        if (infiniteStamina) data.currentStamina = 1f;
    }

    internal void Print(string what) => Debug.Log($"[game] {characterName} {what}");

    public void AddStamina(float amount)
    {
        data.currentStamina = Mathf.Clamp01(data.currentStamina + amount);
        Print($"stamina {data.currentStamina}");
    }

    public void AddExtraStamina(float amount)
    {
        data.extraStamina += amount;
        Print($"extra stamina {data.extraStamina}");
    }

    public void AddForceToBodyPart(Rigidbody body, Vector3 move, Vector3 force)
    {
        body.AddForce(force, ForceMode.Impulse);
        Print($"{body.name} pushed {force}");
    }

    public void RPCA_Fall(float seconds) => Print($"falls for {seconds} s");

    private void Fall(float seconds, float screenShake) => RPCA_Fall(seconds);

    [PunRPC]
    public void WarpPlayerRPC(Vector3 position, bool poof)
    {
        transform.position = position;
        Print($"warped to {position}");
    }

    [PunRPC]
    public void RPCA_ReviveAtPosition(Vector3 position, bool applyStatus, int segment)
    {
        data.dead = false;
        Ghost = null;
        transform.position = position;
        Print($"revived at {position}");
    }
}

public sealed class CharacterData
{
    public object currentClimbHandle;
    public float currentHeadHeight = 1.7f;
    public Vector3 groundPos;
    public Item currentItem;
    public float currentStamina = 1f;
    public float extraStamina;
    public bool dead;
    public bool fullyPassedOut;
    public Vector3 lookDirection_Flat = Vector3.forward;
    public Vector3 lookDirection_Right = Vector3.right;
    public Vector3 lookDirection_Up = Vector3.up;
    public float sinceGrounded;
    public float sinceJump;
    public bool usingBackpackWheel;
    public bool isSkeleton;

    public void SetSkeleton(bool skeleton)
    {
        isSkeleton = skeleton;
        Debug.Log($"[game] skeleton {skeleton}");
    }
}

public sealed class CharacterRefs
{
    public CharacterAfflictions afflictions;
    public CharacterAnimations animations;
    public CharacterBalloons balloons;
    public CharacterCustomization customization;
    public CharacterItems items;
    public CharacterMovement movement;
    public CharacterRagdoll ragdoll;
    public CharacterClimbing climbing;
    public CharacterRopeHandling ropeHandling;
    public CharacterVineClimbing vineClimbing;
}

/// <summary>What a dead character's ghost follows.</summary>
public sealed class CharacterGhost
{
    public Character m_target;
}

public sealed class CharacterInput : MonoBehaviour
{
    public static InputAction action_moveForward = Move("Forward", "<Keyboard>/w");
    public static InputAction action_moveBackward = Move("Backward", "<Keyboard>/s");
    public static InputAction action_moveLeft = Move("Left", "<Keyboard>/a");
    public static InputAction action_moveRight = Move("Right", "<Keyboard>/d");

    public bool jumpWasPressed;
    public bool usePrimaryWasPressed;
    public bool useSecondaryWasPressed;

    private static InputAction Move(string name, string path) => new InputAction(name, new InputBinding { name = name, path = path });
}

/// <summary>Movement values; a changed value is printed on the next frame.</summary>
public sealed class CharacterMovement : MonoBehaviour
{
    public float jumpGravity = 15f;
    public float maxGravity = -20f;
    public float movementModifier = 1f;
    private string shown;

    private void Update()
    {
        var now = $"jump gravity {jumpGravity}, max gravity {maxGravity}, movement {movementModifier}";
        if (shown != null && shown != now) GetComponent<Character>().Print(now);
        shown = now;
    }
}

public enum BodypartType { Hip, Torso, Head, Arm_L, Arm_R }

public sealed class Bodypart : MonoBehaviour
{
    private Rigidbody rig;

    public Rigidbody Rig => rig;

    private void Awake() => rig = GetComponent<Rigidbody>();
}

public sealed class CharacterRagdoll : MonoBehaviour
{
    public Dictionary<BodypartType, Bodypart> partDict = new Dictionary<BodypartType, Bodypart>();
    public List<Bodypart> partList = new List<Bodypart>();

    /// <summary>One child with a rigidbody for each body part.</summary>
    private void Awake()
    {
        foreach (BodypartType type in System.Enum.GetValues(typeof(BodypartType)))
        {
            var go = new GameObject(type.ToString());
            go.transform.SetParent(transform, false);
            go.AddComponent<Rigidbody>();
            partDict[type] = go.AddComponent<Bodypart>();
            partList.Add(partDict[type]);
        }
    }
}

/// <summary>Climbing parts: each cancels its hold over its PhotonView's RPC.</summary>
public abstract class ClimbingPart : MonoBehaviour
{
    private PhotonView view;
    public float climbSpeedMod = 1f;

    private void Awake() => view = GetComponent<PhotonView>();

    protected void Stopped() => Debug.Log($"[game] {name} {GetType().Name} stopped");
}

public sealed class CharacterClimbing : ClimbingPart
{
    public void CancelHandle(bool fall) => GetComponent<Character>().data.currentClimbHandle = null;

    [PunRPC]
    public void StopClimbingRpc(float setFall) => Stopped();
}

public sealed class CharacterRopeHandling : ClimbingPart
{
    [PunRPC]
    public void StopRopeClimbingRpc() => Stopped();
}

public sealed class CharacterVineClimbing : ClimbingPart
{
    [PunRPC]
    public void StopVineClimbingRpc() => Stopped();
}

public sealed class CharacterBalloons : MonoBehaviour
{
    public int balloons;

    public void TieNewBalloon(int colorIndex) => GetComponent<Character>().Print($"balloons {++balloons}");
}

public sealed class CharacterCustomization : MonoBehaviour
{
    private void Randomized(string part) => GetComponent<Character>().Print($"random {part} {Random.Range(0, 10)}");

    public void RandomizeCosmetics() => Randomized("cosmetics");
    public void SetRandomSkinColor() => Randomized("skin color");
    public void SetRandomEyes() => Randomized("eyes");
    public void SetRandomMouth() => Randomized("mouth");
    public void SetRandomAccessory() => Randomized("accessory");
    public void SetRandomOutfit() => Randomized("outfit");
    public void SetRandomHat() => Randomized("hat");
}

public sealed class CharacterAnimations : MonoBehaviour
{
    private void PlayEmote(string emote) => GetComponent<Character>().Print($"plays {emote}");
}
