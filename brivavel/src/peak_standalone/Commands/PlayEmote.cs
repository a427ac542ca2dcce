/*
 * Plays a named emote animation on the local character by calling PlayEmote on its animations
 * component through Traverse. The first argument is the animation name; the value "random" picks
 * one from a fixed list of eleven names. The method is invoked by name, so the compiler does not
 * check it. The command always returns true.
 */
using System.Collections.Generic;
using peak_standalone.Commands.Base;
using peak_standalone.Commands.Interfaces;
using peak_standalone.Services;
using HarmonyLib;
using ModHelper;
using ModHelper.Loggers;

namespace peak_standalone.Commands
{
    internal class PlayEmote : SyncLocalCommand, IInternalStandaloneCommand
    {
        public string Id => "play_emote";

        public bool Execute(IEnumerable<string> args)
        {
            var reader = ArgsReaderFactory.NewReader(args);
            var emoteName = reader.ReadString("");
            Utils.logger.LogInfo($"try to play emote '{emoteName}'");
            // Only the exact lowercase text "random" is replaced. Any other value, including the
            // empty default, is passed through unchanged.
            if (emoteName == "random")
            {
                emoteName = GetRandomEmote();
                Utils.logger.LogInfo($"random selected '{emoteName}'");
            }

            var animations = Traverse.Create(Character.localCharacter.refs.animations);
            animations.Method("PlayEmote", new object[] { emoteName }).GetValue();

            return true;
        }

        /// <summary>
        /// Returns one of eleven emote clip names, chosen through RandomUtils.
        /// </summary>
        private string GetRandomEmote()
        {
            var emotes = new[]
            {
                "A_Scout_Emote_Salute",
                "A_Scout_Emote_Dance1",
                "A_Scout_Emote_Dance2",
                "A_Scout_Emote_Crashout",
                "A_Scout_Emote_Wave",
                "A_Scout_Emote_CrossedArms",
                "A_Scout_Emote_Shrug",
                "A_Scout_Emote_Flex",
                "A_Scout_Emote_Nono",
                "A_Scout_Emote_Think",
                "A_Scout_Emote_ThumbsUp"
            };
            return RandomUtils.GetRandomItemFromList(emotes);
        }
    }
}
