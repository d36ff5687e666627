/*
 * Questions about the fight field of FightLogic.Current: which cells are inside and free, which
 * enemies a unit can reach or be reached by, the best target in reach, the next step toward a
 * place and the square of cells a bomb covers. Distances are Point.Range between cells.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Data;

namespace Game.Logic
{
    public static class FightFieldLogic
    {
        public static bool IsInField(Point point)
        {
            return point.X >= 0 && point.X < FightField.WIDTH && point.Y >= 0 && point.Y < FightField.HEIGHT;
        }

        public static FightUnit GetUnitAt(Fight fight, Point point)
        {
            return fight.GetAllActiveUnits().FirstOrDefault(u => u.Location.X == point.X && u.Location.Y == point.Y);
        }

        public static Point Move(Point point, FightUnitDirection direction)
        {
            switch (direction)
            {
                case FightUnitDirection.Left: return new Point(point.X - 1, point.Y);
                case FightUnitDirection.Right: return new Point(point.X + 1, point.Y);
                case FightUnitDirection.Up: return new Point(point.X, point.Y - 1);
                case FightUnitDirection.Down: return new Point(point.X, point.Y + 1);
            }
            return new Point(point.X, point.Y);
        }

        static IEnumerable<FightUnit> _activeEnemies(FightUnit unit)
        {
            return unit.Army.OpponentArmy.Units.Where(u => u.Status == FightUnitStatus.Active);
        }

        /// <summary>
        /// The active enemies whose attack range reaches the unit.
        /// </summary>
        public static FightUnit[] FindAttackingEnemies(FightUnit unit)
        {
            return _activeEnemies(unit).Where(e => Point.Range(e.Location, unit.Location) <= e.AttackRange).ToArray();
        }

        /// <summary>
        /// The active enemies within range cells of the unit, nearest first.
        /// </summary>
        public static FightUnit[] GetEnemyByRange(FightUnit unit, int range)
        {
            return _activeEnemies(unit).Where(e => Point.Range(e.Location, unit.Location) <= range)
                .OrderBy(e => Point.Range(e.Location, unit.Location)).ToArray();
        }

        /// <summary>
        /// The enemy to strike within the unit's attack range plus extraRange, or null: the
        /// nearest one when nearest is set, else the weakest; generalOnly looks at the leader alone.
        /// </summary>
        public static FightUnit FindBestTarget(FightUnit unit, bool nearest, int extraRange, bool generalOnly)
        {
            var targets = GetEnemyByRange(unit, unit.AttackRange + extraRange)
                .Where(e => !generalOnly || e.Type == FightUnitType.General);
            return nearest ? targets.FirstOrDefault() : targets.OrderBy(e => e.Amount).FirstOrDefault();
        }

        /// <summary>
        /// The direction of a free step that brings the unit nearer to location, never
        /// impossibleDirection; null when no step does.
        /// </summary>
        public static FightUnitDirection? FindTowardLocation(FightUnit unit, Point location, FightUnitDirection impossibleDirection)
        {
            var fight = unit.Army.CurrentFight;
            var distance = Point.Range(unit.Location, location);
            FightUnitDirection? best = null;
            foreach (var direction in new[] {FightUnitDirection.Left, FightUnitDirection.Right, FightUnitDirection.Up, FightUnitDirection.Down})
            {
                if (direction == impossibleDirection) continue;
                var next = Move(unit.Location, direction);
                if (!IsInField(next) || GetUnitAt(fight, next) != null) continue;
                var nextDistance = Point.Range(next, location);
                if (nextDistance < distance)
                {
                    distance = nextDistance;
                    best = direction;
                }
            }
            return best;
        }

        /// <summary>
        /// The cells of the 3 × 3 square around center that lie on the field.
        /// </summary>
        public static Point[] GetSquarePoints(Point center)
        {
            var result = new List<Point>();
            for (int x = center.X - 1; x <= center.X + 1; x++)
                for (int y = center.Y - 1; y <= center.Y + 1; y++)
                {
                    var point = new Point(x, y);
                    if (IsInField(point)) result.Add(point);
                }
            return result.ToArray();
        }
    }
}
