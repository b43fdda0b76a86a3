// Stand-in for XNA 3.1's Microsoft.Xna.Framework MathHelper, Point, Rectangle and PlayerIndex (written from the game's call sites).
using System;
using System.Globalization;

namespace Microsoft.Xna.Framework
{
    public enum PlayerIndex { One, Two, Three, Four }

    public static class MathHelper
    {
        public const float Pi = (float)Math.PI;
        public const float TwoPi = (float)(Math.PI * 2);
        public const float PiOver2 = (float)(Math.PI / 2);
        public const float PiOver4 = (float)(Math.PI / 4);
        public const float E = (float)Math.E;

        public static float ToRadians(float degrees) { return degrees * (Pi / 180f); }
        public static float ToDegrees(float radians) { return radians * (180f / Pi); }
        public static float Lerp(float a, float b, float t) { return a + (b - a) * t; }
        /// <summary>
        /// If min is greater than max, a value at or above min gives max in this stub; XNA clamps
        /// to max first and then to min, so it returns min for every value.
        /// </summary>
        public static float Clamp(float v, float min, float max) { return v < min ? min : v > max ? max : v; }
        /// <summary>
        /// A NaN in a yields b here, while XNA's MathHelper.Min goes through Math.Min and returns
        /// NaN; Max below acts the same way.
        /// </summary>
        public static float Min(float a, float b) { return a < b ? a : b; }
        public static float Max(float a, float b) { return a > b ? a : b; }
        public static float Distance(float a, float b) { return Math.Abs(a - b); }
        // Reduces an angle to the range -Pi..Pi.
        public static float WrapAngle(float angle)
        {
            angle = (float)Math.IEEERemainder(angle, Math.PI * 2);
            if (angle <= -Pi) angle += TwoPi;
            else if (angle > Pi) angle -= TwoPi;
            return angle;
        }
    }

    [Serializable]
    public struct Point : IEquatable<Point>
    {
        public int X, Y;
        public Point(int x, int y) { X = x; Y = y; }
        public static Point Zero { get { return new Point(); } }
        public static bool operator ==(Point a, Point b) { return a.X == b.X && a.Y == b.Y; }
        public static bool operator !=(Point a, Point b) { return !(a == b); }
        public bool Equals(Point o) { return this == o; }
        public override bool Equals(object o) { return o is Point && this == (Point)o; }
        public override int GetHashCode() { return X * 397 ^ Y; }
        public override string ToString() { return string.Format(CultureInfo.CurrentCulture, "{{X:{0} Y:{1}}}", X, Y); }
    }

    [Serializable]
    public struct Rectangle : IEquatable<Rectangle>
    {
        public int X, Y, Width, Height;
        public Rectangle(int x, int y, int width, int height) { X = x; Y = y; Width = width; Height = height; }

        public static Rectangle Empty { get { return new Rectangle(); } }
        public int Left { get { return X; } }
        public int Right { get { return X + Width; } }
        public int Top { get { return Y; } }
        public int Bottom { get { return Y + Height; } }
        public Point Location { get { return new Point(X, Y); } set { X = value.X; Y = value.Y; } }
        public Point Center { get { return new Point(X + Width / 2, Y + Height / 2); } }
        public bool IsEmpty { get { return X == 0 && Y == 0 && Width == 0 && Height == 0; } }

        public bool Contains(int x, int y) { return x >= X && x < X + Width && y >= Y && y < Y + Height; }
        public bool Contains(Point p) { return Contains(p.X, p.Y); }
        public bool Contains(Rectangle r) { return r.X >= X && r.Right <= Right && r.Y >= Y && r.Bottom <= Bottom; }
        public bool Intersects(Rectangle r) { return r.X < Right && X < r.Right && r.Y < Bottom && Y < r.Bottom; }
        public void Offset(int dx, int dy) { X += dx; Y += dy; }
        public void Offset(Point d) { Offset(d.X, d.Y); }
        public void Inflate(int h, int v) { X -= h; Y -= v; Width += 2 * h; Height += 2 * v; }
        public static Rectangle Intersect(Rectangle a, Rectangle b)
        {
            int l = Math.Max(a.X, b.X), t = Math.Max(a.Y, b.Y), r = Math.Min(a.Right, b.Right), btm = Math.Min(a.Bottom, b.Bottom);
            return r > l && btm > t ? new Rectangle(l, t, r - l, btm - t) : Empty;
        }
        public static Rectangle Union(Rectangle a, Rectangle b)
        {
            int l = Math.Min(a.X, b.X), t = Math.Min(a.Y, b.Y);
            return new Rectangle(l, t, Math.Max(a.Right, b.Right) - l, Math.Max(a.Bottom, b.Bottom) - t);
        }

        public static bool operator ==(Rectangle a, Rectangle b) { return a.X == b.X && a.Y == b.Y && a.Width == b.Width && a.Height == b.Height; }
        public static bool operator !=(Rectangle a, Rectangle b) { return !(a == b); }
        public bool Equals(Rectangle o) { return this == o; }
        public override bool Equals(object o) { return o is Rectangle && this == (Rectangle)o; }
        public override int GetHashCode() { return ((X * 397 ^ Y) * 397 ^ Width) * 397 ^ Height; }
        public override string ToString() { return string.Format(CultureInfo.CurrentCulture, "{{X:{0} Y:{1} Width:{2} Height:{3}}}", X, Y, Width, Height); }
    }
}
