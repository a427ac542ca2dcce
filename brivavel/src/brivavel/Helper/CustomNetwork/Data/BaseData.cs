/*
 * Base for network payloads: each instance gets a stored unique id when created and serialises its
 * public fields to JSON.
 */
using System;

namespace brivavel.Helper.CustomNetwork.Data
{
    [Serializable]
    public class BaseData
    {
        public string uniqueMessageId;

        public BaseData()
        {
            uniqueMessageId = MessageIdStorage.Instance.GenerateUniqueIdAndStore();
        }

        public string GetData()
        {
            // ToJson uses the runtime type, so subclass fields are included.
            return UnityEngine.JsonUtility.ToJson(this);
        }
    }
}
