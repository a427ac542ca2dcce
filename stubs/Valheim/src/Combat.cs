// Stand-in for the game's attacks, not the game: projectiles that fly and hit, area attacks that hit
// what stands in them, and building pieces that take damage, as the mods call and patch them.
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using Valheim.StandIn;

public interface IProjectile
{
    void Setup(Character owner, Vector3 velocity, float hitNoise, HitData hitData, ItemDrop.ItemData item, ItemDrop.ItemData ammo);
}

/// <summary>Flies at its velocity; hits a character it reaches or the ground, damages what is within m_aoe
/// (or the character hit) and leaves m_spawnOnHit where it hit.</summary>
public class Projectile : MonoBehaviour, IProjectile
{
    public HitData.DamageTypes m_damage;
    public float m_aoe;
    public GameObject m_spawnOnHit;
    public float m_ttl = 20f;
    private Character m_owner;
    private Vector3 m_vel;
    private bool m_didHit;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Setup(Character owner, Vector3 velocity, float hitNoise, HitData hitData, ItemDrop.ItemData item, ItemDrop.ItemData ammo)
    {
        m_owner = owner;
        m_vel = velocity;
    }

    private void Update()
    {
        if (m_didHit) return;
        var pos = transform.position + m_vel * Time.deltaTime;
        transform.position = pos;
        var target = Character.GetAllCharacters().FirstOrDefault(c => c != m_owner && Vector3.Distance(c.transform.position + Vector3.up, pos) < 1f);
        if (target != null || pos.y <= ZoneSystem.instance.GetSolidHeight(pos)) OnHit(target, pos);
        else if ((m_ttl -= Time.deltaTime) <= 0f) ZNetScene.instance.Destroy(gameObject);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnHit(Character target, Vector3 hitPoint)
    {
        m_didHit = true;
        World.Log($"{name} hit at {hitPoint}");
        var hits = m_aoe > 0f ? Character.GetAllCharacters().Where(c => Vector3.Distance(c.transform.position, hitPoint) <= m_aoe).ToArray()
            : target != null ? new[] { target } : new Character[0];
        foreach (var c in hits) c.Damage(new HitData { m_damage = m_damage, m_attacker = m_owner != null ? m_owner.GetZDOID() : ZDOID.None });
        if (m_spawnOnHit != null)
            Instantiate(m_spawnOnHit, hitPoint, Quaternion.identity).GetComponent<IProjectile>()?.Setup(m_owner, Vector3.zero, -1f, null, null, null);
        ZNetScene.instance.Destroy(gameObject);
    }
}

/// <summary>An area attack: on its first frame it hits each character and building piece within m_radius, then fades.</summary>
public class Aoe : MonoBehaviour, IProjectile
{
    public HitData.DamageTypes m_damage;
    public float m_radius = 4f;
    public float m_ttl = 1f;
    private Character m_owner;
    private bool m_done;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Setup(Character owner, Vector3 velocity, float hitNoise, HitData hitData, ItemDrop.ItemData item, ItemDrop.ItemData ammo)
    {
        m_owner = owner;
    }

    private void Update()
    {
        if (m_done)
        {
            if ((m_ttl -= Time.deltaTime) <= 0f) ZNetScene.instance.Destroy(gameObject);
            return;
        }
        m_done = true;
        foreach (var c in Character.GetAllCharacters().ToArray())
            if (c != m_owner && Vector3.Distance(c.transform.position, transform.position) <= m_radius) OnHit(c, null);
        foreach (var piece in FindObjectsOfType<WearNTear>())
            if (Vector3.Distance(piece.transform.position, transform.position) <= m_radius) OnHit(null, piece);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool OnHit(Character character, WearNTear piece)
    {
        var hit = new HitData { m_damage = m_damage, m_attacker = m_owner != null ? m_owner.GetZDOID() : ZDOID.None };
        if (character != null) character.Damage(hit);
        else piece.Damage(hit);
        return true;
    }
}

public class Piece : MonoBehaviour
{
    public long m_creator;

    public long GetCreator() => m_creator;
}

/// <summary>A building piece's health; it breaks at 0.</summary>
public class WearNTear : MonoBehaviour
{
    public float m_health = 100f;
    private Piece m_piece;

    private void Awake() => m_piece = GetComponent<Piece>();

    internal void Damage(HitData hit) => RPC_Damage(ZDOMan.instance.SessionID, hit);

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RPC_Damage(long sender, HitData hit)
    {
        // Every damage type counts in full here, chop and pickaxe included, unlike the game, which
        // first scales a hit by the piece's resistances.
        m_health -= hit.m_damage.m_damage + hit.m_damage.m_chop + hit.m_damage.m_pickaxe + hit.m_damage.GetTotalBlockableDamage();
        World.Log($"{name} took damage, health {Mathf.Max(m_health, 0f):0.#}");
        if (m_health <= 0f) ZNetScene.instance.Destroy(gameObject);
    }
}

public class Fish : MonoBehaviour
{
    public bool IsOutOfWater() => transform.position.y > ZoneSystem.instance.m_waterLevel;
}
