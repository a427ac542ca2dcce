/*
 * Two fixed lookup sets of popular gifts, one keyed by display name and one by id string, used for
 * fast membership checks.
 */
using System.Collections.Generic;

namespace InteractiveGameClientWPF.Service.TikTokGifts.Data
{
    public static class TikTokPopularGifts
    {
        /// <summary>
        /// Names use the default string comparer, so matching is exact and case-sensitive. Some
        /// entries use the typographic apostrophe ’ while Tom's Hug uses the plain one, so the
        /// caller's text must contain the same character.
        /// </summary>
        public static readonly HashSet<string> giftNames = new HashSet<string>
        {
            "GG", "TikTok", "Rose", "Ice Cream Cone", "Finger Heart", "Rosa", "Friendship Necklace", "Perfume", "Doughnut",
            "Cap", "Hat and Mustache", "Little Crown", "Paper Crane", "Confetti", "Hand Hearts", "Hearts", "Love You",
            "Stinging Bee", "Massage for You", "Pinch Face", "Fruit Friends", "Corgi", "Naughty Chicken", "Play for You",
            "Forever Rosa", "Jollie the Joy Bean", "Relaxed Goose", "Rocky the Rock Bean", "Rosie the Rose Bean", "Sage the Smart Bean",
            "Tom's Hug", "Beating Heart", "DJ Glasses", "Money Gun", "VR Goggles", "You’re Amazing", "Train", "Travel with You",
            "Lucky Airdrop Box", "Galaxy", "Fireworks", "Chasing the Dream", "Future Encounter", "Greeting Card", "Under Control",
            "Mystery Firework", "Whale Diving", "Animal Band", "Motorcycle", "Rhythmic Bear", "Meteor Shower", "Your Concert",
            "Leon the Kitten", "Private Jet", "Flying Jets", "Future City", "Work Hard Play Harder", "Lili the Leopard",
            "Sports Car", "Leon and Lili", "Sunset Speedway", "Future Journey", "Party On&On", "Rosa Nebula", "Amusement Park",
            "TikTok Shuttle", "Adam’s Dream", "Phoenix", "Lion", "Leon and Lion", "TikTok Universe"
        };

        /// <summary>
        /// Ids are stored as strings, so callers must compare the textual id, such as Gift.id, not
        /// a number. The set has no order and no link by position to the name set.
        /// </summary>
        public static readonly HashSet<string> giftIds = new HashSet<string>
        {
            "6064", "5827", "5655", "5269", "5487", "9947", "8913", "5658", "5879", "9101", "9072", "7823", "6369", "7319",
            "7400", "6751", "9466", "8912", "10670", "11586", "6203", "8916", "6089", "9467", "10669", "11585", "9500", "5767",
            "6646", "11810", "6563", "9468", "5765", "11811", "6820", "7529", "7467", "9909", "10668", "11584", "6090", "11046",
            "6233", "9717", "5978", "7168", "9948", "10667", "11583", "11809", "8914", "11178", "11181", "12210", "12211", "12212",
            "12213", "6267", "9465", "11179", "11183", "10547", "5586", "6671", "10560", "10573", "5585", "5660", "5659", "6097",
            "6104", "6427"
        };
    }
}
