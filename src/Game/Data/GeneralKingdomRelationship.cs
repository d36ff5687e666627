/*
 * An officer's standing toward one kingdom: positive is goodwill, negative is grudge.
 */
using System;

namespace Game.Data
{
    [Serializable]
    public class GeneralKingdomRelationship
    {
        public short KingdomId;
        public int Relationship;
    }
}
