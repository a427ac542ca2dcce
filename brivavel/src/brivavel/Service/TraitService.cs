/*
 * Changes the player's active traits at runtime. Whether a trait is active is read from
 * TraitManager's private type list through TraitManagerPatch. Adding a trait calls the private
 * InstantiateTrait method and then runs extra per-trait setup. Clearing and removing set the
 * TraitOne/TraitTwo values and broadcast PlayerUpdateLevelUpTraits. RemoveTrait takes a snapshot
 * of the other active types before broadcasting and passes each one back through AddTrait
 * afterward.
 */
using System;
using System.Linq;
using HarmonyLib;
using ModHelper.Interfaces;
using brivavel.Helper;
using brivavel.Patch;

namespace brivavel.Service
{
    public class TraitService
    {
        public void ClearTraits()
        {
            LoggerFactory.Logger.Log("Try to remove all traits");

            // Both saved slots are set to None before the broadcast, and the event args also carry
            // None for both.
            SaveManager.PlayerSaveData.CurrentCharacter.TraitOne = TraitType.None;
            SaveManager.PlayerSaveData.CurrentCharacter.TraitTwo = TraitType.None;

            var eventInfo = new TraitChangedEventArgs(TraitType.None, TraitType.None);
            Messenger<GameMessenger, GameEvent>.Broadcast(
                GameEvent.PlayerUpdateLevelUpTraits,
                PlayerManager.GetPlayerController(),
                eventInfo
            );
        }

        /// <summary>
        /// Checks the manager's live type list, not the saved TraitOne/TraitTwo slots.
        /// </summary>
        public bool IsTraitActive(TraitType traitType)
        {
            return TraitManagerPatch.activeTraitTypes(TraitManager.Instance).Contains(traitType);
        }

        public void AddTrait(TraitType traitType)
        {
            // Adding a type that is already active only logs, so calling AddTrait twice for one
            // type instantiates it once.
            if (!IsTraitActive(traitType))
            {
                TraitManagerPatch.CallInstantiateTrait(traitType, true);
                FixTraitActivation(traitType);

                LoggerFactory.Logger.Log($"AddTrait {traitType} is added");
            }
            else
            {
                LoggerFactory.Logger.Log($"AddTrait {traitType} is already added");
            }
        }

        public void RemoveTrait(TraitType traitType)
        {
            LoggerFactory.Logger.Log($"Try to remove trait {traitType}");

            var oldTrait1 = SaveManager.PlayerSaveData.CurrentCharacter.TraitOne;
            var oldTrait2 = SaveManager.PlayerSaveData.CurrentCharacter.TraitTwo;
            LoggerFactory.Logger.Log($"Traits {oldTrait1}, {oldTrait2}");

            // Only the first matching slot is cleared: if both slots hold the trait, TraitTwo
            // keeps it.
            if (oldTrait1 == traitType)
            {
                oldTrait1 = TraitType.None;
                LoggerFactory.Logger.Log("Remove first trait!");
            }
            else if (oldTrait2 == traitType)
            {
                oldTrait2 = TraitType.None;
                LoggerFactory.Logger.Log("Remove second trait!");
            }

            LoggerFactory.Logger.Log("Prev traits:" + string.Join(";", TraitManagerPatch.activeTraits(TraitManager.Instance).Select(x => x.TraitType.ToString()))
            );

            // The remaining types are copied into an array before the broadcast, so later changes
            // to the manager's list don't alter the re-add loop.
            var result = TraitManagerPatch.activeTraitTypes(
                TraitManager.Instance
            ).Where(z => z != traitType).ToArray();

            LoggerFactory.Logger.Log(
                "New traits after remove:" + string.Join(";", result)
            );

            // The cleared slot exists only in these event args; the saved character's TraitOne and
            // TraitTwo are not written here.
            var eventInfo = new TraitChangedEventArgs(oldTrait1, oldTrait2);
            Messenger<GameMessenger, GameEvent>.Broadcast(
                GameEvent.PlayerUpdateLevelUpTraits,
                PlayerManager.GetPlayerController(),
                eventInfo
            );

            // Each surviving type goes through AddTrait, which skips types still in the active
            // list. For example, with active types A, B and C, removing B tries to add A and C,
            // and each is instantiated only if it is no longer active.
            foreach (var trait in result)
            {
                AddTrait(trait);
            }
        }

        /// <summary>
        /// Extra setup after instantiation, keyed by trait type; only EnemiesCensored gets any.
        /// Exceptions are logged, so AddTrait still finishes and logs the trait as added.
        /// </summary>
        protected void FixTraitActivation(TraitType traitType)
        {
            try
            {
                if (traitType == TraitType.EnemiesCensored)
                {
                    FixCensoredTrait();
                }
            }
            catch (Exception e)
            {
                LoggerFactory.Logger.Log($"FixTraitActivation {traitType} err: {e}");
            }
        }

        protected void FixCensoredTrait()
        {
            // The null-conditional chain yields null, and the method returns, when there is no
            // player, room, spawn manager or spawn list.
            var spawns = PlayerManager.GetPlayerController()?.CurrentlyInRoom?.SpawnControllerManager?.EnemySpawnControllers;

            if (spawns == null) return;

            for (var i = 0; i < spawns.Length; i++)
            {
                var enemy = spawns[i]?.EnemyInstance;
                // Unity's object truth test skips null slots and destroyed enemies before the
                // censored effect is enabled on each remaining enemy.
                if (enemy)
                {
                    EnemiesCensored_Trait.ApplyCensoredEffect(enemy).enabled = true;
                }
            }
        }
    }
}
