/*
 * Console command that logs the localized title and second description of the trait named by its
 * first argument, using data from TraitLibrary. LogTrait is public and static, so it can be called
 * without a command instance.
 */
using System.Collections.Generic;
using System.Linq;
using ModHelper.Interfaces;
using ModHelper;
using brivavel.Helper;

namespace brivavel.Command
{
    public class LogTraitData : IConsoleCommand
    {
        public virtual string Id => "log_trait_data";

        public virtual bool Execute(IEnumerable<string> args)
        {
            var trait = Game.ParseEnum<TraitType>(args.First());
            LogTrait(trait);
            return true;
        }

        public static void LogTrait(TraitType trait)
        {
            var data = TraitLibrary.GetTraitData(trait);
            // A missing trait entry is logged instead of read, and the logger flush after the
            // branch runs in both cases.
            if (data != null)
            {
                // GetString takes the current character's gender flag, so the text matches that
                // character.
                var isFemale = SaveManager.PlayerSaveData.CurrentCharacter.IsFemale;
                var title = LocalizationManager.GetString(data.GetTraitTitleLocID(), isFemale);
                var description_2 = LocalizationManager.GetString(data.Description_2, isFemale);
                LoggerFactory.Logger.Log($"Trait info {trait}: \n\ttitle - {title}\n\tdescription - {description_2}");
            }
            else
            {
                LoggerFactory.Logger.Log($"Trait info {trait}: can't find trait data");
            }

            (LoggerFactory.Logger as BufferedLogger)?.Flush(true);
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }
    }
}
