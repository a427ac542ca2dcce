// Stand-in for PEAK's statuses and afflictions, not the game: a character's status bars (0 to 1 each; a full sum
// passes the character out), thorns, and timed afflictions that run out. Each change is printed as a [game] line.
using System;
using System.Collections.Generic;
using System.Linq;
using Peak.Afflictions;
using UnityEngine;

public sealed class CharacterAfflictions : MonoBehaviour
{
    public enum STATUSTYPE { Injury, Hunger, Poison, Crab }

    public bool canGetHungry = true;
    public int thorns;
    private readonly float[] statuses = new float[Enum.GetValues(typeof(STATUSTYPE)).Length];
    private readonly List<Affliction> afflictions = new List<Affliction>();

    private Character Character => GetComponent<Character>();

    private void Update()
    {
        foreach (var a in afflictions.Where(a => (a.totalTime -= Time.deltaTime) <= 0).ToArray())
            RemoveAffliction(a, false, true);
        Character.data.fullyPassedOut = statuses.Sum() >= 1f;
    }

    private void Set(STATUSTYPE type, float value)
    {
        if (Character.statusesLocked) return;
        statuses[(int)type] = Mathf.Clamp01(value);
        Character.Print($"{type} {statuses[(int)type]}");
    }

    public void SetStatus(STATUSTYPE type, float value, bool pushStatus) => Set(type, value);

    public void AddStatus(STATUSTYPE type, float amount, bool fromRPC = false, bool playEffects = true, bool notify = true,
        bool fromDamage = false, bool ignoreMultiplier = false) => Set(type, statuses[(int)type] + amount);

    public void AdjustStatus(STATUSTYPE type, float amount) => Set(type, statuses[(int)type] + amount);

    public void ClearAllStatus()
    {
        Array.Clear(statuses, 0, statuses.Length);
        Character.Print("statuses cleared");
    }

    public void ClearPoisonAfflictions() => Set(STATUSTYPE.Poison, 0f);

    public void AddThorn(int thornIndex, int maxThorns, bool silent = false) => Character.Print($"thorns {thorns = Math.Min(maxThorns, thorns + 1)}");

    public void AddAffliction(Affliction affliction)
    {
        afflictions.Add(affliction);
        Character.Print($"affliction {affliction.GetAfflictionType()} for {affliction.totalTime} s");
    }

    public bool HasAfflictionType(Affliction.AfflictionType type, out Affliction affliction)
    {
        affliction = afflictions.FirstOrDefault(a => a.GetAfflictionType() == type);
        return affliction != null;
    }

    public void RemoveAffliction(Affliction affliction, bool fromRPC, bool pushToOthers)
    {
        if (afflictions.Remove(affliction)) Character.Print($"affliction {affliction.GetAfflictionType()} ends");
    }
}

namespace Peak.Afflictions
{
    public abstract class Affliction
    {
        public enum AfflictionType { NoHunger, InfiniteStamina, FasterBoi, LowGravity, Invincibility, Blind, Numb }

        public float totalTime;

        public abstract AfflictionType GetAfflictionType();
    }

    public sealed class Affliction_InfiniteStamina : Affliction
    {
        public Affliction_InfiniteStamina(float totalTime) => this.totalTime = totalTime;
        public override AfflictionType GetAfflictionType() => AfflictionType.InfiniteStamina;
    }

    public sealed class Affliction_FasterBoi : Affliction
    {
        public float moveSpeedMod;
        public float climbSpeedMod;
        public float climbDelay;
        public override AfflictionType GetAfflictionType() => AfflictionType.FasterBoi;
    }

    public sealed class Affliction_LowGravity : Affliction
    {
        public int lowGravAmount;

        public Affliction_LowGravity(int lowGravAmount, float totalTime)
        {
            this.lowGravAmount = lowGravAmount;
            this.totalTime = totalTime;
        }

        public override AfflictionType GetAfflictionType() => AfflictionType.LowGravity;
    }

    public sealed class Affliction_Invincibility : Affliction
    {
        public override AfflictionType GetAfflictionType() => AfflictionType.Invincibility;
    }

    public sealed class Affliction_Blind : Affliction
    {
        public override AfflictionType GetAfflictionType() => AfflictionType.Blind;
    }

    public sealed class Affliction_Numb : Affliction
    {
        public override AfflictionType GetAfflictionType() => AfflictionType.Numb;
    }
}
