// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Graphics enumerations (written from the game's call sites).
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum Blend { Zero, One, SourceColor, InverseSourceColor, SourceAlpha, InverseSourceAlpha, DestinationAlpha, InverseDestinationAlpha, DestinationColor, InverseDestinationColor, SourceAlphaSaturation, BlendFactor, InverseBlendFactor }
    public enum BlendFunction { Add, Subtract, ReverseSubtract, Min, Max }
    [Flags] public enum ClearOptions { Target = 1, DepthBuffer = 2, Stencil = 4 }
    [Flags] public enum ColorWriteChannels { None = 0, Red = 1, Green = 2, Blue = 4, Alpha = 8, All = 15 }
    public enum CompareFunction { Never, Less, Equal, LessEqual, Greater, NotEqual, GreaterEqual, Always }
    /// <summary>
    /// Clockwise and CounterClockwise are extra aliases of CullClockwiseFace and
    /// CullCounterClockwiseFace, which are the only face names in XNA's CullMode.
    /// </summary>
    public enum CullMode { None, Clockwise, CullClockwiseFace = Clockwise, CounterClockwise, CullCounterClockwiseFace = CounterClockwise }
    public enum FillMode { Point, WireFrame, Solid }
    public enum DepthFormat { Unknown, Depth15Stencil1, Depth16, Depth24, Depth24Stencil4, Depth24Stencil8, Depth24Stencil8Single, Depth32 }
    public enum MultiSampleType { None, NonMaskable, TwoSamples, ThreeSamples, FourSamples, EightSamples, SixteenSamples }
    public enum PrimitiveType { PointList, LineList, LineStrip, TriangleList, TriangleStrip, TriangleFan }
    public enum RenderTargetUsage { DiscardContents, PreserveContents, PlatformContents }
    public enum SaveStateMode { None, SaveState }
    public enum SpriteBlendMode { None, AlphaBlend, Additive }
    [Flags] public enum SpriteEffects { None = 0, FlipHorizontally = 1, FlipVertically = 2 }
    public enum SpriteSortMode { Deferred, Immediate, Texture, BackToFront, FrontToBack }
    public enum SurfaceFormat { Unknown, Color, Bgr32, Bgra5551, Bgr565, Bgra4444, Alpha8, Single, HalfSingle, Vector2, Vector4, HalfVector2, HalfVector4, Rgba1010102, Rgba64, Depth24, Dxt1, Dxt3, Dxt5 }
    [Flags] public enum TextureUsage { None = 0, AutoGenerateMipMap = 1, Linear = 2, Tiled = 4 }
    public enum TextureFilter { None, Point, Linear, Anisotropic }
    public enum TextureAddressMode { Wrap, Mirror, Clamp, Border, MirrorOnce }
    public enum VertexElementFormat { Single, Vector2, Vector3, Vector4, Color, Byte4, Short2, Short4, NormalizedShort2, NormalizedShort4, HalfVector2, HalfVector4, Unused }
    public enum VertexElementMethod { Default, UV, LookUp, LookUpPresampled }
    public enum VertexElementUsage { Position, BlendWeight, BlendIndices, Normal, PointSize, TextureCoordinate, Tangent, Binormal, TessellateFactor, Color, Fog, Depth, Sample }
}
