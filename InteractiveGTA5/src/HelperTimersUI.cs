/*
 * Shows the remaining time of active duration events as help text, splitting long lists into pages
 * that rotate. DrawUI is called per frame with the elapsed seconds. It rebuilds the pages through
 * GetTimerBlocks, re-shows the current page every half second and moves to the next page every
 * five seconds, wrapping to the first once the index runs past the end. Titles and units come from
 * HelperNotify's translation table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GTA;
using GTA.UI;
using InteractiveGTA5.Events;

namespace InteractiveGTA5
{
    public class HelperTimersUI
    {
        private readonly HelperNotify helperNotify;
        private float updateTimer;
        private int showingBlockIndex;
        private float nextBlockTimer;

        private const int NEXT_BLOCK_TIMER = 5;
        private const int MAX_LENGTH = 165;

        public HelperTimersUI(HelperNotify helperNotify)
        {
            this.helperNotify = helperNotify;
        }

        public void DrawUI(string lang, ICollection<IDuration> durationEvents, float dt)
        {
            var title = helperNotify.translation.GetTrans("mod_trigger_event", lang);
            var blocks = GetTimerBlocks(title, lang, durationEvents);

            if (blocks.Count > 0)
            {
                // Wraps to the first page when advancing has run past the end or the number of
                // pages has shrunk.
                if (showingBlockIndex >= blocks.Count)
                {
                    showingBlockIndex = 0;
                    nextBlockTimer = NEXT_BLOCK_TIMER;
                }
                
                // updateTimer starts at zero, so the first page appears only once it drops below
                // zero, on the second call with a positive dt.
                if (updateTimer < 0)
                {
                    Screen.ClearHelpText();
                    Screen.ShowHelpText(blocks[showingBlockIndex].ToString(), 1000, false, false);
                    updateTimer = 0.5f;
                }

                updateTimer -= dt;
                nextBlockTimer -= dt;
                if (nextBlockTimer < 0)
                {
                    showingBlockIndex++;
                    nextBlockTimer = NEXT_BLOCK_TIMER;
                }
            }

        }

        private List<StringBuilder> GetTimerBlocks(string title, string lang, ICollection<IDuration> durationEvents)
        {
            var sb = new StringBuilder();
            var count = 0;

            var blocks = new List<StringBuilder>();

            foreach (var durationEvent in durationEvents)
            {
                // Events with no time left are skipped and not counted.
                if (durationEvent.DurationInSec <= 0) 
                    continue;

                count++;

                var title2 = helperNotify.translation.GetTrans(@"mod_title_" + durationEvent.Id, lang);
                var sec = helperNotify.translation.GetTrans("mod_title_sec", lang);
                var dur = Math.Round(durationEvent.DurationInSec);
                string msg = $@"{title2} {dur} {sec}" + "\n";

                // A line that would reach MAX_LENGTH starts a new page. The header is prepended
                // afterwards, so a page can run past MAX_LENGTH by the header's length.
                if (sb.Length + msg.Length < MAX_LENGTH)
                {
                    sb.Append(msg);
                }
                else
                {
                    blocks.Add(sb);
                    sb = new StringBuilder();
                    sb.Append(msg);
                }
            }

            if (sb.Length > 0)
            {
                blocks.Add(sb);
            }

            // Every page gets the same header, carrying the total count of events across all
            // pages, e.g. "Title (3):".
            var titleMessage = $@"{title} ({count}):"+ "\n";

            foreach (var timersBlock in blocks)
            {
                timersBlock.Insert(0, titleMessage);
            }

            return blocks;
        }
    }

}
