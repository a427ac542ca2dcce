/*
 * Runs timed upkeep for spawned enemies from a caller that passes frame time into OnUpdate on the
 * single shared instance. About every second it applies pending names, matched by the ZDO uid's ID
 * and user ID, to live characters, then removes enemies tagged with a player's name when that
 * player is dead or 80 or more units away. Every 1.8 seconds, when the death timer is on, it
 * damages each tracked summon so it dies over the configured duration. Two lists hold state: the
 * tracked summons, pruned as they die, and the pending names, which is null whenever nothing is
 * waiting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace valheim_mod
{
  public class SummonController
  {
    public class PackageEnemiesData
    {
      public string name;
      /// <summary>
      /// id and userId together must equal a ZDO uid for the name to be applied.
      /// </summary>
      public uint id;
      public long userId;
    }

    private readonly List<Character> summonedEnemies = new();
    /// <summary>
    /// Null until the first add and reset to null once every entry has been applied.
    /// </summary>
    private List<PackageEnemiesData> zpackageEnemies;

    public static readonly SummonController instance = new();

    /// <summary>
    /// Serves as both the damage interval and the multiplier that turns per-second damage into
    /// per-tick damage.
    /// </summary>
    private const float initTimer = 1.8f;
    private float dotTimer = initTimer;
    private float timerFixCharacters = initTimerFixCharacters;
    private const float initTimerFixCharacters = 1f;
    private float killEnemiesTimer = 1f;
    /// <summary>
    /// Matched exactly against prefab names, only by KillSpawnedEnemyOnDeath; these are never
    /// removed when their player dies.
    /// </summary>
    private readonly string[] animalList = new [] { "Deer","Neck","Boar","Hare","Hen","Lox" };
    public void AddCharacter(Character enemy)
    {
      if (enemy != null)
        summonedEnemies.Add(enemy);
    }

    public void AddCharacter(GameObject enemy)
    {
      if (enemy != null)
        AddCharacter(enemy.GetComponentInChildren<Character>());
    }
    /// <summary>
    /// Duplicates are accepted; Except later drops them together with the applied entry.
    /// </summary>
    public void AddPackageCharacter(PackageEnemiesData character)
    {
      if (character != null) {
        if (zpackageEnemies == null) {
          zpackageEnemies = new List<PackageEnemiesData>();
        }
        zpackageEnemies.Add(character);
      }
    }

    public void ClearEnemies()
    {
      // Only the tracked summons are cleared; pending names stay.
      summonedEnemies.Clear();
    }

    private static void InitCharacterHud(Character c) {

      try {
        // Calls EnemyHud's ShowHud with (c, false) through Harmony's Traverse; failures are logged
        // rather than thrown.
        Traverse.Create(EnemyHud.instance).Method("ShowHud", new object[] { c, false }).GetValue();
      }
      catch (System.Exception ex) {
        LoggerFactory.Logger.LogDebugError($"InitCharacterHud {ex}");
      }
    }
    private PackageEnemiesData GetPackageEnemyName(uint id, long userId)
    {
      // Returns the first match; FixHudNames calls this only after checking the list is not null.
      foreach (PackageEnemiesData p in zpackageEnemies)
      {
        if (p.id == id && p.userId == userId)
        {
          return p;
        }
      }
      return null;
    }

    private void FixHudNames()
    {
      try
      {
        if (zpackageEnemies != null)
        {
          // Applied entries are gathered here and removed after the scan, in one pass.
          var zpackageEnemies_to_GC = new List<PackageEnemiesData>();
          foreach (Character c in Character.GetAllCharacters())
          {
            if (c == null || c.IsPlayer())
              continue;

            ZDO zDO = GameProxy.GetZDO(c);
            if (zDO == null)
              continue;

            uint id = zDO.m_uid.ID;
            long userId = zDO.m_uid.UserID;
            PackageEnemiesData packageEnemyName = GetPackageEnemyName(id, userId);
            if (packageEnemyName == null)
              continue;

            string name = packageEnemyName.name;
            // The name goes on the live character and into the ZDO under the custom-name key.
            c.m_name = name;
            InitCharacterHud(c);
            zDO.Set(GameProxy.CustomNameId, name);
            zpackageEnemies_to_GC.Add(packageEnemyName);
          }

          if (zpackageEnemies_to_GC.Count > 0)
          {
            // Except removes by reference equality and also drops duplicates, so a list left empty
            // becomes null again.
            List<PackageEnemiesData> d = zpackageEnemies.Except(zpackageEnemies_to_GC).ToList();
            zpackageEnemies = d.Count == 0 ? null : d;
          }
        }
        // Runs every tick, even with nothing pending.
        GameProxy.UpdateEnemyHudNames(false);
      }
      catch (Exception ex)
      {
        LoggerFactory.Logger.Log($"SummonController error: {ex}");
      }
    }
    public void KillSpawnedEnemyOnDeath()
    {
      if (!InteractiveMod.networkIsKillSpawnsAfterPlayerDeath)
        return;
      foreach (Player player in GameProxy.TargetPlayers)
      {
        if (player == null)
          continue;
        // Only players at zero health or below trigger removal.
        if (player.GetHealth() > 0)
          continue;
        string playerName = player.GetPlayerName();
        foreach (Character c in Character.GetAllCharacters())
        {
          if (c.IsPlayer())
            continue;

          ZDO zdo = GameProxy.GetZDO(c);
          if (zdo == null)
            continue;

          GameObject prefab_ = ZNetScene.instance.GetPrefab(zdo.GetPrefab());
          // An empty tag means the character was not spawned for any player and is skipped.
          string name_ = zdo.GetString(GameProxy.PlayerNameSpawnId, "");

          if (string.IsNullOrEmpty(name_))
            continue;
          if (name_ != playerName)
            continue;
          if (animalList.Contains(prefab_.name))
            continue;
          ZNetView component = GameProxy.GetZNetView(c);
          if (component != null)
          {
            // Destroyed through its ZNetView; the log line below runs even when no view was found.
            component.Destroy();
          }
          LoggerFactory.Logger.Log("EnemiesRemover " + name_);
        }
      }
    }
    public void KillOutRangeEnemy()
    {
      // Shares the kill-on-death setting, so turning that off also stops range-based removal.
      if (!InteractiveMod.networkIsKillSpawnsAfterPlayerDeath)
        return;
      foreach (Player player in GameProxy.TargetPlayers)
      {
        if (player == null)
          continue;
        foreach (Character c in Character.GetAllCharacters())
        {
          if (c == null)
          {
            LoggerFactory.Logger.LogWarning("KillOutRangeEnemy character is null");
            continue;
          }
          if (c.IsPlayer())
            continue;

          ZDO zdo = GameProxy.GetZDO(c);
          if (zdo == null)
          {
            LoggerFactory.Logger.LogWarning($"KillOutRangeEnemy zdo is null");
            continue;
          }

          string customName = zdo.GetString(GameProxy.PlayerNameSpawnId, "");
          string playerName = player.GetPlayerName();
          if (string.IsNullOrEmpty(customName))
            continue;
          if (customName != playerName)
            continue;
          if (player.transform == null || c.transform == null)
          {
            LoggerFactory.Logger.LogWarning("KillOutRangeEnemy transform is null");
            continue;
          }
          float dist = Vector3.Distance(player.transform.position, c.transform.position);
          // Enemies within 80 units of their tagged player stay.
          if (dist < 80)
          {
            continue;
          }
          ZNetView znv = GameProxy.GetZNetView(c);
          if (znv == null)
          {
            LoggerFactory.Logger.LogWarning("KillOutRangeEnemy znv is null");
            continue;
          }
          znv.Destroy();
          LoggerFactory.Logger.Log("EnemiesRemover KillOutRangeEnemy");
        }
      }
    }
    public void OnUpdate(float dt)
    {
      timerFixCharacters -= dt;
      if (timerFixCharacters <= 0f)
      {
        // Reset to a flat 1 rather than adding, so any overshoot past zero is dropped.
        timerFixCharacters = 1f;
        FixHudNames();
      }

      killEnemiesTimer -= dt;
      if (killEnemiesTimer < 0f)
      {
        killEnemiesTimer = 1f;
        KillSpawnedEnemyOnDeath();
        KillOutRangeEnemy();
      }

      // This setting gates only the damage ticks; naming and removal above still run.
      if (!InteractiveMod.networkIsEnableSpawnDeathTimer)
        return;

      dotTimer -= dt;
      if (dotTimer > 0f)
        return;

      dotTimer = initTimer;

      // Walks backwards so RemoveAt does not shift entries not yet visited.
      for (int i = summonedEnemies.Count - 1; i >= 0; i--)
      {
        try
        {
          Character character = summonedEnemies[i];
          // Dead, destroyed or inactive characters leave the list without taking damage.
          if (character == null || character.IsDead() || character.gameObject == null || !character.gameObject.activeInHierarchy)
          {
            summonedEnemies.RemoveAt(i);
            LoggerFactory.Logger.Log("SummonController enemy removed");
            continue;
          }

          HitData hitData = new HitData();
          // Max health 300 over a duration of 150 gives 300 / 150 × 1.8 = 3.6 per tick, so full
          // health runs out after about 83 ticks, roughly 150 seconds.
          float damage = character.GetMaxHealth() / InteractiveMod.networkSpawnDeathTimerDuration * initTimer;
          // A floor of 0.12 keeps every tick dealing some damage.
          hitData.m_damage.m_damage = Math.Max(damage, 0.12f);
          character.Damage(hitData);
        }
        catch (Exception ex)
        {
          // Errors are caught per enemy, so one failure does not stop the rest of the loop.
          LoggerFactory.Logger.Log($"SummonController error: {ex}");
        }
      }
    }
  }
}
