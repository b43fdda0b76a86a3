// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Graphics Color and Viewport, and .PackedVector HalfSingle (written from the game's call sites).
using System;
using System.Globalization;

namespace Microsoft.Xna.Framework.Graphics
{
    [Serializable]
    public struct Color : IEquatable<Color>
    {
        public byte R, G, B, A;
        public Color(byte r, byte g, byte b) : this(r, g, b, (byte)255) { }
        public Color(byte r, byte g, byte b, byte a) { R = r; G = g; B = b; A = a; }
        public Color(Color rgb, byte a) { R = rgb.R; G = rgb.G; B = rgb.B; A = a; }
        public Color(Color rgb, float a) : this(rgb, ToByte(a)) { }
        public Color(float r, float g, float b) : this(ToByte(r), ToByte(g), ToByte(b), (byte)255) { }
        public Color(float r, float g, float b, float a) : this(ToByte(r), ToByte(g), ToByte(b), ToByte(a)) { }
        public Color(Vector3 v) : this(v.X, v.Y, v.Z) { }
        public Color(Vector4 v) : this(v.X, v.Y, v.Z, v.W) { }

        static byte ToByte(float f) { return (byte)(MathHelper.Clamp(f, 0, 1) * 255 + 0.5f); }

        public uint PackedValue
        {
            get { return (uint)(A << 24 | R << 16 | G << 8 | B); }
            set { A = (byte)(value >> 24); R = (byte)(value >> 16); G = (byte)(value >> 8); B = (byte)value; }
        }
        public Vector3 ToVector3() { return new Vector3(R / 255f, G / 255f, B / 255f); }
        public Vector4 ToVector4() { return new Vector4(R / 255f, G / 255f, B / 255f, A / 255f); }
        public static Color Lerp(Color a, Color b, float t) { return new Color(Vector4.Lerp(a.ToVector4(), b.ToVector4(), t)); }

        public static Color TransparentBlack { get { return new Color(0, 0, 0, 0); } }
        public static Color TransparentWhite { get { return new Color(255, 255, 255, 0); } }
        public static Color White { get { return new Color(255, 255, 255); } }
        public static Color Black { get { return new Color(0, 0, 0); } }
        public static Color Red { get { return new Color(255, 0, 0); } }
        public static Color DarkRed { get { return new Color(139, 0, 0); } }
        public static Color Green { get { return new Color(0, 128, 0); } }
        public static Color LightGreen { get { return new Color(144, 238, 144); } }
        public static Color DarkGreen { get { return new Color(0, 100, 0); } }
        public static Color Lime { get { return new Color(0, 255, 0); } }
        public static Color Blue { get { return new Color(0, 0, 255); } }
        public static Color LightBlue { get { return new Color(173, 216, 230); } }
        public static Color DarkBlue { get { return new Color(0, 0, 139); } }
        public static Color CornflowerBlue { get { return new Color(100, 149, 237); } }
        public static Color Gray { get { return new Color(128, 128, 128); } }
        public static Color LightGray { get { return new Color(211, 211, 211); } }
        public static Color DarkGray { get { return new Color(169, 169, 169); } }
        public static Color Orange { get { return new Color(255, 165, 0); } }
        public static Color DarkOrange { get { return new Color(255, 140, 0); } }
        public static Color Yellow { get { return new Color(255, 255, 0); } }
        public static Color Gold { get { return new Color(255, 215, 0); } }
        public static Color Aqua { get { return new Color(0, 255, 255); } }
        public static Color Cyan { get { return new Color(0, 255, 255); } }
        public static Color DarkCyan { get { return new Color(0, 139, 139); } }
        public static Color Magenta { get { return new Color(255, 0, 255); } }
        public static Color Purple { get { return new Color(128, 0, 128); } }
        public static Color Pink { get { return new Color(255, 192, 203); } }
        public static Color Brown { get { return new Color(165, 42, 42); } }

        public static bool operator ==(Color a, Color b) { return a.R == b.R && a.G == b.G && a.B == b.B && a.A == b.A; }
        public static bool operator !=(Color a, Color b) { return !(a == b); }
        public bool Equals(Color o) { return this == o; }
        public override bool Equals(object o) { return o is Color && this == (Color)o; }
        public override int GetHashCode() { return (int)PackedValue; }
        public override string ToString() { return string.Format(CultureInfo.CurrentCulture, "{{R:{0} G:{1} B:{2} A:{3}}}", R, G, B, A); }
    }

    [Serializable]
    public struct Viewport
    {
        public int X, Y, Width, Height;
        public float MinDepth, MaxDepth;

        public float AspectRatio { get { return Height == 0 ? 0 : Width / (float)Height; } }
        /// <summary>
        /// This stub always returns the full viewport bounds with no margin taken off, while XNA on
        /// Xbox 360 returns a smaller inset title-safe area.
        /// </summary>
        public Rectangle TitleSafeArea { get { return new Rectangle(X, Y, Width, Height); } }

        // Object space -> screen pixels (x, y) and depth (z in MinDepth..MaxDepth).
        public Vector3 Project(Vector3 source, Matrix projection, Matrix view, Matrix world)
        {
            Vector4 v = Vector4.Transform(source, world * view * projection);
            // A W of exactly zero is left undivided in this stub, here and in Unproject; XNA
            // divides whenever W is not close to 1, so a zero W gives infinities there.
            if (v.W != 0) v /= v.W;
            return new Vector3((v.X + 1) * 0.5f * Width + X, (1 - v.Y) * 0.5f * Height + Y, v.Z * (MaxDepth - MinDepth) + MinDepth);
        }
        public Vector3 Unproject(Vector3 source, Matrix projection, Matrix view, Matrix world)
        {
            // When MaxDepth equals MinDepth, this stub passes source.Z through unchanged, where
            // XNA divides by the zero depth range and gets an infinity or NaN.
            float depth = MaxDepth == MinDepth ? source.Z : (source.Z - MinDepth) / (MaxDepth - MinDepth);
            Vector4 v = new Vector4((source.X - X) / Width * 2 - 1, 1 - (source.Y - Y) / Height * 2, depth, 1);
            v = Vector4.Transform(v, Matrix.Invert(world * view * projection));
            if (v.W != 0) v /= v.W;
            return new Vector3(v.X, v.Y, v.Z);
        }
        public override string ToString() { return string.Format(CultureInfo.CurrentCulture, "{{X:{0} Y:{1} Width:{2} Height:{3} MinDepth:{4} MaxDepth:{5}}}", X, Y, Width, Height, MinDepth, MaxDepth); }
    }
}

namespace Microsoft.Xna.Framework.Graphics.PackedVector
{
    // IEEE 754 half precision, rounded to nearest even.
    [Serializable]
    public struct HalfSingle : IEquatable<HalfSingle>
    {
        public ushort PackedValue { get; set; }
        public HalfSingle(float value) : this() { PackedValue = Pack(value); }
        public float ToSingle() { return Unpack(PackedValue); }

        static unsafe ushort Pack(float f)
        {
            uint u = *(uint*)&f, sign = (u >> 16) & 0x8000, mant = u & 0x7FFFFF;
            int exp = (int)((u >> 23) & 0xFF);
            if (exp == 0xFF) return (ushort)(sign | 0x7C00 | (mant != 0 ? 0x200u : 0));
            exp -= 127 - 15;
            if (exp >= 0x1F) return (ushort)(sign | 0x7C00);
            if (exp <= 0)
            {
                if (exp < -10) return (ushort)sign;
                mant |= 0x800000;
                int shift = 14 - exp;
                uint h = mant >> shift, rem = mant & ((1u << shift) - 1), half = 1u << (shift - 1);
                if (rem > half || (rem == half && (h & 1) != 0)) h++;
                return (ushort)(sign | h);
            }
            uint r = (uint)exp << 10 | mant >> 13, low = mant & 0x1FFF;
            if (low > 0x1000 || (low == 0x1000 && (r & 1) != 0)) r++;
            return (ushort)(sign | r);
        }
        static unsafe float Unpack(ushort h)
        {
            uint sign = (uint)(h & 0x8000) << 16, exp = (uint)(h >> 10) & 0x1F, mant = (uint)h & 0x3FF, u;
            if (exp == 0x1F) u = sign | 0x7F800000 | mant << 13;
            else if (exp != 0) u = sign | (exp + 127 - 15) << 23 | mant << 13;
            else if (mant == 0) u = sign;
            else
            {
                int e = -1;
                do { mant <<= 1; e++; } while ((mant & 0x400) == 0);
                u = sign | (uint)(127 - 15 - e) << 23 | (mant & 0x3FF) << 13;
            }
            return *(float*)&u;
        }

        public static bool operator ==(HalfSingle a, HalfSingle b) { return a.PackedValue == b.PackedValue; }
        public static bool operator !=(HalfSingle a, HalfSingle b) { return a.PackedValue != b.PackedValue; }
        public bool Equals(HalfSingle o) { return this == o; }
        public override bool Equals(object o) { return o is HalfSingle && this == (HalfSingle)o; }
        public override int GetHashCode() { return PackedValue; }
        public override string ToString() { return ToSingle().ToString(CultureInfo.CurrentCulture); }
    }
}
