/*
 * Sorts every VehicleHash value into bike, boat, car and air lists, skipping those whose hash
 * appears in the exclusion table. It also spawns vehicles on the road ahead of the player, giving
 * them a random heading, a plate and protective flags. The lists are static and empty until Init
 * runs, so Init must be called before they are read. Spawning reads the container spawner and
 * settings service from ServiceProvider, so both must be registered first.
 */
using System;
using GTA;
using GTA.Math;
using GardaTec.Services;
using ModHelper.Interfaces;
using System.Collections.Generic;
using System.Linq;
using GardaTec.Data;

namespace GardaTec.Tools
{
    internal static class HelperVehicles
    {
        public static List<VehicleHash> Bikes { get; } = new List<VehicleHash>();
        public static List<VehicleHash> Boats { get; } = new List<VehicleHash>();
        public static List<VehicleHash> Cars { get; } = new List<VehicleHash>();
        public static List<VehicleHash> Airs { get; } = new List<VehicleHash>();

        /// <summary>
        /// A fixed list; Init neither fills nor filters it.
        /// </summary>
        public static List<VehicleHash> Industrial { get; } = new List<VehicleHash>
        {
            VehicleHash.Airbus,
            VehicleHash.Airtug,
            VehicleHash.Brickade,
            VehicleHash.Bulldozer,
            VehicleHash.Bus,
            VehicleHash.Caddy,
            VehicleHash.Caddy2,
            VehicleHash.Coach,
            VehicleHash.Forklift,
            VehicleHash.Mower,
            VehicleHash.RentalBus,
            VehicleHash.Ripley,
            VehicleHash.TourBus,
            VehicleHash.Tractor,
            VehicleHash.Tractor2,
            VehicleHash.Tractor3,
            VehicleHash.Trash,
            VehicleHash.Trash2,
            VehicleHash.UtilityTruck,
            VehicleHash.UtilityTruck2,
            VehicleHash.UtilityTruck3
        };

        // Model hashes of vehicles that are available online only
        private static readonly uint[] excludedOnlineVeh =
        {
            295054921, 447548909, 1036591958, 1043222410, 1181327175, 1229411063, 1489874736, 1565978651,
            1593933419, 1692272545, 2176659152, 2310691317, 2531412055, 2594093022, 2771347558, 2908775872,
            3287439187, 3319621991, 3545667823, 3568198617, 3902291871, 3929093893, 4252008158, 4262088844,
            86520421, 390201602, 627535535, 741090084, 822018448, 884483972, 1086534307, 1491277511,
            1790834270, 1873600305, 2035069708, 2069146067, 2179174271, 2452219115, 2482017624, 2688780135,
            2771538552, 2890830793, 2920466844, 3005788552, 3285698347, 3537231886, 3676349299, 3685342204,
            3724934023, 3889340782, 4039289119, 4055125828, 4267640610,
            1861786828, 3314393930, 4018222598,
            15219735, 16646064, 67753863, 83136452, 101905590, 159274291, 177270108, 196747873,
            219613597, 223240013, 223258115, 272929391, 310284501, 321186144, 340154634, 345756458,
            373261600, 387748548, 394110044, 408825843, 409049982, 433954513, 444994115, 482197771,
            500482303, 540101442, 562680400, 600450546, 628003514, 661493923, 668439077, 679453769,
            682434785, 683047626, 686471183, 719660200, 722226637, 740289177, 819197656, 838982985,
            840387324, 867799010, 872704284, 886810209, 903794909, 917809321, 931280609, 941494461,
            960812448, 987469656, 989294410, 1009171724, 1026149675, 1031562256, 1034187331, 1044193113,
            1046206681, 1074745671, 1093792632, 1104234922, 1107404867, 1115909093, 1118611807, 1119641113,
            1180875963, 1181339704, 1234311532, 1239571361, 1254014755, 1279262537, 1284356689, 1323778901,
            1352136073, 1356124575, 1392481335, 1416466158, 1429622905, 1455990255, 1456336509, 1456744817,
            1483171323, 1492612435, 1504306544, 1537277726, 1542143200, 1549126457, 1561920505, 1591739866,
            1617472902, 1637620610, 1644055914, 1653666139, 1693751655, 1717532765, 1721676810, 1741861769,
            1742022738, 1802742206, 1841130506, 1854776567, 1862507111, 1871995513, 1886268224, 1887331236,
            1897744184, 1909189272, 1909700336, 1934384720, 1939284556, 1945374990, 2014313426, 2031587082,
            2038858402, 2044532910, 2049897956, 2067820283, 2123327359, 2134119907, 2139203625, 2172320429,
            2174267100, 2191146052, 2196012677, 2198276962, 2215179066, 2233918197, 2246633323, 2252616474,
            2255212070, 2272483501, 2306538597, 2334210311, 2370166601, 2370534026, 2382949506, 2403970600,
            2445973230, 2465164804, 2465530446, 2484160806, 2490551588, 2497353967, 2536829930, 2537130571,
            2538945576, 2550461639, 2566281822, 2600885406, 2601952180, 2645431192, 2674840994, 2728360112,
            2736567667, 2762269779, 2765724541, 2802050217, 2816263004, 2859440138, 2889029532, 2919906639,
            2936769864, 2945871676, 3001042683, 3027423925, 3035832600, 3040635986, 3052358707, 3062131285,
            3084515313, 3126015148, 3145241962, 3147997943, 3160260734, 3162245632, 3168702960, 3188846534,
            3223586949, 3296789504, 3306466016, 3308022675, 3312836369, 3353694737, 3381377750, 3395457658,
            3412338231, 3437611258, 3456868130, 3460613305, 3467805257, 3493417227, 3517794615, 3525819835,
            3539435063, 3579220348, 3602674979, 3606777648, 3612858749, 3620039993, 3630826055, 3631668194,
            3656405053, 3663644634, 3715219435, 3787471536, 3812247419, 3847255899, 3874056184, 3884762073,
            3903371924, 3918533058, 3932816511, 3963499524, 3970348707, 3981782132, 3982671785, 4008920556,
            4080061290, 4081974053, 4084658662, 4086055493, 4173521127, 4192631813, 4240635011, 4245851645,
            4262731174
        };

        /// <summary>
        /// The enum value is cast to uint so it can be compared against the raw hash table by a
        /// linear search.
        /// </summary>
        public static bool IsOnlineVeh(VehicleHash veh)
        {
            return excludedOnlineVeh.Contains((uint) veh);
        }

        /// <summary>
        /// Each model lands in at most one list. It goes into the first of bike, boat, car or air
        /// that it matches, and models matching none are not added.
        /// </summary>
        public static void Init()
        {
            void InitVeh(VehicleHash veh)
            {
                if (IsOnlineVeh(veh))
                {
                    return;
                }
                
                var model = new Model(veh);

                // The Contains checks stop duplicate entries when several enum names share one
                // value, or when Init runs more than once.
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

            // Enum.GetValues yields every defined constant, including aliases that share a value.
            foreach (var veh in Enum.GetValues(typeof(VehicleHash)))
            {
                InitVeh((VehicleHash) veh);
            }
        }

        public static bool IsAirsVehicle(Vehicle veh)
        {
            return IsAirsVehicle(veh.Model);
        }

        /// <summary>
        /// Helicopters and planes share the single air category.
        /// </summary>
        public static bool IsAirsVehicle(Model model)
        {
            return model.IsHelicopter || model.IsPlane;
        }

        /// <summary>
        /// The position is worked out from the player's position along the road's normalized
        /// direction, moved by offset and offsetZ. It returns null whenever SpawnVehWithCoords
        /// fails.
        /// </summary>
        public static Vehicle SpawnVehForward(VehicleHash hash, string number = null, float offset = 0f, float offsetZ = 0f, float maxAngle = 0f)
        {
            Ped player = Game.Player.Character;
            Vector3 p = ServiceProvider.inst.containerSpawner.roadWayNormalized;

            var pos = MathHelper.PointOnRoad(player.Position, p, offset, offsetZ);
            return SpawnVehWithCoords(hash, pos, number, maxAngle);
        }

        public static string GetFunString()
        {
            var strings = new[]
            {
                "#fix it", ">3", "HL3 here", "no COVID", "Sad Cat"
            };

            // Next uses an exclusive upper bound, so with five strings the index is 0 to 4.
            var index = MathHelper.rnd.Next(0, strings.Length);

            return strings[index];
        }

        public static void SetNumberPlate(Vehicle veh, string name = null)
        {
            if (veh == null)
            {
                return;
            }

            // A null, empty or whitespace name gets a random string from GetFunString, so a
            // spawned vehicle never keeps an unset custom plate.
            if (string.IsNullOrWhiteSpace(name))
            {
                veh.Mods.LicensePlate = GetFunString();
                return;
            }

            veh.Mods.LicensePlate = name;
        }

        public static Vehicle SpawnVehWithCoords(VehicleHash hash, Vector3 pos, string number, float maxAngle)
        {
            var model = new Model(hash);

            // Waits up to 1000 ms for the model to load, and returns null if it is not ready by
            // then; callers have to handle the null.
            if (!model.Request(1000))
            {
                ServiceProvider.inst.logger.LogError(
                    $"SpawnRandomCar->SpawnVehWithCoords: can't load model {hash}");
                return null;
            }

            var settings = ServiceProvider.inst.settingsService.Settings;

            // A maxAngle of 0 means the spread comes from MaxVehRotInDeg in the settings.
            float a = maxAngle == 0f ? settings.MaxVehRotInDeg : maxAngle;
            float angle = a / 2f;
            // The heading is 180 plus a uniform offset in [-a/2, a/2). Example: a = 30 and
            // NextDouble = 0.25 give 7.5 − 15 = −7.5, so the heading is 172.5.
            float heading = 180f + (float) (MathHelper.rnd.NextDouble() * a - angle);

            Vehicle veh = World.CreateVehicle(model, pos, heading);
            // The model is released right after the vehicle is created, because the created
            // vehicle no longer needs the request.
            model.MarkAsNoLongerNeeded();

            if (veh == null)
            {
                ServiceProvider.inst.logger.LogError(
                    $"SpawnRandomCar->SpawnVehWithCoords: can't spawn veh {hash}");
                return null;
            }

            // Both blimp models have their rotation overridden with 180 on the Y axis, replacing
            // the random heading.
            if (hash == VehicleHash.Blimp || hash == VehicleHash.Blimp2)
            {
                veh.Rotation = new Vector3(0f, 180f, 0f);
            }

            SetNumberPlate(veh, number);

            // Taken together, these flags keep the spawned vehicle from being destroyed, damaged,
            // set on fire or driven.
            veh.IsInvincible = true;
            veh.IsBurnoutForced = false;
            veh.IsBulletProof = true;
            veh.IsUndriveable = true;
            veh.IsExplosionProof = true;
            veh.IsFireProof = true;
            veh.CanBeVisiblyDamaged = false;

            return veh;
        }
    }
}
