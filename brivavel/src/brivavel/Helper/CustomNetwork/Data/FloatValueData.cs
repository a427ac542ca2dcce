/*
 * Serializable payload classes for the sync messages. Each gets its unique message id from
 * BaseData and is turned into JSON by GetData.
 */
using System;

namespace brivavel.Helper.CustomNetwork.Data
{

    [Serializable]
    public class TwoFloatValueData : BaseData
    {
        public uint playerId;
        public float value;
        public float value2;
    }

    [Serializable]
    public class FloatValueData : BaseData
    {
        public uint playerId;
        public float value;
    }

    [Serializable]
    public class FallDamageData : BaseData
    {
        /// <summary>
        /// On receipt, playerId is matched against the ObjectIndex of remote players.
        /// </summary>
        public uint playerId;
        public float fallDamage;
        public float fallDamageM;
    }

    [Serializable]
    public class SpawnNameData : BaseData
    {
        public uint spawnId;
        public string name;
    }
}
