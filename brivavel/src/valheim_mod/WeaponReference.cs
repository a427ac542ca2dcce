/*
 * Result holder filled by PlayerWeapon.GetReference; Name stays "none" without a weapon.
 */
namespace valheim_mod
{
  public class WeaponReference
  {
    public string Name = "none";
    public float Damage;
    public float Equivalent;
    public float Floor;
    public float SkillFactor;
    public float AverageHit;
  }
}
