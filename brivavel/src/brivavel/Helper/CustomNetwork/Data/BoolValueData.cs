/*
 * Payload of one boolean for the player with the given object index.
 */
using System;

namespace brivavel.Helper.CustomNetwork.Data
{
    [Serializable]
    public class BoolValueData : BaseData
    {
        public uint playerId;
        public bool value;
    }
}
