/*
 * A general found by a search, with the fee his recruitment costs.
 */
using Game.Data;

namespace Game.Logic
{
    public class GeneralResource : Resource
    {
        public General General { get; set; }
        public int RecruitmentFee { get; set; }
    }
}
