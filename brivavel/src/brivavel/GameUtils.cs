/*
 * Wraps game and Mirror lookups for the local player, the remote players and their movement, so
 * callers get fallback values instead of exceptions. Failed lookups are logged and become sentinel
 * values: ulong.MaxValue for GUIDs, null for players, and an empty string for names. Players lists
 * the remote players that are not null and not spectating, and GetPlayerByNetworkID searches that
 * set by GUID. The force, direction and teleport helpers act on a player's Movement component, or
 * on the golf cart's Rigidbody when the cart's authority flag is set.
 */
using UnityEngine;
using Mirror;
using System.Collections.Generic;
using System.Linq;

namespace brivavel {
  public static class GameUtils {
    /// <summary>
    /// NetworkServer.active is true on a server or host. If reading it throws, this returns true,
    /// so the caller goes on as the host.
    /// </summary>
    public static bool IsHost() {
      try {
        return NetworkServer.active;
      } catch (System.Exception ex) {
        Utils.logger.LogError($"IsHost, detecting game host error: {ex}");
        return true;
      }
    }

    /// <summary>
    /// Returns ulong.MaxValue when the local id can't be read. GetPlayerGUID uses the same
    /// sentinel.
    /// </summary>
    public static ulong GetCurrentPlayerGUID() {
      try {
        return GameManager.LocalPlayerId.Guid;
      } catch (System.Exception ex) {
        Utils.logger.LogError($"GetCurrentPlayerGUID error: {ex}");
        return ulong.MaxValue;
      }
    }

    public static PlayerInfo GetCurrentPlayer() {
      try {
        return GameManager.LocalPlayerInfo;
      } catch (System.Exception ex) {
        Utils.logger.LogError($"GetCurrentNetworkPlayerID, detecting player id error: {ex}");
        return null;
      }
    }

    /// <summary>
    /// A null p or a missing PlayerId lands in the catch and yields an empty string.
    /// </summary>
    public static string GetPlayerName(PlayerInfo p) {
      try {
        return p.PlayerId.PlayerName;
      } catch (System.Exception ex) {
        Utils.logger.LogError($"GetPlayerName error: {ex}");
        return "";
      }
    }

    public static ulong GetPlayerGUID(PlayerInfo p) {
      try {
        return p.PlayerId.Guid;
      } catch (System.Exception ex) {
        Utils.logger.LogError($"GetPlayerGUID error: {ex}");
        return ulong.MaxValue;
      }
    }

    /// <summary>
    /// Lazily evaluated, so every enumeration reads GameManager.RemotePlayers again. For example,
    /// ProcessEvent's two Count() calls walk the list twice.
    /// </summary>
    public static IEnumerable<PlayerInfo> Players => GameManager.RemotePlayers.Where(p => p != null && !IsPlayerSpectator(p));
    
    /// <summary>
    /// A player with no spectator component counts as playing.
    /// </summary>
    public static bool IsPlayerSpectator(PlayerInfo p) {
      PlayerSpectator sp = p.AsSpectator;
      if (sp == null) return false;
      return sp.IsSpectating;
    }

    /// <summary>
    /// Linear search by GUID. Spectators are filtered out by Players, so they are never returned;
    /// null means no match.
    /// </summary>
    public static PlayerInfo GetPlayerByNetworkID(ulong id) {
      foreach (var p in Players) {
        if (GetPlayerGUID(p) == id) return p;
      }
      return null;
    }

    /// <summary>
    /// When the cart's authority flag is set, only dirCartForce is applied, to the cart body, and
    /// dirForce is ignored. Otherwise dirForce goes to the Rigidbody on the player's Movement
    /// object. Impulse mode changes velocity at once by force divided by mass.
    /// </summary>
    public static void ApplyForceToPlayer(PlayerInfo p, in Vector3 dirForce, in Vector3 dirCartForce) {
      var cart = p.ActiveGolfCartSeat.golfCart;
      if (cart != null && cart.authority && cart.AsEntity != null) {
        var rb = cart.AsEntity.Rigidbody;
        if (rb == null) {
          Utils.logger.LogWarning("ApplyForceToPlayer cart Rigidbody is null");
          return;
        }
        rb.AddForce(dirCartForce, ForceMode.Impulse);
        return;
      }
      var movement = p.Movement;
      if (movement == null) {
        Utils.logger.LogWarning("ApplyForceToPlayer movement is null");
        return;
      }
      var rbPlayer = movement.GetComponent<Rigidbody>();
      if (rbPlayer == null) {
        Utils.logger.LogWarning("ApplyForceToPlayer Rigidbody is null");
        return;
      }
      rbPlayer.AddForce(dirForce, ForceMode.Impulse);
    }

    /// <summary>
    /// Example: a player at (0,0,0) facing +Z with the default arguments gives (0,0,1) + (0,0.5,0)
    /// = (0,0.5,1).
    /// </summary>
    public static Vector3 GetLocalPlayerForwardOffset(float offsetForward = 1f, float offsetHeight = 0.5f) {
      if (GetCurrentPlayer() == null) {
        Utils.logger.LogWarning("GetLocalPlayerForwardOffset player is null");
        return Vector3.zero;
      }
      var movement = GetCurrentPlayer().Movement;
      if (movement == null) {
        Utils.logger.LogWarning("GetLocalPlayerForwardOffset movement is null");
        return Vector3.zero;
      }
      var tr = movement.transform;
      return tr.position + tr.forward.normalized * offsetForward + new Vector3(0, offsetHeight, 0);
    }

    public static Vector3 GetLocalPlayerForwardWay() {
      var movement = GetCurrentPlayer().Movement;
      if (movement == null) {
        Utils.logger.LogWarning("GetLocalPlayerForwardOffset movement is null");
        return Vector3.forward;
      }
      return movement.transform.forward;
    }

    public static Vector3 GetLocalPlayerRightWay() {
      var movement = GetCurrentPlayer().Movement;
      if (movement == null) {
        Utils.logger.LogWarning("GetLocalPlayerRightWay movement is null");
        return Vector3.forward;
      }
      return movement.transform.right;
    }

    public static Vector3 GetLocalPlayerUpWay() {
      var movement = GetCurrentPlayer().Movement;
      if (movement == null) {
        Utils.logger.LogWarning("GetLocalPlayerUpWay movement is null");
        return Vector3.up;
      }
      return movement.transform.up;
    }

    /// <summary>
    /// Passes pm.Rotation so the player keeps their current facing.
    /// </summary>
    public static void TeleportPlayer(PlayerInfo p, in Vector3 pos) {
      var pm = p.Movement;
      pm.Teleport(pos, pm.Rotation, true);
    }
  }
}
