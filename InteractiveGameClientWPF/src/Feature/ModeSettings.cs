/*
 * Plain settings groups with built-in defaults for a mode-based game: the target point's text
 * scale and circle color, the stats block labels and visibility, the stay-in-zone timer and texts,
 * and the goal count, timer and texts. Every value is a public field rather than a property.
 */
using System.Drawing;

namespace InteractiveGameClientWPF.Feature
{
    public class ModeSettings_PointGeneral
    {
        public float textScale = 1f;
        /// <summary>
        /// Held as a 32-bit ARGB integer from System.Drawing so the color fits in a plain int
        /// field.
        /// </summary>
        public int targetCircleColor = Color.Yellow.ToArgb();
    }

    public class ModeSettings_Stats
    {
        public bool showGoal = true;
        public bool showWin = true;
        public bool showLose = true;
        public bool showTotal = true;
        public string textGoal = "GOAL";
        public string textWin = "WIN";
        public string textLose = "LOSE";
        public string textTotal = "TOTAL";
        public float blockPosY = 0.05f;
    }

    public class ModeSettings_Zone
    {
        public float stayInZoneTimerInSec = 10f;
        public string textStayInZone = "Stay in the zone";
        public string textWinner = "Winner Winner Chicken Dinner";
        public float blockPosY = 0.5f;
    }

    public class ModeSettings_Goal
    {
        public int goalCount = 5;
        public float goToTargetTimerInSec = 180f;
        public string textSpeedTooLow = "Speed too low, explode";
        public string textGoToTarget = "Get to the target in <time>";
        public float blockPosY = 0.9f;
    }
}
