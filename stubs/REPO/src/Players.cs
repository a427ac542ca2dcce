// Stand-in for R.E.P.O.'s player classes, not the game: plain state the mod reads and changes, with the few
// effects it waits for (health, death and revival, timers that run out, input read through InputManager).
// Each change the mod makes is printed with Debug.Log, the way a tester would see it on screen.
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

public class PlayerAvatar : MonoBehaviour
{
    public PhotonView photonView;
    public PlayerHealth playerHealth;
    public PhysGrabber physGrabber;
    public PlayerAvatarVisuals playerAvatarVisuals;
    public Camera localCamera;
    internal PlayerTumble tumble;
    internal string playerName;
    internal string steamID;
    internal bool isDisabled;
    internal bool isCrouching;
    internal bool isCrawling;

    private void Awake()
    {
        photonView = GetComponent<PhotonView>();
    }

    public void PlayerDeath(int enemyIndex)
    {
        isDisabled = true;
        Debug.Log($"[game] {playerName} died");
    }

    public void Revive(bool revivedByTruck)
    {
        isDisabled = false;
        playerHealth.health = Mathf.Max(1, playerHealth.health);
        Debug.Log($"[game] {playerName} revived");
    }

    public void Spawn(Vector3 position, Quaternion rotation, bool spawnAtTruck)
    {
        transform.position = position;
        transform.rotation = rotation;
        Debug.Log($"[game] {playerName} spawned at {position}");
    }

    public void ForceImpulse(Vector3 force)
    {
        PlayerController.instance.VelocityImpulse += force;
        Debug.Log($"[game] {playerName} impulse {force}");
    }

    private void ChatMessageSpeak(string message, bool crouching, string locale)
    {
        Debug.Log($"[game] {playerName} says '{message}' ({locale})");
    }
}

public class PlayerAvatarVisuals : MonoBehaviour
{
    internal Vector3 visualPosition;
}

public class PlayerHealth : MonoBehaviour
{
    internal int health = 100;
    internal int maxHealth = 100;
    internal float invincibleTimer;
    private PlayerAvatar avatar => GetComponent<PlayerAvatar>();

    private void Update()
    {
        if (invincibleTimer > 0) invincibleTimer -= Time.deltaTime;
    }

    public void HealOther(int healAmount, bool effect)
    {
        health = Mathf.Min(maxHealth, health + healAmount);
        Debug.Log($"[game] {avatar.playerName} healed {healAmount}, health {health}");
    }

    public void HurtOther(int damage, Vector3 hurtPosition, bool savingGrace, int enemyIndex, bool onlyIfKill)
    {
        if (invincibleTimer > 0 || avatar.isDisabled) return;
        health = Mathf.Max(0, health - damage);
        Debug.Log($"[game] {avatar.playerName} hurt {damage}, health {health}");
        if (health == 0) avatar.PlayerDeath(enemyIndex);
    }

    public void InvincibleSet(float time) => invincibleTimer = time;
}

public class PlayerCollisionController : MonoBehaviour
{
    public void ResetFalling() { }
}

/// <summary>The local player's movement: speed, gravity and jump with the game's own timers.</summary>
public class PlayerController : MonoBehaviour
{
    public static PlayerController instance;
    public PlayerAvatar playerAvatarScript;
    public PlayerCollisionController CollisionController;
    public float EnergyStart = 40f;
    public float EnergyCurrent = 40f;
    public float JumpForce = 20f;
    public float CustomGravity = 20f;
    public Vector3 Velocity;
    public Vector3 VelocityRelative;
    public Vector3 VelocityImpulse;
    public bool physGrabActive;
    internal float MoveForceAmount;
    internal Rigidbody rb;
    internal Vector3 rbVelocityRaw, clientPosition, clientPositionCurrent, spawnPosition;
    internal Quaternion clientRotation, clientRotationCurrent, spawnRotation;
    internal float playerOriginalCustomGravity = 20f;
    internal float overrideSpeedMultiplier = 1f;
    internal float overrideSpeedTimer;
    internal float antiGravityTimer;
    internal float mouseTurn;

    private void Awake()
    {
        instance = this;
        rb = gameObject.AddComponent<Rigidbody>();
        CollisionController = gameObject.AddComponent<PlayerCollisionController>();
    }

    public void OverrideSpeed(float speedMulti, float time)
    {
        overrideSpeedMultiplier = speedMulti;
        overrideSpeedTimer = time;
        Debug.Log($"[game] speed multiplier {speedMulti} for {time} s");
    }

    public void AntiGravity(float time)
    {
        antiGravityTimer = time;
        Debug.Log($"[game] anti gravity for {time} s");
    }

    private void Update()
    {
        if (overrideSpeedTimer > 0)
        {
            overrideSpeedTimer -= Time.deltaTime;
            if (overrideSpeedTimer <= 0)
            {
                overrideSpeedMultiplier = 1f;
                Debug.Log("[game] speed multiplier back to 1");
            }
        }
        if (antiGravityTimer > 0) antiGravityTimer -= Time.deltaTime;
        // The camera turns by the mouse delta the input manager gives.
        if (InputManager.instance == null) return;
        float x = InputManager.instance.GetMouseX();
        if (x != mouseTurn) Debug.Log($"[game] mouse x {x}");
        mouseTurn = x;
    }
}

public class PlayerTumble : MonoBehaviour
{
    internal PhysGrabObject physGrabObject;
    internal bool isTumbling;

    public void TumbleSet(bool isTumbling, bool playerInput, bool isEnemy = false)
    {
        this.isTumbling = isTumbling;
        Debug.Log($"[game] tumble {isTumbling}");
    }

    public void TumbleForce(Vector3 force) => physGrabObject?.rb?.AddForce(force, ForceMode.Impulse);

    public void TumbleTorque(Vector3 torque) => physGrabObject?.rb?.AddTorque(torque, ForceMode.Impulse);

    private void BreakFree(Vector3 direction) { }
}

public class PhysGrabber : MonoBehaviour
{
    public bool grabbed;
    public Transform grabbedObjectTransform;
    internal PhysGrabObject grabbedPhysGrabObject;
    internal float grabDisableTimer;

    public void Grab(PhysGrabObject obj)
    {
        grabbed = obj != null;
        grabbedPhysGrabObject = obj;
        grabbedObjectTransform = obj?.transform;
    }

    public void ReleaseObject(int photonViewID, float disableTimer = 0.1f)
    {
        if (grabbed) Debug.Log($"[game] released {grabbedObjectTransform.name}");
        Grab(null);
        grabDisableTimer = disableTimer;
    }
}

public enum InputKey { Jump, Forward, Back, Left, Right, Sprint, Crouch, Tumble, Interact, Grab, Rotate, Inventory1, Inventory2, Inventory3, Map, Chat }

/// <summary>Input as the game reads it: keys held by the tester (none by default), a steady mouse delta.</summary>
public class InputManager : MonoBehaviour
{
    public static InputManager instance;
    internal Dictionary<InputKey, UnityEngine.InputSystem.InputAction> inputActions = new Dictionary<InputKey, UnityEngine.InputSystem.InputAction>();
    internal float disableAimingTimer;
    internal float disableMovementTimer;
    public float mouseX = 1f, mouseY = 1f;
    public readonly HashSet<InputKey> held = new HashSet<InputKey>();

    private void Awake()
    {
        instance = this;
        inputActions[InputKey.Forward] = new UnityEngine.InputSystem.InputAction("Movement",
            new UnityEngine.InputSystem.InputBinding { name = "up", path = "<Keyboard>/w" },
            new UnityEngine.InputSystem.InputBinding { name = "down", path = "<Keyboard>/s" },
            new UnityEngine.InputSystem.InputBinding { name = "left", path = "<Keyboard>/a" },
            new UnityEngine.InputSystem.InputBinding { name = "right", path = "<Keyboard>/d" });
    }

    private void Update()
    {
        if (disableAimingTimer > 0) disableAimingTimer -= Time.deltaTime;
        if (disableMovementTimer > 0) disableMovementTimer -= Time.deltaTime;
    }

    public bool KeyDown(InputKey key) => held.Contains(key);

    public bool KeyHold(InputKey key) => held.Contains(key);

    public float GetMouseX() => disableAimingTimer > 0 ? 0f : mouseX;

    public float GetMouseY() => disableAimingTimer > 0 ? 0f : mouseY;
}
