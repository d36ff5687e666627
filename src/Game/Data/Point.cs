/*
 * A cell of a battle or fight field (X column, Y row); two points with the same X and Y are equal.
 * Distance is the steps along rows and columns, Range the steps in a line or diagonal
 * (the larger of the two offsets); Line tells whether two cells share a row or column.
 */
using System;

namespace Game.Data
{
    [Serializable]
    public class Point
    {
        public Point(int x, int y)
        {
            X = x;
            Y = y;
        }

        public int X { get; set; }
        public int Y { get; set; }

        public static Point Left { get { return new Point(-1, 0); } }
        public static Point Right { get { return new Point(1, 0); } }

        public static int Distance(Point a, Point b)
        {
            return Math.Abs(a.X - b.X) + Math.Abs(a.Y - b.Y);
        }

        public static int Range(Point a, Point b)
        {
            return Math.Max(Math.Abs(a.X - b.X), Math.Abs(a.Y - b.Y));
        }

        public static bool Line(Point a, Point b)
        {
            return a.X == b.X || a.Y == b.Y;
        }

        public static Point Center(Point a, Point b)
        {
            return new Point((a.X + b.X) / 2, (a.Y + b.Y) / 2);
        }

        public static Point operator +(Point a, Point b) { return new Point(a.X + b.X, a.Y + b.Y); }
        public static Point operator -(Point a, Point b) { return new Point(a.X - b.X, a.Y - b.Y); }
        public static Point operator *(Point a, int n) { return new Point(a.X * n, a.Y * n); }
        public static bool operator ==(Point a, Point b) { return ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && a.Equals(b)); }
        public static bool operator !=(Point a, Point b) { return !(a == b); }

        public override bool Equals(object obj)
        {
            var p = obj as Point;
            return !ReferenceEquals(p, null) && p.X == X && p.Y == Y;
        }

        public override int GetHashCode() { return X * 1000 + Y; }

        public override string ToString() { return string.Format("({0},{1})", X, Y); }
    }
}
