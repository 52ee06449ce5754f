using System;
using REDLib.Collections;
using REDLib.Mathematics;
using REDLib.World;

namespace REDLib.GameObjects
{
    /// <summary>A point on a map instance, with the direction the object faces.</summary>
    public class Position : Vector2
    {
        public MapInstance Map { get; set; }

        /// <summary>The direction, in degrees.</summary>
        public double D { get; set; }

        /// <summary>The coordinates, as doubles for the callers' arithmetic; stored rounded in the Vector2.</summary>
        public new double X
        {
            get => base.X;
            set => base.X = (int)Math.Round(value);
        }

        public new double Y
        {
            get => base.Y;
            set => base.Y = (int)Math.Round(value);
        }

        public Position() { }

        public Position(double x, double y, double d)
        {
            X = x;
            Y = y;
            D = d;
        }

        public Position(MapInstance map, double x, double y, double d) : this(x, y, d)
        {
            Map = map;
        }

        public Vector2 ToVector2() => new Vector2(base.X, base.Y);

        public bool IsInCircle(double x, double y, double radius)
        {
            double dx = X - x, dy = Y - y;
            return dx * dx + dy * dy <= radius * radius;
        }

        /// <summary>The direction from this point to another, in degrees.</summary>
        public double AngleTo(Vector2 other) => Angle(this, other, true);

        /// <summary>Whether this point lies behind the one given, seen from the way that one faces (D, in degrees).</summary>
        public bool IsBehind(Position other)
        {
            double diff = Math.Abs((Angle(other, this, true) - other.D) % 360d);
            if (diff > 180d)
                diff = 360d - diff;
            return diff > 90d;
        }

        /// <summary>The objects of the map within distance of this point, without the one standing on this position.</summary>
        public FastList<GameObject> GetSurroundingObjects(double distance)
        {
            var found = new FastList<GameObject>();
            if (Map == null)
                return found;

            var objects = new FastList<GameObject>(Map.ActiveObjects);
            for (int i = 0; i < objects.Count; i++)
            {
                var obj = objects[i];
                if (obj?.Position == null || ReferenceEquals(obj.Position, this))
                    continue;
                if (DistanceTo(obj.Position) <= distance)
                    found.Add(obj);
            }
            return found;
        }

        /// <summary>Points on rings around this one, every step units out to radius, each ring sampled every step units.</summary>
        public FastList<Position> GetPositionsInRadius(int radius, int step)
        {
            var positions = new FastList<Position>();
            if (step <= 0)
                return positions;

            for (int r = step; r <= radius; r += step)
            {
                int count = Math.Max(1, (int)(2 * Math.PI * r / step));
                for (int i = 0; i < count; i++)
                {
                    double angle = 2 * Math.PI * i / count;
                    positions.Add(new Position(Map, X + Math.Cos(angle) * r, Y + Math.Sin(angle) * r, D));
                }
            }
            return positions;
        }

        /// <summary>The objects of a map within range of a point.</summary>
        public static FastList<GameObject> AllInRange(MapInstance map, Vector2 center, double range)
        {
            var found = new FastList<GameObject>();
            if (map == null || center == null)
                return found;

            var objects = new FastList<GameObject>(map.ActiveObjects);
            for (int i = 0; i < objects.Count; i++)
            {
                var obj = objects[i];
                if (obj?.Position != null && Distance(center, obj.Position) <= range)
                    found.Add(obj);
            }
            return found;
        }

        /// <summary>A point picked evenly inside a circle.</summary>
        public static Position RandomInCircle(double x, double y, double radius)
        {
            double angle, distance;
            lock (Mathd.Rnd)
            {
                angle = Mathd.Rnd.NextDouble() * 2 * Math.PI;
                distance = Math.Sqrt(Mathd.Rnd.NextDouble()) * radius;
            }
            return new Position(x + Math.Cos(angle) * distance, y + Math.Sin(angle) * distance, 0);
        }
    }
}
