/*
 * Holds uint-backed enums that give names to fixed numeric values for peds, vehicles and weapons.
 * Being uint, they can hold values above int.MaxValue, such as 4242698434, which an int enum could
 * not store. Callers cast members to the numeric type they need, much as MeteorsFX casts a raw
 * uint to PedHash.
 */
namespace InteractiveGTA5
{
    public static class HashExtention
    {
        /// <summary>
        /// Two pairs of members share a value: ClubHouseBar01 and ClubhouseBar01 are both
        /// 3287737221, and Corpse02 and Corpse02UFY are both 228356856. C# allows this, but
        /// Enum.ToString or GetName for such a value may return either name, so code should compare
        /// values rather than names.
        /// </summary>
        public enum FixedPedHash : uint
        {
            Agatha = 1855569864u,
            Avery = 3088269167u,
            Avon = 4242698434u,
            Brucie2 = 3893268832u,
            LesterCrest2 = 1849883942u,
            MrsR = 2642001958u,
            SachaYetarianMechanic = 1476581877u,
            TaoCheng2 = 1506159504u,
            TaosTranslator2 = 3828553631u,
            Thornton = 2482949079u,
            TomCasino = 55858852u,
            Vincent = 736659122u,
            AgathaCutscene = 756308504u,
            AlanJeromeCutscene = 1925887591u,
            AveryCutscene = 1427949869u,
            AvonCutscene = 406009421u,
            BogdanCutscene = 1594283837u,
            Brucie2Cutscene = 3361779221u,
            BryonyCutscene = 2006035933u,
            LesterCrest2Cutscene = 191074589u,
            TaoCheng2Cutscene = 650034742u,
            TaosTranslator2Cutscene = 3017289007u,
            ThorntonCutscene = 4086880849u,
            TomCasinoCutscene = 3488666811u,
            VincentCutscene = 520636071u,
            AvonGoon = 2618542997u,
            BethFemaleYoung01 = 2503965067u,
            BogdanGoon = 1297520375u,
            BlaneMaleMiddleAge = 2543361176u,
            CalebMaleYoung = 4150317356u,
            CarolFemaleOld = 1415150394u,
            CasinoCashFemaleMiddleAge01 = 3138220789u,
            CasinoShopFemaleMiddleAge01 = 338154536u,
            ClubHouseBar01 = 3287737221u,
            Corpse01 = 773063444u,
            Corpse01UMY = 2495782975u,
            Corpse02 = 228356856u,
            CroupThiefMaleYoung01 = 2145640135u,
            CurtisMaleMiddleAge = 4161104501u,
            DeanMaleOld = 4188740747u,
            DebbieFemaleMiddleAge01 = 223828550u,
            EileenFemaleOld = 2630685688u,
            GabrielMaleYoung = 1278330017u,
            HeadTargets = 1173958009u,
            Juggernaut01M = 2431602996u,
            LaurenFemaleYoung = 967594628u,
            SlodHuman = 1057201338u,
            SlodLargeQuadped = 2238511874u,
            SlodSmallQuadped = 762327283u,
            TaylorFemaleYoung = 450271392u,
            UshiMaleYoung = 4218162071u,
            VinceMaleMiddleAge = 2526968950u,
            BennyMech01F = 2139205821u,
            Casino01SFY = 3163733717u,
            Casino01SMY = 337826907u,
            CasRN01GMM = 1020431539u,
            GenCasPat01AFY = 2434503858u,
            GenCasPat01AMY = 2600762591u,
            MLCrisis01AMM = 1561088805u,
            SmartCasPat01AFY = 279228114u,
            SmartCasPat01AMY = 553826858u,
            WestSec01SMY = 2719478597u,
            Yoga01AMY = 2869588309u,
            ClubhouseBar01 = 3287737221u,
            Corpse02UFY = 228356856u,
        }
        /// <summary>
        /// Listed in the same uint form, so a member can be cast straight to its numeric value.
        /// </summary>
        public enum FixedVehicleHash : uint
        {
            Apc = 562680400u,
            DeathBike = 4267640610u,
            DeathBike2 = 2482017624u,
            DeathBike3 = 2920466844u,
            RE7B = 3062131285u,
            UtilliTruck = 516990260u,
            UtilliTruck2 = 887537515u,
            UtilliTruck3 = 2132890591u,
        }
        /// <summary>
        /// Members are plain uint constants; the trailing text on two of them is only a display
        /// spelling and does not change the value.
        /// </summary>
        public enum FixedWeaponHash : uint
        {
            PistolMk2 = 3219281620u,
            RevolverMk2 = 3415619887u,
            DoubleActionRevolver = 2548703416u,
            UpNAtomizer = 2939590305u,//Up-n-Atomizer
            SMGMk2 = 2024373456u,
            AssaultrifleMk2 = 961495388u,
            CarbineRifleMk2 = 4208062921u,
            CombatMGMk2 = 3686625920u,
            UnholyHellbringer = 1198256469u,//Unholy Hellbringer
            PumpShotgunMk2 = 1432025498u,
            HeavySniperMk2 = 177293209u,
            Widowmaker = 3056410471u,
            SNSPistolMk2 = 2285322324u,
            SpecialCarbineMk2 = 2526821735u,
            BullpupRifleMk2 = 2228681469u,
            MarksmanRifleMk2 = 1785463520u,
        }
    }
}
