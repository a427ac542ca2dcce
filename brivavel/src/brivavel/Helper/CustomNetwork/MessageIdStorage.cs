/*
 * Generates message ids and records them, so IsContainUniqueId can tell whether an id was
 * generated or added before.
 */
using System.Collections.Generic;

namespace brivavel.Helper.CustomNetwork
{
    public class MessageIdStorage
    {
        public static MessageIdStorage Instance { get; private set; } = new MessageIdStorage();

        private readonly HashSet<string> idStorage = new HashSet<string>();
        private int counter = 0;

        public string GenerateUniqueId()
        {
            counter++;
            // The counter rises here and again in AddUniqueId, so GenerateUniqueIdAndStore
            // advances it by 2: the first id ends in _1 and the second in _3.
            return $"{System.Guid.NewGuid()}_{counter}";
        }

        public void AddUniqueId(string id)
        {
            // Null ids are ignored; a duplicate leaves both the set and the counter unchanged.
            if (id == null) return;

            if (idStorage.Add(id))
                counter++;
        }

        public string GenerateUniqueIdAndStore()
        {
            string id = GenerateUniqueId();
            AddUniqueId(id);
            return id;
        }

        public bool IsContainUniqueId(string id)
        {
            return idStorage.Contains(id);
        }
    }
}
