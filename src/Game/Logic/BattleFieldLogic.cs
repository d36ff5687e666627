/*
 * Geometry and movement on the battle field of the running battle (BattleLogic.Current): the
 * cells of the field, the army standing on a cell, enemies beside or near an army, and the cells
 * an army can reach. Distances count steps along rows and columns (Point.Distance). Entering a
 * cell costs action points by its terrain and the army's type and size
 * (CoreMethod.Battle_MoveActionPoint, then the general's skills); a cell holding another active
 * army cannot be entered. On screen each cell is a square of TILE_SIZE, the first cell's corner at
 * the field's top left.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Core;
using Game.Data;
using UnityEngine;
using Point = Game.Data.Point;

namespace Game.Logic
{
    public static class BattleFieldLogic
    {
        private const int TILE_SIZE = 32;

        public enum FindPathOption
        {
            /// <summary>
            /// Friends and enemies alike block the way.
            /// </summary>
            NeverIgnoreArmy = 0,
        }

        private static bool IsInField(Point p)
        {
            return p.X >= 0 && p.X < BattleField.WIDTH && p.Y >= 0 && p.Y < BattleField.HEIGHT;
        }

        public static Point[] GetAllPoints()
        {
            var points = new List<Point>();
            for (var y = 0; y < BattleField.HEIGHT; y++)
            {
                for (var x = 0; x < BattleField.WIDTH; x++)
                {
                    points.Add(new Point(x, y));
                }
            }
            return points.ToArray();
        }

        /// <summary>
        /// The four cells beside the point that lie on the field.
        /// </summary>
        public static Point[] GetAroundPoints(Point point)
        {
            return new[] { new Point(point.X, point.Y - 1), new Point(point.X + 1, point.Y), new Point(point.X, point.Y + 1), new Point(point.X - 1, point.Y) }
                .Where(IsInField).ToArray();
        }

        /// <summary>
        /// The cells of the field within range steps of the centre, the centre itself left out.
        /// </summary>
        public static Point[] GetRangePoints(Point center, int range)
        {
            var points = new List<Point>();
            for (var y = center.Y - range; y <= center.Y + range; y++)
            {
                for (var x = center.X - range; x <= center.X + range; x++)
                {
                    var p = new Point(x, y);
                    var distance = Point.Distance(p, center);
                    if (distance > 0 && distance <= range && IsInField(p))
                    {
                        points.Add(p);
                    }
                }
            }
            return points.ToArray();
        }

        /// <summary>
        /// The cells on a shortest way from one point to another: those inside the rectangle the
        /// two span, the starting cell left out.
        /// </summary>
        public static Point[] GetForwardPoints(Point from, Point to)
        {
            var total = Point.Distance(from, to);
            return GetRangePoints(from, total).Where(p => Point.Distance(from, p) + Point.Distance(p, to) == total).ToArray();
        }

        /// <summary>
        /// The active army on the cell, or null.
        /// </summary>
        public static BattleArmy GetArmyByPoint(Point point)
        {
            return BattleLogic.Current.AllActiveArmies.FirstOrDefault(a => a.Location == point);
        }

        /// <summary>
        /// Active enemies on the four cells beside the army.
        /// </summary>
        public static BattleArmy[] GetAroundEnemyArmies(BattleArmy army)
        {
            return GetDistanceEnemyArmies(army, 1);
        }

        /// <summary>
        /// Active enemies within distance steps of the army.
        /// </summary>
        public static BattleArmy[] GetDistanceEnemyArmies(BattleArmy army, int distance)
        {
            var enemies = army.Corps.OpponentCorps;
            if (enemies == null) return new BattleArmy[0];
            return enemies.ActiveArmies.Where(e => Point.Distance(e.Location, army.Location) <= distance).ToArray();
        }

        /// <summary>
        /// Local position of the centre of a cell on the field.
        /// </summary>
        public static Vector2 GetBattleFieldPosition(Point point)
        {
            return new Vector2(point.X * TILE_SIZE + TILE_SIZE / 2f, -(point.Y * TILE_SIZE + TILE_SIZE / 2f));
        }

        /// <summary>
        /// Action points the army pays to enter a cell of that terrain.
        /// </summary>
        private static int GetMoveCost(BattleArmy army, TerrainType terrain)
        {
            var cost = CoreMethod.Battle_MoveActionPoint(army.General.Data.ArmyType, army.General.Army, terrain);
            SkillLogic.ApplyBattleMoveActionPoint(army, terrain, ref cost);
            return cost;
        }

        /// <summary>
        /// Every cell the army can reach by the cheapest way, its own cell first at no cost, each
        /// spot linked to the one it is entered from. With limitByActionPoint only the cells it can
        /// pay for now are returned; otherwise the whole reachable field.
        /// </summary>
        public static PathSpot[] FindPathForRange(BattleArmy army, bool limitByActionPoint, FindPathOption option)
        {
            var battle = army.Corps.Battle;
            var field = battle.BattleField;
            var blocked = new HashSet<Point>(battle.AllActiveArmies.Where(a => a != army).Select(a => a.Location));
            var limit = limitByActionPoint ? army.ActionPoint : int.MaxValue;
            var root = new PathSpot(army.Location, 0, null);
            var best = new Dictionary<Point, PathSpot> { { root.SpotPoint, root } };
            var open = new List<PathSpot> { root };
            // The cost of entering each terrain is worked out once per search.
            var terrainCosts = new Dictionary<TerrainType, int>();
            while (open.Count > 0)
            {
                var spot = open[0];
                foreach (var s in open)
                {
                    if (s.Cost < spot.Cost) spot = s;
                }
                open.Remove(spot);
                if (best[spot.SpotPoint] != spot) continue;
                foreach (var p in GetAroundPoints(spot.SpotPoint))
                {
                    if (blocked.Contains(p)) continue;
                    var terrain = field.GetTerrainByPoint(p);
                    int step;
                    if (!terrainCosts.TryGetValue(terrain, out step))
                    {
                        step = GetMoveCost(army, terrain);
                        terrainCosts[terrain] = step;
                    }
                    var cost = spot.Cost + step;
                    PathSpot known;
                    if (cost > limit || (best.TryGetValue(p, out known) && known.Cost <= cost)) continue;
                    var next = new PathSpot(p, cost, spot);
                    best[p] = next;
                    open.Add(next);
                }
            }
            return best.Values.OrderBy(s => s.Cost).ToArray();
        }
    }
}
