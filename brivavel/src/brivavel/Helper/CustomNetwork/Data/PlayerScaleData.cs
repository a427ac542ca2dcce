/*
 * Payload that pairs a player's object index with a scale vector.
 */
using System;
using UnityEngine;

namespace brivavel.Helper.CustomNetwork.Data
{
    [Serializable]
    public class PlayerScaleData : BaseData
    {
        public uint playerId;
        public Vector3 scale;
    }
}
