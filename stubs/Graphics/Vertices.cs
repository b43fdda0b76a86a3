// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Graphics vertex declarations and vertex types (written from the game's call sites).
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    public class VertexDeclaration : IDisposable
    {
        readonly VertexElement[] elements;
        public GraphicsDevice GraphicsDevice { get; private set; }
        public bool IsDisposed { get; private set; }
        public VertexDeclaration(GraphicsDevice graphicsDevice, VertexElement[] elements) { GraphicsDevice = graphicsDevice; this.elements = (VertexElement[])elements.Clone(); }
        public VertexElement[] GetVertexElements() { return (VertexElement[])elements.Clone(); }
        public void Dispose() { IsDisposed = true; }
    }

    public struct VertexElement
    {
        public short Stream, Offset;
        public VertexElementFormat VertexElementFormat;
        public VertexElementMethod VertexElementMethod;
        public VertexElementUsage VertexElementUsage;
        public byte UsageIndex;
        public VertexElement(short stream, short offset, VertexElementFormat elementFormat, VertexElementMethod elementMethod, VertexElementUsage elementUsage, byte usageIndex)
        {
            Stream = stream; Offset = offset; VertexElementFormat = elementFormat; VertexElementMethod = elementMethod; VertexElementUsage = elementUsage; UsageIndex = usageIndex;
        }
    }

    [Serializable]
    public struct VertexPositionColorTexture
    {
        public Vector3 Position;
        public Color Color;
        public Vector2 TextureCoordinate;
        public const int SizeInBytes = 24;
        public static readonly VertexElement[] VertexElements =
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0),
            new VertexElement(0, 16, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
        };
        public VertexPositionColorTexture(Vector3 position, Color color, Vector2 textureCoordinate) { Position = position; Color = color; TextureCoordinate = textureCoordinate; }
    }
}
