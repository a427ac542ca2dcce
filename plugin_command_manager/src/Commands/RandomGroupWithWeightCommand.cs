/*
 * Weighted form of the random group. Each argument starts with a weight word, which is stripped
 * off at construction, and GetGroup picks one of the remaining texts with a chance proportional to
 * its weight.
 */
using System.Collections.Generic;
using System.Linq;
using plugin_command_manager.Data;

namespace plugin_command_manager.Commands
{
    public class RandomGroupWithWeightCommand : RandomGroupCommand
    {
        public new const string COMMAND_ID = "random_group_with_weight";
        public override string Id { get; protected set; } = COMMAND_ID;

        protected readonly int[] rawArgsWeight;
        protected readonly int weightSum;

        public RandomGroupWithWeightCommand(IEnumerable<string> args)
            : base(args)
        {
            if (args == null || rawArgs.Length == 0)
            {
                rawArgsWeight = new int[0];
                return;
            }

            var len = rawArgs.Length;
            var parser = new CommandParser();
            var conv = new CommandArgsConverter();

            rawArgsWeight = new int[len];
            weightSum = 0; // used for addition max values made from weights like in D&D 20-side dice

            for (var i = 0; i < len; i++)
            {
                var arg = rawArgs[i];
                // The first word is parsed as the weight, and the text after the characters the
                // parser consumed becomes the group. Negative weights count as zero.
                var block = parser.GetNextWord(arg);
                var endIndex = block.parsedSymbolsCount;
                var weight = conv.ConvertToInt(block.text);
                if (weight < 0)
                {
                    weight = 0;
                }

                rawArgs[i] = arg.Substring(endIndex, arg.Length - endIndex);
                rawArgsWeight[i] = weight;
                weightSum += weight;
            }
        }

        public override string GetGroup()
        {
            IsCompleted = true; // need to run it only once

            var len = rawArgs.Length;
            if (len == 0)
            {
                return "";
            }

            // Draws from 1 to weightSum and returns the first entry whose running sum reaches the
            // draw. Example: weights 1 and 3 give weightSum 4; a draw of 1 picks entry 0, and
            // draws of 2 to 4 pick entry 1. If all weights are zero, the draw is 1, no sum reaches
            // it, and entry 0 is returned.
            var randomNum = Utils.random.Next(1, weightSum + 1);
            var currSum = 0;
            var index = 0;
            for (var i = 0; i < len; i++)
            {
                currSum += rawArgsWeight[i];
                if (currSum < randomNum)
                {
                    continue;
                }

                index = i;
                break;
            }

            return rawArgs[index];
        }
    }
}
