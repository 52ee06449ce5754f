using System;

namespace REDLib.Mathematics
{
    /// <summary>A point on a map, in the map's units.</summary>
    public class Vector2
    {
        public int X { get; set; }
        public int Y { get; set; }

        public Vector2() { }

        public Vector2(int x, int y)
        {
            X = x;
            Y = y;
        }

        public Vector2(uint x, uint y) : this((int)x, (int)y) { }

        public Vector2(Vector2 other) : this(other.X, other.Y) { }

        public double DistanceTo(Vector2 other) => Distance(this, other);

        public double Distance(Vector2 other) => Distance(this, other);

        public double DistanceTo(int x, int y) => Distance(X, Y, x, y);

        public static double Distance(Vector2 a, Vector2 b) => Distance(a.X, a.Y, b.X, b.Y);

        public static double Distance(int x1, int y1, int x2, int y2)
        {
            double dx = x2 - x1, dy = y2 - y1;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        public static void Copy(Vector2 from, Vector2 to)
        {
            to.X = from.X;
            to.Y = from.Y;
        }

        /// <summary>The angle from a to b, in degrees (0..360) or radians.</summary>
        public static double Angle(Vector2 a, Vector2 b, bool degrees)
        {
            double rad = Math.Atan2(b.Y - a.Y, b.X - a.X);
            if (!degrees)
                return rad;
            double deg = rad * 180d / Math.PI;
            return deg < 0 ? deg + 360d : deg;
        }

        /// <summary>The direction from a to b in degrees (0..360).</summary>
        public static double Fangle(Vector2 a, Vector2 b) => Angle(a, b, true);

        /// <summary>The point at a distance from origin along an angle in degrees.</summary>
        public static Vector2 Point(Vector2 origin, double distance, double angle)
        {
            double rad = angle * Math.PI / 180d;
            return new Vector2(origin.X + (int)Math.Round(Math.Cos(rad) * distance), origin.Y + (int)Math.Round(Math.Sin(rad) * distance));
        }

        public override string ToString() => $"({X}, {Y})";
    }
}
