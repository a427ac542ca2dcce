/*
 * Holds spawn settings and per-request arguments, each field starting at the default shown until
 * it is overwritten; the modifiers are whole numbers, the damage bounds floats.
 */
namespace valheim_mod
{
  /// <summary>
  /// All Incoming spawn data
  /// </summary>
  public class NetworkSpawnData
  {
    public int hitpointsModifier = 100;
    public int spawnDamageModifier = 100;
    public int buildingDamageModifier = 25;
    public bool isKillSpawnsAfterPlayerDeath = true;
    public bool isSpawnsHaveDrop = false;
    public bool isEnableSpawnDeathTimer = true;
    public int spawnDeathTimerDuration = 150;

    public string username = "agent007";
    public string argName;
    public int argLevel;
    public int argCount = 1;
    public float argHitsPercent = 0.5f;
    public float argMinPhysicalDamage;
    public float argMaxPhysicalDamage;
    public float argMinElementalDamage;
    public float argMaxElementalDamage;

  }

}
