// Stand-in for R.E.P.O.'s items, carts, valuables and explosions, not the game: components the mod finds on
// the prefabs it spawns. An explosion hurts the players within its size once, when it starts.
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

public class PhysGrabObject : MonoBehaviour
{
    public Rigidbody rb;

    private void Awake() => rb = GetComponent<Rigidbody>();

    public void Teleport(Vector3 position, Quaternion rotation)
    {
        transform.position = position;
        transform.rotation = rotation;
    }
}

public class PhysGrabObjectImpactDetector : MonoBehaviour
{
    public bool destroyDisable = true;
    internal bool isIndestructible = true;
    internal float indestructibleSpawnTimer = 5f;
    internal bool destroyDisableTeleport = true;
    internal bool indestructibleBreakEffects = true;
}

public class ItemBattery : MonoBehaviour
{
    public int batteryBars = 6;
    internal PhotonView photonView;
    internal float batteryLife;

    private void Awake() => photonView = GetComponent<PhotonView>();

    private void BatteryFullPercentChange(int batteryLifeInt, bool charge, bool sync)
    {
        batteryLife = batteryLifeInt * 100f / batteryBars;
        Debug.Log($"[game] {name} battery {batteryLife}%");
    }
}

public class ItemEquippable : MonoBehaviour
{
    public void RequestUnequip() => Debug.Log($"[game] {name} unequipped");
}

public class ItemToggle : MonoBehaviour
{
    public bool toggleState;

    public void ToggleItem(bool toggle, int player = -1)
    {
        toggleState = toggle;
        Debug.Log($"[game] {name} toggled {toggle}");
    }
}

public class ValuableObject : MonoBehaviour { }

public class PhysGrabInCart : MonoBehaviour
{
    public class CartObject
    {
        public PhysGrabObject physGrabObject;
    }

    internal List<CartObject> inCartObjects = new List<CartObject>();
}

public class PhysGrabCart : MonoBehaviour
{
    public PhysGrabInCart physGrabInCart;
}

public class ParticlePrefabExplosion : MonoBehaviour
{
    public float forceMultiplier = 1f;
    internal float explosionSize = 1f;
    internal int explosionDamage = 10;

    private void Start()
    {
        Debug.Log($"[game] explosion at {transform.position}, size {explosionSize}, damage {explosionDamage}");
        foreach (var p in SemiFunc.PlayerGetAll())
            if ((p.transform.position - transform.position).magnitude <= explosionSize * 2f)
                p.playerHealth.HurtOther(explosionDamage, transform.position, false, -1, false);
        Destroy(gameObject);
    }
}
