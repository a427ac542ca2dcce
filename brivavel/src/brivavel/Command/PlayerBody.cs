/*
 * Console command player_body that adds an injury of a named type to a named body place, where
 * either name may be "rand". A random type comes from validTypes, and a random place comes from
 * CheckHealthyPart, which prefers limbs without injuries. PlaceInjury parses both names into game
 * enums, decides how many injuries to add, and asks GetFreeSlot for a wound slot for each one.
 * When the place has no free slot, GetFreeSlot removes that place's existing injuries until it can
 * ask again.
 */
using System;
using System.Collections.Generic;
using ModHelper;
using ModHelper.Interfaces;
using UnityEngine;

namespace brivavel.Command
{
    internal class PlayerBody : IConsoleCommand
    {
        const int LEECHMIN = 3;
        const int LEECHMAX = 6;

        public string Id => "player_body";

        /// <summary>
        /// Only these four places are candidates for a random place; an explicit place name is
        /// parsed without checking it against this list.
        /// </summary>
        private readonly List<string> validPlaceses = new List<string>() { "LHand", "RHand", "RLeg", "LLeg" };
        /// <summary>
        /// Pool for a random injury type; each name must match an Enums.InjuryType member because
        /// PlaceInjury passes it to Enum.Parse.
        /// </summary>
        private readonly List<string> validTypes = new List<string>() { "SmallWoundAbrassion", "SmallWoundScratch", "Laceration", "LacerationCat", "Rash", "Worm", "WormHole", "Leech", "LeechHole", "VenomBite", "SnakeBite" };

        public bool Execute(IEnumerable<string> args)
        {
            IEnumerator<string> argsIter = args?.GetEnumerator();

            CommandArgsReader reader = Helper.CommandArgsReaderFactory.Reader;
            string place = reader.ReadString(argsIter, "LHand");
            string injury = reader.ReadString(argsIter, "SmallWoundScratch");

            PlaceInjury(place, injury);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }


        /// <summary>
        /// Returns a free wound slot for the place, first as it is, then after clearing injuries at
        /// that place; the result can still be null, which PlaceInjury logs.
        /// </summary>
        private BIWoundSlot GetFreeSlot(Enums.InjuryPlace place, Enums.InjuryType injuryType)
        {
            BIWoundSlot freeSlot = Helper.Game.BodyInspectionController.GetFreeWoundSlot(place, injuryType, true);
            if (freeSlot != null)
            {
                return freeSlot;
            }
            else
            {
                Helper.LoggerFactory.Logger.Log("Null free wound slots");
                // Each pass removes at most one injury at the place and then breaks out of the
                // foreach, because the collection has just changed under it. The next pass rescans
                // from the start, and the loop ends on a pass that finds no injury at the place.
                int isRetry = 1;
                while (isRetry == 1)
                {
                    isRetry = 0;
                    Helper.LoggerFactory.Logger.Log("start while");
                    foreach (Injury injury in Helper.Game.PlayerInjuryModule.m_Injuries)
                    {
                        Helper.LoggerFactory.Logger.Log($"Injury slot {injury.GetSlot()} place {injury.GetInjuryPlace()}");
                        if (injury.GetInjuryPlace() == place)
                        {
                            Helper.LoggerFactory.Logger.Log($"place equal Injury slot {injury.GetSlot()} place {injury.GetInjuryPlace()}");
                            // An injury that is its own parent has that link cleared before it is
                            // removed.
                            if (injury.m_ParentInjury == injury)
                            {
                                injury.m_ParentInjury = null;
                            }
                            // Ants and maggots on the slot are destroyed and the slot's injury is
                            // set to null before the bandage is removed and the injury leaves the
                            // list.
                            BodyInspectionController.Get().DestroyAnts(injury.GetSlot());
                            BodyInspectionController.Get().DestroyMaggots(injury.GetSlot());
                            injury.GetSlot().SetInjury(null);
                            injury.RemoveBandage();
                            Helper.Game.PlayerInjuryModule.m_Injuries.Remove(injury);
                            Helper.LoggerFactory.Logger.Log($"Injury slot {injury.GetSlot()} healed");
                            isRetry = 1;
                            break;
                        }
                    }


                }

            }

            Helper.LoggerFactory.Logger.Log($"GetFreeSlot place {place} injuryType {injuryType}");

            // Asks again after the clearing; the result is passed back unchecked, so PlaceInjury
            // handles a null.
            return Helper.Game.BodyInspectionController.GetFreeWoundSlot(place, injuryType, true);
        }

        /// <summary>
        /// Copies validPlaceses, removes the name of every place that already holds an injury, and
        /// picks at random from what remains. If every limb is injured, it picks from the full
        /// list. For example, with injuries on LHand and RLeg, the pick is RHand or LLeg.
        /// </summary>
        private string CheckHealthyPart()
        {

            List<string> placeForRandom = new List<string>(validPlaceses);

            int limit = Helper.Game.PlayerInjuryModule.GetInjuriesCount();
            for (int i = 0; i < limit; i++)
            {
                string place = Helper.Game.PlayerInjuryModule.GetInjury(i).GetInjuryPlace().ToString();
                Helper.LoggerFactory.Logger.Log("place " + place + " are injuried");
                // A place outside the copied list, or a place that was already removed, leaves the
                // list unchanged because List.Remove then just returns false.
                placeForRandom.Remove(place);

            }

            if (placeForRandom.Count <= 0)
            {
                Helper.LoggerFactory.Logger.Log(
                    "placeForRandom are empty. validPlaceses " + string.Join(", ", validPlaceses) + " "
                );
                return ModHelper.UtilityRandom.GetRandomItemFromList(validPlaceses);
            }
            else
            {
                Helper.LoggerFactory.Logger.Log("placeForRandom " + string.Join(", ", placeForRandom));

                return ModHelper.UtilityRandom.GetRandomItemFromList(placeForRandom);
            }


        }

        public void PlaceInjury(string place, string injury)
        {
            // "rand" is resolved before parsing, so the Leech check below also catches a randomly
            // chosen Leech.
            if (injury == "rand")
            {
                injury = ModHelper.UtilityRandom.GetRandomItemFromList(validTypes);
            }
            // Enum.Parse is case-sensitive and throws on unknown names, so the defaults
            // "LHand" and "SmallWoundScratch" match the enum names exactly.
            Enums.InjuryType injuryType = (Enums.InjuryType)Enum.Parse(typeof(Enums.InjuryType), injury);


            if (place == "rand")
            {
                place = CheckHealthyPart();
                Helper.LoggerFactory.Logger.Log("Random place: " + place);
            }
            Enums.InjuryPlace injuryPlace = (Enums.InjuryPlace)Enum.Parse(typeof(Enums.InjuryPlace), place);


            int count = 1;
            // Leeches are added as a batch; integer Random.Range(3, 6) excludes the upper bound,
            // so the batch holds 3 to 5 leeches.
            if (injury == "Leech")
            {
                count = UnityEngine.Random.Range(LEECHMIN, LEECHMAX);
            }
            for (int i = 0; i < count; i++)
            {
                // Each iteration asks for its own slot. If slots run out partway through a batch,
                // GetFreeSlot clears the place's injuries, including ones added by earlier
                // iterations.
                BIWoundSlot slot = GetFreeSlot(injuryPlace, injuryType);

                if ((slot == null))
                {
                    Helper.LoggerFactory.Logger.Log(
                        $"Can`t Place Injury type: {injury} place: {injuryPlace}"
                    );
                }
                else
                {
                    Helper.Game.PlayerInjuryModule.AddInjury(injuryType, injuryPlace, slot, Enums.InjuryState.NotHealing);

                    Helper.LoggerFactory.Logger.Log(
                        $"PlaceInjury type: {injury} place: {injuryPlace}"
                    );
                }
            }
        }
    }
}
