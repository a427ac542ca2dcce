/*
 * Registers routed RPC handlers after ZNet.Awake, so peers can trigger mod effects by name. Each
 * handler reads its ZPackage fields in a fixed order, which must match the order the sender wrote
 * them. It then logs and passes the values to a command class, in most cases acting on
 * GameProxy.CurrentPlayer. Handlers that go through a sharedInstance do nothing when it is null.
 * The spawn handlers share ReadSpawnData, which also writes network settings into static fields
 * read elsewhere, such as WearNTearRPC_DamagePatcher.buildingDamageModifier.
 */
namespace valheim_mod.Patchers
{
    using System;
    using Commands;
    using HarmonyLib;
    using UnityEngine;

    [HarmonyPatch(typeof(ZNet)), HarmonyPatch("Awake")]
    public class ZPackagePatcher
    {
        /// <summary>
        /// Each string is the name callers must invoke. Handlers taking only a long get no payload;
        /// the rest read theirs from the ZPackage. The three Da names come from
        /// DaSpawner.GetRpcName, so callers must build them the same way.
        /// </summary>
        static void Postfix()
        {
            ZRoutedRpc.instance.Register<ZPackage>("bft_ChangeSpeed", new Action<long, ZPackage>(ChangePlayerSpeed));
            ZRoutedRpc.instance.Register("bft_ClearStatus", new Action<long>(ChangePlayerStatus));
            ZRoutedRpc.instance.Register("bft_DropInventory", new Action<long>(DropPlayerInventory));
            ZRoutedRpc.instance.Register<ZPackage>("bft_GodMod", new Action<long, ZPackage>(PlayerGodmod));
            ZRoutedRpc.instance.Register<ZPackage>("bft_RaiseSkill", new Action<long, ZPackage>(ChangePlayerSkill));
            ZRoutedRpc.instance.Register<ZPackage>("bft_StandardWeather", new Action<long, ZPackage>(ChangePlayerWeather));
            ZRoutedRpc.instance.Register<ZPackage>("bft_SingleFxEffectSpawner", new Action<long, ZPackage>(SpawnSingleFxFunc));
            ZRoutedRpc.instance.Register<ZPackage>("bft_GiveItemInInv", new Action<long, ZPackage>(GiveItemInPlayerInv));
            ZRoutedRpc.instance.Register("bft_ChangeModel", new Action<long>(ChangePlayerModel));
            ZRoutedRpc.instance.Register("bft_ItemsRepairer", new Action<long>(RepairAllPlayer));
            ZRoutedRpc.instance.Register<ZPackage>("bft_ChangeSpawnedMobNames", new Action<long, ZPackage>(ChangeSpawnedMobNames));
            ZRoutedRpc.instance.Register<ZPackage>("bft_ChangePlayerDebugEnv", new Action<long, ZPackage>(ChangePlayerDebugEnv));
            ZRoutedRpc.instance.Register("bft_RemoveDrops", new Action<long>(RemovePlayerDrops));
            ZRoutedRpc.instance.Register("bft_SkipTime", new Action<long>(HostSkipTime));
            ZRoutedRpc.instance.Register("bft_Recall", new Action<long>(HostRecall));
            ZRoutedRpc.instance.Register<ZPackage>("bft_CustomSpawner", new Action<long, ZPackage>(SpawnMobs));
            ZRoutedRpc.instance.Register<ZPackage>("bft_CustomSpawnerAnimal", new Action<long, ZPackage>(SpawnAnimalMobs));
            ZRoutedRpc.instance.Register<ZPackage>("bft_CustomSpawnerWater", new Action<long, ZPackage>(SpawnWaterMobs));
            ZRoutedRpc.instance.Register<ZPackage>(DaSpawner.GetRpcName(DaSpawnMode.Land), new Action<long, ZPackage>(DaSpawnMobs));
            ZRoutedRpc.instance.Register<ZPackage>(DaSpawner.GetRpcName(DaSpawnMode.Animals), new Action<long, ZPackage>(DaSpawnAnimalMobs));
            ZRoutedRpc.instance.Register<ZPackage>(DaSpawner.GetRpcName(DaSpawnMode.Water), new Action<long, ZPackage>(DaSpawnWaterMobs));
            ZRoutedRpc.instance.Register<ZPackage>("bft_FxEffectSpawner", new Action<long, ZPackage>(NetworkFxEffectSpawner));
            ZRoutedRpc.instance.Register<ZPackage>("bft_GiveItem", new Action<long, ZPackage>(NetworkGiveItem));
            ZRoutedRpc.instance.Register<ZPackage>("bft_GiveRandomItem", new Action<long, ZPackage>(NetworkGiveRandomItem));
            ZRoutedRpc.instance.Register<ZPackage>("bft_StatusEffect", new Action<long, ZPackage>(NetworkStatusEffect));
            ZRoutedRpc.instance.Register<ZPackage>("bft_RoadSpawner", new Action<long, ZPackage>(NetworkRoadSpawner));
            ZRoutedRpc.instance.Register("bft_BurningStatusEffect", new Action<long>(NetworkBurningStatusEffect));
            ZRoutedRpc.instance.Register("bft_PoisonStatusEffect", new Action<long>(NetworkPoisonStatusEffect));
            ZRoutedRpc.instance.Register("bft_Restoring", new Action<long>(NetworkRestoring));
            ZRoutedRpc.instance.Register("bft_EnemiesRemover", new Action<long>(NetworkEnemiesRemover));
        }

        /// <summary>
        /// Payload: a double coefficient, then an int timer. The double is narrowed to float for
        /// the timer call, and nothing happens when ChangeSpeed has no shared instance.
        /// </summary>
        static void ChangePlayerSpeed(long id, ZPackage package)
        {
            LoggerFactory.Logger.LogDebugInfo($"ChangePlayerSpeed CurrentPlayer {GameProxy.CurrentPlayer}");
            double speedCoeff = package.ReadDouble();
            int timer = package.ReadInt();
            LoggerFactory.Logger.LogDebugInfo($"speedCoeff {speedCoeff} timer {timer}");
            ChangeSpeed.sharedInstance?.ActivateChangeSpeedTimer((float)speedCoeff, timer);
        }

        /// <summary>
        /// No payload; skipped when ClearStatus has no shared instance.
        /// </summary>
        static void ChangePlayerStatus(long id)
        {
            LoggerFactory.Logger.LogDebugInfo($"ClearPlayerStatus CurrentPlayer {GameProxy.CurrentPlayer}");
            ClearStatus.sharedInstance?.ClearPlayerStatus();
        }

        /// <summary>
        /// No payload; drops only the local player's inventory, through the shared DropInventory
        /// instance.
        /// </summary>
        static void DropPlayerInventory(long id)
        {
            LoggerFactory.Logger.LogDebugInfo($"DropPlayerInventory CurrentPlayer {GameProxy.CurrentPlayer}");
            DropInventory.sharedInstance?.DropLocalPlayerInventory();
        }

        /// <summary>
        /// Payload: one int timer passed to the god mode timer.
        /// </summary>
        static void PlayerGodmod(long id, ZPackage package)
        {
            int timer = package.ReadInt();
            LoggerFactory.Logger.LogDebugInfo($"PlayerGodmod CurrentPlayer {GameProxy.CurrentPlayer} for {timer}");
            GodMod.sharedInstance?.CreateGodModTimer(timer);
        }

        /// <summary>
        /// Payload: a skill string, then an int parameter, both forwarded to RaiseSkill.SwitchFunc.
        /// </summary>
        static void ChangePlayerSkill(long id, ZPackage package)
        {
            string widget = package.ReadString();
            int widgetParam = package.ReadInt();
            LoggerFactory.Logger.LogDebugInfo($"ChangePlayerSkill CurrentPlayer {GameProxy.CurrentPlayer} skill param {widget} ");
            RaiseSkill.sharedInstance?.SwitchFunc(widget, widgetParam);
        }

        /// <summary>
        /// Payload: a weather string, then an int duration for the static ChangeWeather.
        /// </summary>
        static void ChangePlayerWeather(long id, ZPackage package)
        {
            string widget = package.ReadString();
            int timerWeather = package.ReadInt();
            LoggerFactory.Logger.LogDebugInfo($"ChangePlayerWeather CurrentPlayer {GameProxy.CurrentPlayer} weather {widget} for {timerWeather}");
            StandardWeather.ChangeWeather(widget, timerWeather);
        }

        /// <summary>
        /// Payload: one effect name, spawned on the current player.
        /// </summary>
        static void SpawnSingleFxFunc(long id, ZPackage package)
        {
            string fxEffect = package.ReadString();
            LoggerFactory.Logger.LogDebugInfo($"ChangePlayerWeather CurrentPlayer {GameProxy.CurrentPlayer} spawn fx {fxEffect}");
            SingleFxEffectSpawner.SpawnFX(GameProxy.CurrentPlayer, fxEffect);
        }

        /// <summary>
        /// Payload: an item string, an int count and a bool. The bool is forwarded as the last
        /// argument of GiveItemInv.GiveRandomItem.
        /// </summary>
        static void GiveItemInPlayerInv(long id, ZPackage package)
        {
            string items = package.ReadString();
            int count = package.ReadInt();
            bool inv = package.ReadBool();
            LoggerFactory.Logger.LogDebugInfo($"GiveItemInPlayerInv CurrentPlayer {GameProxy.CurrentPlayer} items {items} count {count} in inv {inv}");
            GiveItemInv.GiveRandomItem(GameProxy.CurrentPlayer, items, count, inv);
        }

        /// <summary>
        /// No payload; switches the current player's model.
        /// </summary>
        static void ChangePlayerModel(long id)
        {
            LoggerFactory.Logger.LogDebugInfo($"ChangePlayersModel CurrentPlayer {GameProxy.CurrentPlayer}");
            ChangeModel.SwitchPlayerModel(GameProxy.CurrentPlayer);
        }

        /// <summary>
        /// No payload; repairs through ItemsRepairer.RepairAll.
        /// </summary>
        static void RepairAllPlayer(long id)
        {
            LoggerFactory.Logger.LogDebugInfo($"RepairAllPlayer CurrentPlayer {GameProxy.CurrentPlayer}");
            ItemsRepairer.RepairAll();
        }

        /// <summary>
        /// Payload: a uint object id, a long user id and a name, queued together as
        /// PackageEnemiesData in SummonController.instance.
        /// </summary>
        static void ChangeSpawnedMobNames(long id, ZPackage package)
        {
            uint objectId = package.ReadUInt();
            long userId = package.ReadLong();
            string name = package.ReadString();
            LoggerFactory.Logger.LogDebugInfo($"ChangeSpawnedMobNames CurrentPlayer {GameProxy.CurrentPlayer}, objectId {objectId}, userId {userId}, name {name}");
            SummonController.instance.AddPackageCharacter(new SummonController.PackageEnemiesData
            {
                id = objectId,
                userId = userId,
                name = name
            });
        }

        /// <summary>
        /// Reads sixteen values in this exact order: three int modifiers (hit points, spawn damage,
        /// building damage), three bools, an int timeout, a name, a count, a level, five floats and
        /// a username. When the app is connected, the modifiers, flags and timer come from
        /// InteractiveMod.Settings instead. Animal spawns are the exception and keep the package's
        /// drop flag.
        /// </summary>
        static NetworkSpawnData ReadSpawnData(ZPackage package, bool isAnimal)
        {
            int hpm = package.ReadInt();
            int sdm = package.ReadInt();
            int bdm = package.ReadInt();
            bool isDrop = package.ReadBool();
            bool isSkad = package.ReadBool();
            bool isEndTime = package.ReadBool();
            int timeoutTime = package.ReadInt();
            string argName = package.ReadString();
            int argCount = package.ReadInt();
            int argLevel = package.ReadInt();
            float hitsPercent = package.ReadSingle();
            float minDamageCustom = package.ReadSingle();
            float maxDamageCustom = package.ReadSingle();
            float minElementalCustom = package.ReadSingle();
            float maxElementalCustom = package.ReadSingle();
            string username = package.ReadString();
            LoggerFactory.Logger.LogDebugInfo($"ReadSpawnData hpm {hpm}, sdm {sdm}, username {username}");
            var settings = InteractiveMod.Settings;
            // The connected branch returns early and leaves the static network fields below
            // unchanged.
            if (InteractiveMod.IsAppConnected)
            {
                return new NetworkSpawnData()
                {
                    spawnDamageModifier = settings.spawnDamageModifier,
                    hitpointsModifier = settings.hitpointsModifier,
                    buildingDamageModifier = settings.buildingDamageModifier,
                    isSpawnsHaveDrop = isAnimal ? isDrop : settings.isSpawnsHaveDrop,
                    isKillSpawnsAfterPlayerDeath = settings.isKillSpawnsAfterPlayerDeath,
                    isEnableSpawnDeathTimer = settings.isEnableSpawnDeathTimer,
                    spawnDeathTimerDuration = settings.spawnDeathTimerDuration,
                    argName = argName,
                    argCount = argCount,
                    argLevel = argLevel,
                    argHitsPercent = hitsPercent,
                    argMaxElementalDamage = maxElementalCustom,
                    argMinElementalDamage = minElementalCustom,
                    argMaxPhysicalDamage = maxDamageCustom,
                    argMinPhysicalDamage = minDamageCustom,
                    username = username
                };
            }
            // Without an app connection, the package values are written into statics. The building
            // damage patch and InteractiveMod's network fields keep them until something
            // overwrites them.
            WearNTearRPC_DamagePatcher.buildingDamageModifier = bdm;
            InteractiveMod.networkIsKillSpawnsAfterPlayerDeath = isSkad;
            InteractiveMod.networkIsEnableSpawnDeathTimer = isEndTime;
            InteractiveMod.networkSpawnDeathTimerDuration = timeoutTime;
            return new NetworkSpawnData()
            {
                spawnDamageModifier = sdm,
                hitpointsModifier = hpm,
                buildingDamageModifier = bdm,
                isSpawnsHaveDrop = isDrop,
                isKillSpawnsAfterPlayerDeath = isSkad,
                isEnableSpawnDeathTimer = isEndTime,
                spawnDeathTimerDuration = timeoutTime,
                argName = argName,
                argCount = argCount,
                argLevel = argLevel,
                argHitsPercent = hitsPercent,
                argMaxElementalDamage = maxElementalCustom,
                argMinPhysicalDamage = minDamageCustom,
                argMaxPhysicalDamage = maxDamageCustom,
                argMinElementalDamage = minElementalCustom,
                username = username
            };
        }

        /// <summary>
        /// Land spawns pass false, so when connected the drop flag follows local settings.
        /// </summary>
        static void SpawnMobs(long id, ZPackage package)
        {
            LoggerFactory.Logger.LogDebugInfo($"SpawnMobs CurrentPlayer {GameProxy.CurrentPlayer}, package {id}");
            var data = ReadSpawnData(package, false);
            CustomSpawner.RPC_SpawnObjects(data, "vfx_spawn_small", null);
        }

        /// <summary>
        /// Animal spawns pass true and keep the package's drop flag even when connected.
        /// </summary>
        static void SpawnAnimalMobs(long id, ZPackage package)
        {
            LoggerFactory.Logger.LogDebugInfo($"SpawnAnimalMobs CurrentPlayer {GameProxy.CurrentPlayer}, package {id}");
            var data = ReadSpawnData(package, true);
            CustomSpawnerAnimal.RPC_SpawnObjects(data, "vfx_spawn_small", null);
        }

        /// <summary>
        /// Water spawns read like land spawns and go to the in-water spawner with the same effect
        /// name.
        /// </summary>
        static void SpawnWaterMobs(long id, ZPackage package)
        {
            LoggerFactory.Logger.LogDebugInfo($"SpawnWaterMobs CurrentPlayer {GameProxy.CurrentPlayer}, package {id}");
            var data = ReadSpawnData(package, false);
            WaterEnemiesSpawner.RPC_SpawnObjectsInWater(data, "vfx_spawn_small");
        }

        /// <summary>
        /// Shared by the three Da handlers; only animal mode keeps the package's drop flag.
        /// DaSpawner receives the name, mode, drop flag, both modifiers and the username.
        /// </summary>
        static void DaSpawn(ZPackage package, DaSpawnMode mode)
        {
            LoggerFactory.Logger.LogDebugInfo($"DaSpawn CurrentPlayer {GameProxy.CurrentPlayer}, mode {mode}");
            var data = ReadSpawnData(package, mode == DaSpawnMode.Animals);
            DaSpawner.SpawnObjects(data.argName, mode,
                data.isSpawnsHaveDrop, data.hitpointsModifier, data.spawnDamageModifier,
                data.username, "vfx_spawn_small");
        }

        static void DaSpawnMobs(long id, ZPackage package) => DaSpawn(package, DaSpawnMode.Land);

        static void DaSpawnAnimalMobs(long id, ZPackage package) => DaSpawn(package, DaSpawnMode.Animals);

        static void DaSpawnWaterMobs(long id, ZPackage package) => DaSpawn(package, DaSpawnMode.Water);

        /// <summary>
        /// Payload: one string, assigned directly as EnvMan's debug environment.
        /// </summary>
        static void ChangePlayerDebugEnv(long id, ZPackage package)
        {
            string debugEnv = package.ReadString();
            LoggerFactory.Logger.LogDebugInfo($"ChangePlayerDebugEnv CurrentPlayer {GameProxy.CurrentPlayer} weather {debugEnv}");
            EnvMan.instance.m_debugEnv = debugEnv;
        }

        /// <summary>
        /// No payload; skipped when RemoveDrops has no shared instance.
        /// </summary>
        static void RemovePlayerDrops(long id)
        {
            LoggerFactory.Logger.LogDebugInfo($"RemovePlayerDrops CurrentPlayer {GameProxy.CurrentPlayer}");
            RemoveDrops.sharedInstance?.RemoveAllDrops();
        }

        /// <summary>
        /// Acts only on the server, so on a client this call only logs.
        /// </summary>
        static void HostSkipTime(long id)
        {
            LoggerFactory.Logger.LogDebugInfo($"HostSkipTime CurrentPlayer {GameProxy.CurrentPlayer}");
            if (ZNet.instance.IsServer())
                SkipTime.sharedInstance?.SkipHalfDay();
        }

        /// <summary>
        /// Same server-only guard as HostSkipTime before the recall is sent.
        /// </summary>
        static void HostRecall(long id)
        {
            LoggerFactory.Logger.LogDebugInfo($"HostRecall CurrentPlayer {GameProxy.CurrentPlayer}");
            if (ZNet.instance.IsServer())
                Recall.sharedInstance?.SendRecall();
        }

        /// <summary>
        /// Payload: one effect name, spawned on the current player.
        /// </summary>
        static void NetworkFxEffectSpawner(long id, ZPackage package)
        {
            string effect = package.ReadString();
            LoggerFactory.Logger.LogDebugInfo($"NetworkFxEffectSpawner CurrentPlayer {GameProxy.CurrentPlayer}, name {effect}");
            FxEffectSpawner.SpawnFX(GameProxy.CurrentPlayer, effect);
        }

        /// <summary>
        /// Payload: item, count, level and rarity. The trailing true is a fixed argument to
        /// GiveItem.GiveItems.
        /// </summary>
        static void NetworkGiveItem(long id, ZPackage package)
        {
            string item = package.ReadString();
            int count = package.ReadInt();
            int level = package.ReadInt();
            string rarity = package.ReadString();
            LoggerFactory.Logger.LogDebugInfo($"NetworkGiveItem CurrentPlayer {GameProxy.CurrentPlayer}, item {item}");
            GiveItem.GiveItems(GameProxy.CurrentPlayer, item, count, level,
                rarity, true);
        }

        /// <summary>
        /// Payload: group, count and rarity; skipped when GiveRandomItem has no shared instance.
        /// </summary>
        static void NetworkGiveRandomItem(long id, ZPackage package)
        {
            string group = package.ReadString();
            int count = package.ReadInt();
            string rarity = package.ReadString();
            LoggerFactory.Logger.LogDebugInfo($"NetworkGiveRandomItem CurrentPlayer {GameProxy.CurrentPlayer}, group {group}");
            GiveRandomItem.sharedInstance?.SpawnItem(GameProxy.CurrentPlayer, group,
            count, rarity);
        }

        /// <summary>
        /// Payload: one status effect name, added to the current player.
        /// </summary>
        static void NetworkStatusEffect(long id, ZPackage package)
        {
            string effect = package.ReadString();
            LoggerFactory.Logger.LogDebugInfo($"NetworkStatusEffect CurrentPlayer {GameProxy.CurrentPlayer}, name {effect}");
            StatusEffect.AddStatusEffect(GameProxy.CurrentPlayer, effect);
        }

        /// <summary>
        /// Payload: one int timer passed along with the current player.
        /// </summary>
        static void NetworkRoadSpawner(long id, ZPackage package)
        {
            int timer = package.ReadInt();
            LoggerFactory.Logger.LogDebugInfo($"NetworkRoadSpawner CurrentPlayer {GameProxy.CurrentPlayer}, timer {timer}");
            RoadSpawner.SpawnRoad(GameProxy.CurrentPlayer, timer);
        }

        /// <summary>
        /// No payload; adds the burning effect to the current player.
        /// </summary>
        static void NetworkBurningStatusEffect(long id)
        {
            LoggerFactory.Logger.LogDebugInfo($"NetworkBurningStatusEffect CurrentPlayer {GameProxy.CurrentPlayer}");
            BurningStatusEffect.AddBurningEffect(GameProxy.CurrentPlayer);
        }

        /// <summary>
        /// No payload; adds the poison effect to the current player.
        /// </summary>
        static void NetworkPoisonStatusEffect(long id)
        {
            LoggerFactory.Logger.LogDebugInfo($"NetworkPoisonStatusEffect CurrentPlayer {GameProxy.CurrentPlayer}");
            PoisonStatusEffect.AddPoisonEffect(GameProxy.CurrentPlayer);
        }

        /// <summary>
        /// No payload; fully restores the current player's health and stamina.
        /// </summary>
        static void NetworkRestoring(long id)
        {
            LoggerFactory.Logger.LogDebugInfo($"NetworkRestoring CurrentPlayer {GameProxy.CurrentPlayer}");
            Restoring.SetFullHealAndStamina(GameProxy.CurrentPlayer);
        }

        /// <summary>
        /// No payload; calls EnemiesRemover.KillAll.
        /// </summary>
        static void NetworkEnemiesRemover(long id)
        {
            LoggerFactory.Logger.LogDebugInfo($"NetworkEnemiesRemover CurrentPlayer {GameProxy.CurrentPlayer}");
            EnemiesRemover.KillAll();
        }
    }
}
