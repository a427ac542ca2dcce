/*
 * Turns the player into a randomly picked animal for a set time, then gives back the human model,
 * the weapons and explosion vulnerability when the timer ends. Execute saves the current model and
 * weapon loadout only on the first activation. Each call after that picks a new animal, swaps the
 * model and appends a timer task under the shared Id, so repeated calls keep the first snapshot.
 * While the event is active, the update handler watches for death: shortly after dying it swaps
 * back to the stored model, and after respawn it puts the animal back. The finish action clears
 * the shared GlobalAnimal flag, restores the model and reloads the stored and queued weapons.
 */
using GTA;
using GTA.Math;
using GTA.Native;
using InteractiveGTA5.Mod;
using ModHelper;
using ModHelper.Interfaces;
using System;
using System.Collections.Generic;

namespace InteractiveGTA5.Events
{
    public class Animal : IStoryModeConsoleCommand, IPostProcessText, IForceEnd, IDuration
    {
        /// <summary>
        /// Model hash captured by StoreOldInfo. Both the death handling and the timer finish switch
        /// back to it.
        /// </summary>
        private int oldModelHash;

        /// <summary>
        /// Hash of the animal model chosen on the latest activation. OnUpdate puts it back after
        /// respawn.
        /// </summary>
        private int animal;
        /// <summary>
        /// Countdown in seconds, set to 7 at death. It only runs down while the player is alive,
        /// and when it reaches zero the player is switched back into the animal.
        /// </summary>
        private float waitRestoreAnimal;
        /// <summary>
        /// Countdown in seconds, set to 2.5 at death. When it reaches zero, the dead player's model
        /// is switched back to the stored one.
        /// </summary>
        private float waitDelayAfterDie;

        /// <summary>
        /// Snapshot of owned weapons with their ammo and active components. StoreOldInfo fills it,
        /// and the finish action sets it to null after LoadWeapon has used it.
        /// </summary>
        private Dictionary<WeaponHash, WeaponData> weapons;
        /// <summary>
        /// Weapons queued by AddExtraWeaponToStore, to be handed out when the animal form ends. Set
        /// back to null once LoadWeapon has given them.
        /// </summary>
        private Dictionary<WeaponHash, WeaponData> extraWeapons;

        private float shootDelay;
        private bool needShoot;
        /// <summary>
        /// True while the death countdowns still need setting. OnUpdate sets the countdowns once
        /// per death, and being alive sets this flag again.
        /// </summary>
        private bool isNeedFixLoading;

        public string Id { get { return "animal"; } }
        public bool IsActive { get; private set; }

        /// <summary>
        /// Static handle to the most recently constructed instance.
        /// </summary>
        public static Animal InstanceHook { get; set; }

        public Animal()
        {
            InstanceHook = this;
        }

        /// <summary>
        /// Reads an optional duration in seconds from the first argument, default 120. StoreOldInfo
        /// runs only when no animal period is active. A second call while active therefore keeps
        /// the original human snapshot instead of saving the animal model as the one to return to.
        /// </summary>
        public bool Execute(IEnumerable<string> args)
        {
            var argsEnumerator = args?.GetEnumerator();
            var timer = HelperServices.inst.commandArgsReader.ReadFloat(argsEnumerator, 120);

            if (!IsActive)
            {
                IsActive = true;
                StoreOldInfo();
            }

            ActivateAnimalTimer(timer);

            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        private void ActivateAnimalTimer(float timer)
        {
            HelperServices.inst.eventEmitter.ReplaceOrAddOnUpdateAnyStateHandler(Id, OnUpdate);

            // Uniform pick from animalTypes. The name is kept for PostProcessText's %type%
            // substitution.
            var animalType = animalTypes[Tools.rnd.Next(animalTypes.Length)];
            lastUsedAnimalType = animalType;
            Tools.Log("animal: " + animalType);
            needShoot = animalType != "chimp";
            // A name missing from the ped hash table falls back to the hen model.
            // lastUsedAnimalType is then overwritten so the text names the hen too.
            if (HelperPeds.PedHashes.ContainsKey(animalType))
            {
                animal = (int)HelperPeds.PedHashes[animalType];
            }
            else
            {
                animal = 1794449327; // hen
                lastUsedAnimalType = "hen";
                Tools.Log($"can't find ped {animalType}. Used Hen.");
            }

            // Shared flag, set before the swap and cleared again in the finish action.
            EventsSharedData.GlobalAnimal = true;
            // Makes the first death after this activation set up fresh countdowns in OnUpdate.
            isNeedFixLoading = true;
            ChangeModel(animal);

            // timer event
            HelperServices.inst.scheduleManager.AppendTimerTask(new TimerTaskData
            {
                id = Id,
                durationInSec = timer,
                finishAction = () =>
                {
                    // The model is restored before LoadWeapon, so the weapons go to the restored
                    // character fetched inside LoadWeapon.
                    IsActive = false;
                    EventsSharedData.GlobalAnimal = false;
                    ChangeModel(oldModelHash);
                    try
                    {
                        // Short pause between the model change and giving weapons. If Script.Wait
                        // throws InvalidOperationException, the pause is skipped and only logged.
                        GTA.Script.Wait(200);
                    }
                    catch (InvalidOperationException)
                    {
                        Tools.LogWarning("skip wait for Animal");
                    }
                    LoadWeapon();

                    var player = GTA.Game.Player.Character;
                    player.IsExplosionProof = false;

                    // With the snapshot cleared, a later LoadWeapon only logs and returns until
                    // StoreOldInfo runs again.
                    weapons = null;
                    shootDelay = 0;

                    Tools.Log("Animal ends");
                },
            }, false);
        }

        /// <summary>
        /// Saved state of one weapon: its ammo count and the components that were active. mods is
        /// null for queued extra weapons.
        /// </summary>
        private class WeaponData
        {
            public int ammo;
            public List<WeaponComponent> mods;
        }

        /// <summary>
        /// Records the current model hash. For each weapon in HelperWeapons.Weapons that the player
        /// owns, it also records the ammo and active components. It replaces any earlier snapshot,
        /// so OnUpdate calls it only when the current model is neither the stored one nor the
        /// animal.
        /// </summary>
        private void StoreOldInfo()
        {
            var player = GTA.Game.Player.Character;
            oldModelHash = player.Model.Hash;

            weapons = new Dictionary<WeaponHash, WeaponData>();
            var ws = player.Weapons;

            foreach (var weapon in HelperWeapons.Weapons)
            {
                if (ws.HasWeapon(weapon.Value))
                {
                    var wpnData = new WeaponData
                    {
                        ammo = ws[weapon.Value].Ammo,
                        mods = new List<WeaponComponent>()
                    };

                    foreach (var mod in ws[weapon.Value].Components)
                    {
                        if (mod.Active)
                            wpnData.mods.Add(mod);
                    }

                    weapons.Add(weapon.Value, wpnData);
                }
            }
        }

        /// <summary>
        /// Gives back each stored weapon with its ammo and then re-applies its saved components.
        /// After that it hands out queued extra weapons through HelperPeds and empties that queue.
        /// The stored snapshot itself is left for the finish action to clear.
        /// </summary>
        private void LoadWeapon()
        {
            if (weapons == null)
            {
                Tools.Log("can't load weapons, store is null.");
                return;
            }

            var player = GTA.Game.Player.Character;
            var ws = player.Weapons;
            foreach (var wi in weapons)
            {
                var wd = wi.Value;
                ws.Give(wi.Key, wd.ammo, false, true);
                foreach (var mod in wd.mods)
                {
                    ws[wi.Key].SetComponent(player, mod, true);
                }
            }

            if (extraWeapons != null)
            {
                foreach (var wi in extraWeapons)
                {
                    HelperPeds.GiveWeaponToPed(player, wi.Key, wi.Value.ammo);
                }
                extraWeapons = null;
            }
        }

        /// <summary>
        /// Queues a weapon for the next LoadWeapon. Dictionary.Add throws ArgumentException if the
        /// same hash is queued twice before the queue is emptied.
        /// </summary>
        public void AddExtraWeaponToStore(WeaponHash hash, int ammo)
        {
            if (extraWeapons == null)
                extraWeapons = new Dictionary<WeaponHash, WeaponData>();

            extraWeapons.Add(hash, new WeaponData { ammo = ammo, mods = null });
        }

        private string lastUsedAnimalType = "";
        /// <summary>
        /// Replaces each %type% in the text with the translated animal name for lang. For example,
        /// pig builds the key mod_animal_type_pig.
        /// </summary>
        public string PostProcessText(string text, string lang)
        {
            var nameKey = $"mod_animal_type_{lastUsedAnimalType}";
            var name = HelperServices.inst.helperNotify.translation.GetTrans(nameKey, lang);
            return text.Replace("%type%", name);
        }

        /// <summary>
        /// Candidate keys into HelperPeds.PedHashes. A name that is not found there falls back to
        /// the hen.
        /// </summary>
        private readonly string[] animalTypes = new string[]
        {
            "boar",
            "cat",
            "chickenhawk",
            "chimp",
            "cormorant",
            "coyote",
            "crow",
            "deer",
            "hen",
            "pig",
            "pigeon",
            "poodle",
            "pug",
            "rabbit",
            "rat",
            "rhesus",
            "seagull",
            "rottweiler",
            "husky",
            "mountainlion",
            "retriever",
            "shepherd",
        };

        /// <summary>
        /// Swaps the player's model. It returns false only when the player already has that hash,
        /// and true otherwise, even if the swap itself fails. The vehicle and seat are captured
        /// first so the new character can be put back in: the driver seat if the player was
        /// driving, any seat otherwise. On foot, the new model's bounding box sets a minimum height
        /// above ground.
        /// </summary>
        private bool ChangeModel(int animal)
        {
            if (GTA.Game.Player.Character.Model.Hash == animal)
            {
                Tools.Log($"changeModel warning, same hash model {animal}");
                return false;
            }

            var model = new Model(animal);
            // Waits up to 4000 ms for the model to load.
            model.Request(4000);

            var player = GTA.Game.Player;
            var oldPos = player.Character.Position;
            var needCollide = true;

            var oldHeight = player.Character.HeightAboveGround;
            var oldInVeh = player.Character.IsInVehicle();
            var oldVeh = player.Character.CurrentVehicle;
            var oldSeat = VehicleSeat.Any;
            if (oldInVeh && oldVeh != null && oldVeh.GetPedOnSeat(VehicleSeat.Driver) == player.Character)
                oldSeat = VehicleSeat.Driver;

            if (player.ChangeModel(model))
            {
                var np = GTA.Game.Player.Character;
                RandomizeOutfit(np);
                Tools.Log("collide mod " + needCollide);
                // Collision is switched on for the new character, because needCollide is always
                // true here.
                Function.Call(Hash.SET_ENTITY_COLLISION, np, needCollide, true);

                if (oldInVeh && oldVeh != null)
                {
                    GTA.Game.Player.Character.SetIntoVehicle(oldVeh, oldSeat);
                }
                else
                {
                    var bb = model.Dimensions;
                    var delta = Vector3.Subtract(bb.Item2, bb.Item1);
                    // Clearance is half the box's X extent plus 0.05. For example, a box 1.0 wide
                    // gives 0.55, so a player 0.2 above ground is lifted by 0.35.
                    var fixHeight = delta.X * 0.5f + 0.05f;
                    Tools.Log($"HeightAboveGround {oldHeight}, fixHeight {fixHeight}");
                    if (oldHeight < fixHeight)
                    {
                        Tools.Log($"fix pos. Model size " + delta);
                        np.Position = oldPos + new Vector3(0, 0, fixHeight - oldHeight); // prevent entering the model
                    }
                }
            }

            // Releases the model request once the player is using it.
            model.MarkAsNoLongerNeeded();

            Tools.Log("Animal oldModelHash ends");

            return true;
        }

        /// <summary>
        /// Player character models keep their current outfit. Every other model gets random
        /// component variations.
        /// </summary>
        public void RandomizeOutfit(Ped ped)
        {
            switch ((PedHash)ped.Model.Hash)
            {
                //player characters keep their outfit
                case PedHash.Michael:
                case PedHash.FreemodeMale01:
                case PedHash.Franklin:
                case PedHash.Trevor:
                case PedHash.FreemodeFemale01:
                    return;
            }
            Function.Call(Hash.SET_PED_RANDOM_COMPONENT_VARIATION, ped.Handle, false);
        }

        /// <summary>
        /// Runs with the frame delta dt and does nothing once IsActive is cleared. On death while
        /// in a non-stored model, it sets the countdowns once and swaps back to the stored model
        /// after 2.5. Once alive, the 7 countdown runs down and then switches back into the animal.
        /// It also keeps the player explosion-proof every frame.
        /// </summary>
        private void OnUpdate(object sender, float dt)
        {
            if (IsActive)
            {
                var player = GTA.Game.Player;
                // This condition stops holding once ChangeModel(oldModelHash) succeeds, so the
                // death swap-back happens once per death.
                if (player.IsDead && player.Character.Model.Hash != oldModelHash)
                {
                    if (isNeedFixLoading)
                    {
                        waitRestoreAnimal = 7;
                        waitDelayAfterDie = 2.5f;
                        isNeedFixLoading = false;
                    }

                    if (waitDelayAfterDie >= 0)
                    {
                        waitDelayAfterDie -= dt;
                        if (waitDelayAfterDie <= 0)
                        {
                            ChangeModel(oldModelHash);
                        }
                    }
                }
                if (player.IsAlive)
                {
                    // Sets the flag again so the next death starts fresh countdowns.
                    isNeedFixLoading = true;
                    if (waitRestoreAnimal > 0)
                    {
                        waitRestoreAnimal -= dt;
                        if (waitRestoreAnimal <= 0)
                        {
                            var hash = player.Character.Model.Hash;
                            // A model that is neither the stored one nor the animal makes the
                            // snapshot stale, so it is retaken before switching into the animal.
                            if (hash != oldModelHash && hash != animal) // need to fix store old info
                            {
                                StoreOldInfo();
                                Tools.Log("Animal store old info");
                            }

                            if (ChangeModel(animal))
                            {
                                Tools.Log("Animal command, fix animal state");
                            }
                        }
                    }

                    if (player.Character?.IsInVehicle() == true)
                    {
                        // While the player sits in a vehicle, the last vehicle's engine is kept
                        // running.
                        player.Character.LastVehicle.IsEngineRunning = true;
                    }
                }

                var pl = player.Character;
                if (pl != null)
                {
                    // Set again every frame while active. The finish action turns it off.
                    pl.IsExplosionProof = true;
                }
            }
        }
        /// <summary>
        /// Reads the duration the schedule manager holds for the task registered under Id.
        /// </summary>
        public float DurationInSec
        {
            get
            {
                return HelperServices.inst.scheduleManager.GetTimerTaskDurationInSec(Id);
            }
        }
        /// <summary>
        /// Hands the task under Id to the schedule manager's immediate-finish call instead of
        /// clearing state here.
        /// </summary>
        public void ForceEnd()
        {
            HelperServices.inst.scheduleManager.FinishImmediatlyTimerTask(Id);
        }
    }
}
