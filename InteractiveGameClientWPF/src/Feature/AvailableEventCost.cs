/*
 * Fixed tables of allowed event costs in four ascending tiers, plus a maximum cost and two test
 * costs. Each tier property builds a new array on every get, so a caller can modify the returned
 * array without affecting later reads. The tiers do not overlap: low runs 10–99, average 100–490,
 * high 500–2900 and uber 2999–9999.
 */
namespace InteractiveGameClientWPF.Feature
{
    public class AvailableEventCost
    {
        public static int[] LowCosts
        {
            get
            {
                return new int[]
                {
                    10,15,20,25,30,35,40,45,50, 55,60,65,70,75,80,85,90,95,99,
                };
            }
        }

        public static int[] AverageCosts
        {
            get
            {
                return new int[] {
                    100,110,120,125,130,140,150,160,170,175,
                    180,190,200,210,220,225,230,240,250,260,
                    270,275,280,290,300,310,320,325,330,340,
                    350,360,370,375,380,390,400,410,420,425,
                    430,440,450,460,470,475,480,490};
            }
        }

        public static int[] HighCosts
        {
            get
            {
                return new int[]
                {
                     500, 525, 550, 575,
                    600, 625, 650, 666, 675, 700, 725, 750, 775, 777,
                    800, 825, 850, 875,
                    900, 925, 950, 975, 1000,
                    1100, 1200, 1250, 1300, 1400, 1500, 1600, 1700, 1750, 1800, 1900,
                    2000, 2100, 2200, 2250, 2300, 2400, 2500, 2600, 2700,
                    2750, 2800, 2900
                };
            }
        }

        public static int[] UberCosts
        {
            get
            {
                // Alternates a value one below each 500 step with the step itself (2999, 3000,
                // 3499, 3500 …). It ends at 9999, which equals MaxCost.
                return new int[] { 2999, 3000, 3499, 3500, 3999, 4000, 4499, 4500, 4999, 5000, 5499, 5500, 5999, 6000, 6499, 6500, 6999, 7000, 7499, 7500, 7999, 8000, 8499, 8500, 8999, 9000, 9499, 9500, 9999 };
            }
        }

        /// <summary>
        /// A writable static field rather than a const. Its value matches the last uber cost.
        /// </summary>
        public static int MaxCost = 9999;

        public static int TestCostForTestExtension = 1;
        public static int TestCostForMainExtension = 33;
    }
}
