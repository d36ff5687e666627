/*
 * The ground of a fight: a grid of WIDTH × HEIGHT cells (the formations stand on X 2-8 and their
 * mirror 11-17), with the background picked by the battle terrain where the defender stands.
 */
using Game.Data;

namespace Game.Logic
{
    public class FightField
    {
        public const int WIDTH = 20;
        public const int HEIGHT = 9;

        public FightField(TerrainType terrain)
        {
            Terrain = terrain;
            switch (terrain)
            {
                case TerrainType.Castle: Id = 2; break;
                case TerrainType.Forest: Id = 3; break;
                case TerrainType.Mounain: Id = 4; break;
                case TerrainType.River: Id = 5; break;
                default: Id = 1; break;
            }
        }

        public int Id { get; private set; }
        public TerrainType Terrain { get; private set; }
    }
}
