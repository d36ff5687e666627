/*
 * A cell reached by the battle path finder: the point, the action points spent to get there from
 * the army's cell, and the spot it was entered from. Following ParentPathSpot leads back to the
 * army's own cell, whose spot has no parent and costs nothing.
 */
using Game.Data;

namespace Game.Logic
{
    public class PathSpot
    {
        public PathSpot(Point spotPoint, int cost, PathSpot parentPathSpot)
        {
            SpotPoint = spotPoint;
            Cost = cost;
            ParentPathSpot = parentPathSpot;
        }

        public Point SpotPoint { get; private set; }
        public int Cost { get; private set; }
        public PathSpot ParentPathSpot { get; private set; }
    }
}
