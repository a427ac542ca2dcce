/*
 * Sorts every game vehicle model into bike, boat, car and aircraft lists, spawns vehicles for the
 * player with plate text and a particle effect, and runs a falling-vehicle effect. Init must run
 * before the four lists are read, and it skips any hash found in excludedOnlineVeh. Both spawn
 * paths request the model, call a Tools cleanup when Tools reports no spawn room, retry once after
 * a second cleanup, and hand the vehicle to a Tools despawn list. CreateVehGeddon drops vehicles
 * from above the player into a list the caller owns, and FallingCalcVehGeddon later walks that
 * same list to play impact effects.
 */
using GTA;
using GTA.Native;
using GTA.Math;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Media;
using System.Windows.Forms;

namespace InteractiveGTA5
{
    /// <summary>
    /// All state is static, so the four category lists and the exclusion table are shared by every
    /// caller.
    /// </summary>
    public static class HelperVehicles
    {
        /// <summary>
        /// Returns true when the hash appears in excludedOnlineVeh. The check is a linear scan of
        /// the array, so Init does one scan per enum value.
        /// </summary>
        public static bool IsOnlineVeh(VehicleHash veh)
        {
            return excludedOnlineVeh.Contains(veh);
        }

        public static void Init()
        {
            // Puts one hash into at most one list. The kind tests run in a fixed order: bike,
            // boat, car, then aircraft. The first test that both matches and finds the hash not
            // yet listed adds it and returns. The Contains guards stop duplicates when the second
            // loop yields hashes already seen, and a hash that matches no kind is dropped.
            void InitVeh(VehicleHash veh)
            {
                if (IsOnlineVeh(veh))
                    return;

                // The Model is built here only to read its kind flags; it is not requested.
                Model model = new Model(veh);
                if (model.IsBike && !Bikes.Contains(veh))
                {
                    Bikes.Add(veh);
                    return;
                }
                if (model.IsBoat && !Boats.Contains(veh))
                {
                    Boats.Add(veh);
                    return;
                }
                if (model.IsCar && !Cars.Contains(veh))
                {
                    Cars.Add(veh);
                    return;
                }
                if (IsAirsVehicle(model) && !Airs.Contains(veh))
                {
                    Airs.Add(veh);
                }
            }

            // Walks every VehicleHash value, then every FixedVehicleHash value cast to
            // VehicleHash. Running Init again adds nothing new because of the Contains guards.
            foreach (VehicleHash hash in Enum.GetValues(typeof(VehicleHash)))
            {
                InitVeh(hash);
            }
            foreach (HashExtention.FixedVehicleHash hash in Enum.GetValues(typeof(HashExtention.FixedVehicleHash)))
            {
                InitVeh((VehicleHash)hash);
            }
        }

        /// <summary>
        /// Returns false for a null vehicle instead of reading its model.
        /// </summary>
        public static bool IsAirsVehicle(Vehicle veh)
        {
            if (veh == null)
                return false;
            return IsAirsVehicle(veh.Model);
        }

        /// <summary>
        /// Helicopters and planes both count as aircraft; Init uses this test to fill Airs.
        /// </summary>
        public static bool IsAirsVehicle(Model model)
        {
            return model.IsHelicopter || model.IsPlane;
        }

        /// <summary>
        /// Returns the spawned vehicle. It returns null if the model does not load within the 1000
        /// ms request wait, or if creation still yields null after one retry.
        /// </summary>
        public static Vehicle SpawnVehWithCoords(VehicleHash hash, Vector3 pos, string number = "", float heading = 90f)
        {
            Model model = new Model(hash);
            if (!model.Request(1000))
            {
                Tools.LogError("error, can't load model");
                return null;
            }

            // When Tools.IsCanSpawnVeh reports false, ForceRemoveVehiclesByCount is called with 20
            // before the first creation attempt.
            if (!Tools.IsCanSpawnVeh())
                Tools.ForceRemoveVehiclesByCount(20);

            Vehicle veh = World.CreateVehicle(model, pos, heading);
            // On a single retry, if IsValidSpawnedEntity rejects the first result, the count-10
            // removal runs and creation is tried again. The second result is only null-checked
            // below.
            if (!Tools.IsValidSpawnedEntity(veh))
            {
                Tools.ForceRemoveVehiclesByCount(10);
                veh = World.CreateVehicle(model, pos, heading);
            }
            // The model is released right after creation on both the success and the null path.
            model.MarkAsNoLongerNeeded();

            if (veh == null)
            {
                Tools.LogError("error, can't spawn veh");
                return null;
            }

            SetNumberPlate(veh, number);
            // The vehicle joins Tools' player despawn track list before that list is checked.
            Tools.AddPlayerVehToDespawnTrackList(veh);
            Tools.CheckPlayerVehDespawnTrackList();
            model.MarkAsNoLongerNeeded();

            HelperFX.CreatePTFX("scr_rcbarry1", "scr_alien_disintegrate", veh, Vector3.Zero, Vector3.Zero, 1f, -1);
            return veh;
        }

        /// <summary>
        /// Takes the position offset units along the player's forward vector, and a heading equal
        /// to the player's heading plus additionalHeading. Example: a player at (0,0,0) with
        /// heading 0 and forward vector (0,1,0), using the defaults, gives pos (0,5,0) and heading
        /// 90, so the vehicle sits side-on to the player. A heading of 300 becomes 390 and is
        /// passed on unchanged.
        /// </summary>
        public static Vehicle SpawnVehForward(VehicleHash hash, string number = "", float offset = 5f, float additionalHeading = 90f)
        {
            Ped player = Game.Player.Character;
            float heading = player.Heading;
            Vector3 pos = player.Position + player.ForwardVector * offset;
            return SpawnVehWithCoords(hash, pos, number, heading + additionalHeading);
        }

        /// <summary>
        /// Picks one hash uniformly. hashes must hold at least one entry, or index 0 does not
        /// exist.
        /// </summary>
        public static void SpawnRandomVehForward(List<VehicleHash> hashes, string number)
        {
            int index = Tools.rnd.Next(hashes.Count);
            SpawnVehForward(hashes[index], number, 5f, 90f);
        }

        /// <summary>
        /// Next(0, Length) excludes the upper bound, so each of the seven entries is equally
        /// likely.
        /// </summary>
        public static string GetFunString()
        {
            string[] strings = new string[] { "#fix it", ">3", "HL3 here", "no COVID", "Sad Cat", "BitsPower", "TOP SUB" };
            int index = Tools.rnd.Next(0, strings.Length);
            return strings[index];
        }

        /// <summary>
        /// Ignores a null vehicle. A null, empty or whitespace name is replaced by a random
        /// GetFunString entry.
        /// </summary>
        public static void SetNumberPlate(Vehicle veh, string name)
        {
            if (veh == null)
                return;

            if (!string.IsNullOrWhiteSpace(name))
            {
                veh.Mods.LicensePlate = name;
                return;
            }
            veh.Mods.LicensePlate = GetFunString();
        }

        /// <summary>
        /// Returns a random nearby vehicle that is neither the player's last vehicle nor
        /// persistent. Draws are independent, so a rejected vehicle can be drawn again, and after
        /// 20 draws with no accepted vehicle the method returns null, even if a suitable vehicle is
        /// in range.
        /// </summary>
        public static Vehicle GetRandomVeh(float range)
        {
            Ped player = Game.Player.Character;
            Vehicle[] nearby = World.GetNearbyVehicles(player.Position, range, Array.Empty<Model>());
            int tries = 20;
            do
            {
                // Array covariance lets the Vehicle[] pass as Entity[], and the as cast turns the
                // picked entity back into a Vehicle.
                Entity[] entities = nearby;
                Vehicle veh = HelperEntities.GetRandomObj(entities) as Vehicle;
                if (veh != null && veh != player.LastVehicle && !veh.IsPersistent)
                    return veh;
                tries--;
            } while (tries > 0);
            return null;
        }

        /// <summary>
        /// Nothing is added to vehicles when the model fails to load or creation yields null.
        /// </summary>
        public static void CreateVehGeddon(List<VehicleHash> vehicleHashes, List<Vehicle> vehicles)
        {
            int index = Tools.rnd.Next(vehicleHashes.Count);
            Model model = new Model(vehicleHashes[index]);
            if (!model.Request(1000))
            {
                Tools.LogError("error, can't load model");
                return;
            }

            Ped player = Game.Player.Character;
            Vector3 myPos = player.Position;
            Tools.DebugLog(string.Format("myPos {0}", myPos));
            Tools.DebugLog(string.Format("ped.Velocity {0}", player.Velocity));

            // The radius is uniform in [5, 35) and the angle in [0, 360). The point on that circle
            // is raised 65 units above the player.
            float radius = 5f + (float)Tools.rnd.NextDouble() * 30f;
            Tools.DebugLog(string.Format("radius {0}", radius));
            float angle = (float)Tools.rnd.NextDouble() * 360f;
            Tools.DebugLog(string.Format("angle {0}", angle));

            Vector3 pos = HelperCoords.PointOnCircle(myPos, radius, angle) + new Vector3(0f, 0f, 65f);
            Tools.DebugLog(string.Format("pos {0}", pos));

            // With an 80% chance, the spawn point leads the player by the player's velocity times
            // a factor in [0.55, 4.05). Example: velocity (10,0,0) with a draw of 0.5 gives a
            // factor of 2.3 and an offset of (23,0,0).
            Vector3 velocityPredict;
            if (Tools.rnd.NextDouble() < 0.8)
                velocityPredict = player.Velocity * (0.55f + 3.5f * (float)Tools.rnd.NextDouble());
            else
                velocityPredict = Vector3.Zero;
            Tools.DebugLog(string.Format("velocityPredict {0}", velocityPredict));

            if (!Tools.IsCanSpawnVeh())
                Tools.ForceRemoveVehiclesByCount(20);

            // Uses the same room check and single retry as SpawnVehWithCoords. Heading 0 here is
            // replaced by a random heading below.
            Vehicle veh = World.CreateVehicle(model, pos + velocityPredict, 0f);
            if (!Tools.IsValidSpawnedEntity(veh))
            {
                Tools.ForceRemoveVehiclesByCount(10);
                veh = World.CreateVehicle(model, pos + velocityPredict, 0f);
            }
            model.MarkAsNoLongerNeeded();

            if (veh == null)
            {
                Tools.LogError("error, can't spawn veh");
                return;
            }

            // The vehicle goes to the long despawn track list rather than the player list. It also
            // gets a random plate and heading, is unfrozen, and gets LodDistance 20000.
            Tools.AddVehToLongDespawnTrackList(veh);
            SetNumberPlate(veh, "");
            veh.Heading = (float)Tools.rnd.NextDouble() * 360f;
            veh.IsPositionFrozen = false;
            veh.LodDistance = 20000;
            vehicles.Add(veh);

            // way is uniform in [-15, 15) and goes on either X or Y with even odds, with -40 on Z.
            // Example: way 6 on the X branch gives force (6, 0, -40), applied at offset zero with
            // MaxForceRot.
            float way = -15f + (float)Tools.rnd.NextDouble() * 30f;
            Tools.DebugLog(string.Format("way {0}", way));
            Vector3 force;
            if (Tools.rnd.NextDouble() > 0.5)
                force = new Vector3(way, 0f, -40f);
            else
                force = new Vector3(0f, way, -40f);
            veh.ApplyForce(force, Vector3.Zero, ForceType.MaxForceRot);
        }

        /// <summary>
        /// Skips vehicles at speed 0.55 or below. For the rest, a 1.4-unit downward ray against the
        /// map, ignoring the vehicle itself, picks the case. Being in water wins first. If the ray
        /// hits no ground, a different effect plays. If it hits ground, the hit point gets a decal,
        /// an explosion with radius 0 and camera shake 0.007, and a frontend sound. The effects
        /// repeat on each call while the speed stays high, and the list must not change during the
        /// foreach.
        /// </summary>
        public static void FallingCalcVehGeddon(List<Vehicle> vehicles)
        {
            foreach (Vehicle veh in vehicles)
            {
                if (veh.Speed <= 0.55f)
                    continue;

                RaycastResult hit = World.Raycast(veh.Position, new Vector3(0f, 0f, -1f), 1.4f, IntersectFlags.Map, veh);
                if (veh.IsInWater)
                {
                    HelperFX.CreatePTFX("scr_oddjobtraffickingair", "scr_ojdg4_water_exp", veh, Vector3.Zero, Vector3.Zero, 0.8f, -1);
                }
                else if (!hit.DidHit)
                {
                    HelperFX.CreatePTFX("scr_agencyheistb", "scr_ojscr_agency3b_heli_expldg4_water_exp", veh, Vector3.Zero, Vector3.Zero, 0.8f, -1);
                }
                else
                {
                    Vector3 hitPos = hit.HitPosition;
                    Function.Call(Hash.ADD_DECAL, 5000, hitPos.X, hitPos.Y, hitPos.Z, 0, 0, -1, 0, 1, 0, 3f, 3f, 0.1f, 0.3f, 0.6f, 0.5f, -1f, 0, 0, 0);
                    World.AddExplosion(hit.HitPosition, (ExplosionType)14, 0f, 0.007f, null, true, false);
                    // The sound id returned by PlaySoundFrontend is released as soon as the call
                    // returns.
                    Audio.ReleaseSound(Audio.PlaySoundFrontend("FBI_05_SOUNDS", "Crate_Land"));
                }
            }
        }

        /// <summary>
        /// Ignores a null vehicle. Otherwise each door is made unbreakable and closed with the
        /// instant flag false, and then the lock status is set to Locked.
        /// </summary>
        public static void LockDoors(Vehicle veh)
        {
            if (veh == null)
                return;

            foreach (VehicleDoor door in veh.Doors)
            {
                door.CanBeBroken = false;
                door.Close(false);
            }
            veh.LockStatus = VehicleLockStatus.Locked;
        }

        /// <summary>
        /// Ten wheel bone names, listed in pairs.
        /// </summary>
        public static string[] WheelBones = new string[] { "wheel_lr", "wheel_rr", "wheel_lf", "wheel_rf", "wheel_lm1", "wheel_rm1", "wheel_lm2", "wheel_rm2", "wheel_lm3", "wheel_rm3" };

        /// <summary>
        /// These lists are filled by Init and stay empty until it runs. The properties are
        /// get-only, but the lists they return can still be changed.
        /// </summary>
        public static List<VehicleHash> Bikes { get; } = new List<VehicleHash>();
        public static List<VehicleHash> Boats { get; } = new List<VehicleHash>();
        public static List<VehicleHash> Cars { get; } = new List<VehicleHash>();
        public static List<VehicleHash> Airs { get; } = new List<VehicleHash>();

        /// <summary>
        /// Init skips these hashes and IsOnlineVeh returns true for them. The lookup matches by
        /// value, so the order and grouping of entries do not matter.
        /// </summary>
        private static readonly VehicleHash[] excludedOnlineVeh = new VehicleHash[]
        {
            (VehicleHash)295054921u,
            (VehicleHash)447548909u,
            (VehicleHash)1036591958u,
            (VehicleHash)1043222410u,
            (VehicleHash)1181327175u,
            (VehicleHash)1229411063u,
            (VehicleHash)1489874736u,
            (VehicleHash)1565978651u,
            (VehicleHash)1593933419u,
            (VehicleHash)1692272545u,
            (VehicleHash)2176659152u,
            (VehicleHash)2310691317u,
            (VehicleHash)2531412055u,
            (VehicleHash)2594093022u,
            (VehicleHash)2771347558u,
            (VehicleHash)2908775872u,
            (VehicleHash)3287439187u,
            (VehicleHash)3319621991u,
            (VehicleHash)3545667823u,
            (VehicleHash)3568198617u,
            (VehicleHash)3902291871u,
            (VehicleHash)3929093893u,
            (VehicleHash)4252008158u,
            (VehicleHash)4262088844u,

            (VehicleHash)86520421u,
            (VehicleHash)390201602u,
            (VehicleHash)627535535u,
            (VehicleHash)741090084u,
            (VehicleHash)822018448u,
            (VehicleHash)884483972u,
            (VehicleHash)1086534307u,
            (VehicleHash)1491277511u,
            (VehicleHash)1790834270u,
            (VehicleHash)1873600305u,
            (VehicleHash)2035069708u,
            (VehicleHash)2069146067u,
            (VehicleHash)2179174271u,
            (VehicleHash)2452219115u,
            (VehicleHash)2482017624u,
            (VehicleHash)2688780135u,
            (VehicleHash)2771538552u,
            (VehicleHash)2890830793u,
            (VehicleHash)2920466844u,
            (VehicleHash)3005788552u,
            (VehicleHash)3285698347u,
            (VehicleHash)3537231886u,
            (VehicleHash)3676349299u,
            (VehicleHash)3685342204u,
            (VehicleHash)3724934023u,
            (VehicleHash)3889340782u,
            (VehicleHash)4039289119u,
            (VehicleHash)4055125828u,
            (VehicleHash)4267640610u,

            (VehicleHash)1861786828u,
            (VehicleHash)3314393930u,
            (VehicleHash)4018222598u,

            (VehicleHash)15219735u,
            (VehicleHash)16646064u,
            (VehicleHash)67753863u,
            (VehicleHash)83136452u,
            (VehicleHash)101905590u,
            (VehicleHash)159274291u,
            (VehicleHash)177270108u,
            (VehicleHash)196747873u,
            (VehicleHash)219613597u,
            (VehicleHash)223240013u,
            (VehicleHash)223258115u,
            (VehicleHash)272929391u,
            (VehicleHash)310284501u,
            (VehicleHash)321186144u,
            (VehicleHash)340154634u,
            (VehicleHash)345756458u,
            (VehicleHash)373261600u,
            (VehicleHash)387748548u,
            (VehicleHash)394110044u,
            (VehicleHash)408825843u,
            (VehicleHash)409049982u,
            (VehicleHash)433954513u,
            (VehicleHash)444994115u,
            (VehicleHash)482197771u,
            (VehicleHash)500482303u,
            (VehicleHash)540101442u,
            (VehicleHash)562680400u,
            (VehicleHash)600450546u,
            (VehicleHash)628003514u,
            (VehicleHash)661493923u,
            (VehicleHash)668439077u,
            (VehicleHash)679453769u,
            (VehicleHash)682434785u,
            (VehicleHash)683047626u,
            (VehicleHash)686471183u,
            (VehicleHash)719660200u,
            (VehicleHash)722226637u,
            (VehicleHash)740289177u,
            (VehicleHash)819197656u,
            (VehicleHash)838982985u,
            (VehicleHash)840387324u,
            (VehicleHash)867799010u,
            (VehicleHash)872704284u,
            (VehicleHash)886810209u,
            (VehicleHash)903794909u,
            (VehicleHash)917809321u,
            (VehicleHash)931280609u,
            (VehicleHash)941494461u,
            (VehicleHash)960812448u,
            (VehicleHash)987469656u,
            (VehicleHash)989294410u,
            (VehicleHash)1009171724u,
            (VehicleHash)1026149675u,
            (VehicleHash)1031562256u,
            (VehicleHash)1034187331u,
            (VehicleHash)1044193113u,
            (VehicleHash)1046206681u,
            (VehicleHash)1074745671u,
            (VehicleHash)1093792632u,
            (VehicleHash)1104234922u,
            (VehicleHash)1107404867u,
            (VehicleHash)1115909093u,
            (VehicleHash)1118611807u,
            (VehicleHash)1119641113u,
            (VehicleHash)1180875963u,
            (VehicleHash)1181339704u,
            (VehicleHash)1234311532u,
            (VehicleHash)1239571361u,
            (VehicleHash)1254014755u,
            (VehicleHash)1279262537u,
            (VehicleHash)1284356689u,
            (VehicleHash)1323778901u,
            (VehicleHash)1352136073u,
            (VehicleHash)1356124575u,
            (VehicleHash)1392481335u,
            (VehicleHash)1416466158u,
            (VehicleHash)1429622905u,
            (VehicleHash)1455990255u,
            (VehicleHash)1456336509u,
            (VehicleHash)1456744817u,
            (VehicleHash)1483171323u,
            (VehicleHash)1492612435u,
            (VehicleHash)1504306544u,
            (VehicleHash)1537277726u,
            (VehicleHash)1542143200u,
            (VehicleHash)1549126457u,
            (VehicleHash)1561920505u,
            (VehicleHash)1591739866u,
            (VehicleHash)1617472902u,
            (VehicleHash)1637620610u,
            (VehicleHash)1644055914u,
            (VehicleHash)1653666139u,
            (VehicleHash)1693751655u,
            (VehicleHash)1717532765u,
            (VehicleHash)1721676810u,
            (VehicleHash)1741861769u,
            (VehicleHash)1742022738u,
            (VehicleHash)1802742206u,
            (VehicleHash)1841130506u,
            (VehicleHash)1854776567u,
            (VehicleHash)1862507111u,
            (VehicleHash)1871995513u,
            (VehicleHash)1886268224u,
            (VehicleHash)1887331236u,
            (VehicleHash)1897744184u,
            (VehicleHash)1909189272u,
            (VehicleHash)1909700336u,
            (VehicleHash)1934384720u,
            (VehicleHash)1939284556u,
            (VehicleHash)1945374990u,
            (VehicleHash)2014313426u,
            (VehicleHash)2031587082u,
            (VehicleHash)2038858402u,
            (VehicleHash)2044532910u,
            (VehicleHash)2049897956u,
            (VehicleHash)2067820283u,
            (VehicleHash)2123327359u,
            (VehicleHash)2134119907u,
            (VehicleHash)2139203625u,
            (VehicleHash)2172320429u,
            (VehicleHash)2174267100u,
            (VehicleHash)2191146052u,
            (VehicleHash)2196012677u,
            (VehicleHash)2198276962u,
            (VehicleHash)2215179066u,
            (VehicleHash)2233918197u,
            (VehicleHash)2246633323u,
            (VehicleHash)2252616474u,
            (VehicleHash)2255212070u,
            (VehicleHash)2272483501u,
            (VehicleHash)2306538597u,
            (VehicleHash)2334210311u,
            (VehicleHash)2370166601u,
            (VehicleHash)2370534026u,
            (VehicleHash)2382949506u,
            (VehicleHash)2403970600u,
            (VehicleHash)2445973230u,
            (VehicleHash)2465164804u,
            (VehicleHash)2465530446u,
            (VehicleHash)2484160806u,
            (VehicleHash)2490551588u,
            (VehicleHash)2497353967u,
            (VehicleHash)2536829930u,
            (VehicleHash)2537130571u,
            (VehicleHash)2538945576u,
            (VehicleHash)2550461639u,
            (VehicleHash)2566281822u,
            (VehicleHash)2600885406u,
            (VehicleHash)2601952180u,
            (VehicleHash)2645431192u,
            (VehicleHash)2674840994u,
            (VehicleHash)2728360112u,
            (VehicleHash)2736567667u,
            (VehicleHash)2762269779u,
            (VehicleHash)2765724541u,
            (VehicleHash)2802050217u,
            (VehicleHash)2816263004u,
            (VehicleHash)2859440138u,
            (VehicleHash)2889029532u,
            (VehicleHash)2919906639u,
            (VehicleHash)2936769864u,
            (VehicleHash)2945871676u,
            (VehicleHash)3001042683u,
            (VehicleHash)3027423925u,
            (VehicleHash)3035832600u,
            (VehicleHash)3040635986u,
            (VehicleHash)3052358707u,
            (VehicleHash)3062131285u,
            (VehicleHash)3084515313u,
            (VehicleHash)3126015148u,
            (VehicleHash)3145241962u,
            (VehicleHash)3147997943u,
            (VehicleHash)3160260734u,
            (VehicleHash)3162245632u,
            (VehicleHash)3168702960u,
            (VehicleHash)3188846534u,
            (VehicleHash)3223586949u,
            (VehicleHash)3296789504u,
            (VehicleHash)3306466016u,
            (VehicleHash)3308022675u,
            (VehicleHash)3312836369u,
            (VehicleHash)3353694737u,
            (VehicleHash)3381377750u,
            (VehicleHash)3395457658u,
            (VehicleHash)3412338231u,
            (VehicleHash)3437611258u,
            (VehicleHash)3456868130u,
            (VehicleHash)3460613305u,
            (VehicleHash)3467805257u,
            (VehicleHash)3493417227u,
            (VehicleHash)3517794615u,
            (VehicleHash)3525819835u,
            (VehicleHash)3539435063u,
            (VehicleHash)3579220348u,
            (VehicleHash)3602674979u,
            (VehicleHash)3606777648u,
            (VehicleHash)3612858749u,
            (VehicleHash)3620039993u,
            (VehicleHash)3630826055u,
            (VehicleHash)3631668194u,
            (VehicleHash)3656405053u,
            (VehicleHash)3663644634u,
            (VehicleHash)3715219435u,
            (VehicleHash)3787471536u,
            (VehicleHash)3812247419u,
            (VehicleHash)3847255899u,
            (VehicleHash)3874056184u,
            (VehicleHash)3884762073u,
            (VehicleHash)3903371924u,
            (VehicleHash)3918533058u,
            (VehicleHash)3932816511u,
            (VehicleHash)3963499524u,
            (VehicleHash)3970348707u,
            (VehicleHash)3981782132u,
            (VehicleHash)3982671785u,
            (VehicleHash)4008920556u,
            (VehicleHash)4080061290u,
            (VehicleHash)4081974053u,
            (VehicleHash)4084658662u,
            (VehicleHash)4086055493u,
            (VehicleHash)4173521127u,
            (VehicleHash)4192631813u,
            (VehicleHash)4240635011u,
            (VehicleHash)4245851645u,
            (VehicleHash)4262731174u,
        };
    }
}
