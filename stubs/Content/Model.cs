// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Graphics models and vertex/index buffers (written from the game's call sites): placeholder models hold real geometry (a flat floor) for the game's collision code; drawing draws nothing.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using XNAnimation.Effects;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum BufferUsage { None, WriteOnly, Points }

    // Keeps its contents as bytes; GetData/SetData copy arrays of primitive element types (byte, short, float...).
    public abstract class GraphicsBuffer : IDisposable
    {
        internal byte[] Bytes;
        protected GraphicsBuffer(GraphicsDevice graphicsDevice, int sizeInBytes) { GraphicsDevice = graphicsDevice; Bytes = new byte[sizeInBytes]; }
        public GraphicsDevice GraphicsDevice { get; private set; }
        public int SizeInBytes { get { return Bytes.Length; } }
        public bool IsDisposed { get; private set; }
        public void GetData<T>(T[] data) where T : struct { Buffer.BlockCopy(Bytes, 0, data, 0, Math.Min(Bytes.Length, Buffer.ByteLength(data))); }
        public void SetData<T>(T[] data) where T : struct { Buffer.BlockCopy(data, 0, Bytes, 0, Math.Min(Bytes.Length, Buffer.ByteLength(data))); }
        /// <summary>
        /// Only the flag is set here; XNA's Dispose also releases the buffer's device resource.
        /// </summary>
        public void Dispose() { IsDisposed = true; }
    }

    public class VertexBuffer : GraphicsBuffer
    {
        /// <summary>
        /// The usage argument is ignored here, whereas XNA keeps it in the buffer's BufferUsage
        /// property.
        /// </summary>
        public VertexBuffer(GraphicsDevice graphicsDevice, int sizeInBytes, BufferUsage usage) : base(graphicsDevice, sizeInBytes) { }
    }

    public class IndexBuffer : GraphicsBuffer
    {
        /// <summary>
        /// The usage and element size arguments are ignored here; XNA keeps them in the BufferUsage
        /// and IndexElementSize properties.
        /// </summary>
        public IndexBuffer(GraphicsDevice graphicsDevice, int sizeInBytes, BufferUsage usage, IndexElementSize elementSize) : base(graphicsDevice, sizeInBytes) { }
    }

    public enum IndexElementSize { SixteenBits, ThirtyTwoBits }

    public class ModelBone
    {
        internal ModelBone(string name, int index, ModelBone parent) { Name = name; Index = index; Parent = parent; Transform = Matrix.Identity; }
        public string Name { get; private set; }
        public int Index { get; private set; }
        public ModelBone Parent { get; private set; }
        public Matrix Transform { get; set; }
    }

    // Any bone name asked for exists: a missing one is added as a child of the root bone, at identity.
    public class ModelBoneCollection : ReadOnlyCollection<ModelBone>
    {
        internal ModelBoneCollection() : base(new List<ModelBone>()) { }
        /// <summary>
        /// A name that is not present is added as a new bone under the root here, unlike XNA, which
        /// throws KeyNotFoundException.
        /// </summary>
        public ModelBone this[string name]
        {
            get
            {
                lock (Items)
                {
                    foreach (ModelBone b in Items) if (b.Name == name) return b;
                    var n = new ModelBone(name, Items.Count, Items.Count > 0 ? Items[0] : null);
                    Items.Add(n);
                    return n;
                }
            }
        }
    }

    public class ModelMeshPart
    {
        public int BaseVertex { get; internal set; }
        public int NumVertices { get; internal set; }
        public int PrimitiveCount { get; internal set; }
        public int StartIndex { get; internal set; }
        public int StreamOffset { get; internal set; }
        public int VertexStride { get; internal set; }
        public VertexDeclaration VertexDeclaration { get; internal set; }
        public Effect Effect { get; set; }
        public object Tag { get; set; }
    }

    public class ModelMeshPartCollection : ReadOnlyCollection<ModelMeshPart>
    {
        internal ModelMeshPartCollection(IList<ModelMeshPart> parts) : base(parts) { }
    }

    public class ModelEffectCollection : ReadOnlyCollection<Effect>
    {
        internal ModelEffectCollection(IList<Effect> effects) : base(effects) { }
    }

    public class ModelMesh
    {
        internal ModelMesh(string name, BoundingSphere sphere, ModelBone parentBone, VertexBuffer vb, IndexBuffer ib, IList<ModelMeshPart> parts)
        {
            Name = name; BoundingSphere = sphere; ParentBone = parentBone; VertexBuffer = vb; IndexBuffer = ib;
            MeshParts = new ModelMeshPartCollection(parts);
        }
        public string Name { get; private set; }
        public BoundingSphere BoundingSphere { get; private set; }
        public ModelBone ParentBone { get; private set; }
        public VertexBuffer VertexBuffer { get; private set; }
        public IndexBuffer IndexBuffer { get; private set; }
        public ModelMeshPartCollection MeshParts { get; private set; }
        // The parts' current effects, one per part.
        public ModelEffectCollection Effects
        {
            get { var l = new List<Effect>(); foreach (ModelMeshPart p in MeshParts) l.Add(p.Effect); return new ModelEffectCollection(l); }
        }
        public object Tag { get; set; }
        /// <summary>
        /// Both Draw overloads do nothing here, unlike XNA, which draws each mesh part with its
        /// effect.
        /// </summary>
        public void Draw() { }
        public void Draw(SaveStateMode saveStateMode) { }
    }

    // Indexing by name gives the same instance as enumeration.
    public class ModelMeshCollection : ReadOnlyCollection<ModelMesh>
    {
        internal ModelMeshCollection(IList<ModelMesh> meshes) : base(meshes) { }
        public ModelMesh this[string name]
        {
            get
            {
                foreach (ModelMesh m in Items) if (m.Name == name) return m;
                throw new KeyNotFoundException("No mesh named " + name);
            }
        }
    }

    public class Model
    {
        // Placeholder floor: a flat square at height 0 from -FloorHalfSize to FloorHalfSize in X and Z,
        // FloorCells x FloorCells quads of two triangles, normals up.
        public const float FloorHalfSize = 500;
        public const int FloorCells = 10;
        // Vertex layout of the placeholder: position, normal, texture coordinate.
        public const int PlaceholderVertexStride = 32;
        // Door meshes the game's four-door arenas look up by name; they have no parts (no geometry).
        static readonly string[] DoorNames = { "D_Door_N_R", "D_Door_N_L", "D_Door_E_R", "D_Door_E_L", "D_Door_S_R", "D_Door_S_L", "D_Door_W_R", "D_Door_W_L" };
        // The parts that some levels' code indexes, also part-less: keg zones (one a team) of the keg
        // levels, the Fort's walls, Kegs2's teleport bones and Kegs3's flinger bones.
        static readonly string[] ZoneNames = { "K_Zone_1", "K_Zone_2", "K_Zone_3" }, WallNames = { "W_Wall_N", "W_Wall_E", "W_Wall_S", "W_Wall_W" };
        static readonly string[] KegLevels = { "Models/Kegs1", "Models/Kegs2", "Models/Kegs3", "Models/TF2" };

        internal Model(IList<ModelMesh> meshes, ModelBoneCollection bones) { Meshes = new ModelMeshCollection(meshes); Bones = bones; Root = bones[0]; }

        public ModelMeshCollection Meshes { get; private set; }
        public ModelBoneCollection Bones { get; private set; }
        public ModelBone Root { get; private set; }
        public object Tag { get; set; }

        public void CopyAbsoluteBoneTransformsTo(Matrix[] destinationBoneTransforms)
        {
            // A destination array shorter than the bone count is filled only up to its length
            // here, while XNA throws for it.
            int n = Math.Min(destinationBoneTransforms.Length, Bones.Count);
            for (int i = 0; i < n; i++)
            {
                ModelBone b = Bones[i];
                destinationBoneTransforms[i] = b.Parent == null ? b.Transform : b.Transform * destinationBoneTransforms[b.Parent.Index];
            }
        }

        public void CopyBoneTransformsTo(Matrix[] destinationBoneTransforms)
        {
            // A short array is filled only up to its length here, where XNA throws instead.
            for (int i = 0; i < Math.Min(destinationBoneTransforms.Length, Bones.Count); i++) destinationBoneTransforms[i] = Bones[i].Transform;
        }

        // The floor mesh "Floor" carrying a SkinnedModelBasicEffect; a skinned one (levels are) adds the level parts above
        // around it (the placeholder for skinned models, which the game's levels are).
        internal static Model CreatePlaceholder(GraphicsDevice device, string skinnedName)
        {
            int side = FloorCells + 1;
            var vb = new VertexBuffer(device, side * side * PlaceholderVertexStride, BufferUsage.None);
            var vf = new float[side * side * PlaceholderVertexStride / 4];
            for (int z = 0; z < side; z++)
                for (int x = 0; x < side; x++)
                {
                    int o = (z * side + x) * PlaceholderVertexStride / 4;
                    vf[o] = -FloorHalfSize + 2 * FloorHalfSize * x / FloorCells;
                    vf[o + 2] = -FloorHalfSize + 2 * FloorHalfSize * z / FloorCells;
                    vf[o + 4] = 1;
                    vf[o + 6] = (float)x / FloorCells;
                    vf[o + 7] = (float)z / FloorCells;
                }
            vb.SetData(vf);
            var ix = new short[FloorCells * FloorCells * 6];
            int k = 0;
            for (int z = 0; z < FloorCells; z++)
                for (int x = 0; x < FloorCells; x++)
                {
                    short a = (short)(z * side + x), b = (short)(a + 1), c = (short)(a + side), d = (short)(c + 1);
                    // Wound so that Plane(v0, v1, v2) faces up.
                    ix[k++] = a; ix[k++] = c; ix[k++] = b;
                    ix[k++] = b; ix[k++] = c; ix[k++] = d;
                }
            var ib = new IndexBuffer(device, ix.Length * 2, BufferUsage.None, IndexElementSize.SixteenBits);
            ib.SetData(ix);

            var decl = new VertexDeclaration(device, new[]
            {
                new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
                new VertexElement(0, 12, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Normal, 0),
                new VertexElement(0, 24, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
            });
            var effect = new SkinnedModelBasicEffect(device, null);
            effect.DiffuseMap = new Texture2D(device, Content.ContentManager.PlaceholderSize, Content.ContentManager.PlaceholderSize);
            effect.DiffuseMapEnabled = true;
            var part = new ModelMeshPart
            {
                BaseVertex = 0, NumVertices = side * side, PrimitiveCount = FloorCells * FloorCells * 2, StartIndex = 0,
                StreamOffset = 0, VertexStride = PlaceholderVertexStride, VertexDeclaration = decl, Effect = effect,
            };

            var bones = new ModelBoneCollection();
            ModelBone root = bones["Root"];
            var meshes = new List<ModelMesh>
            {
                new ModelMesh("Floor", new BoundingSphere(Vector3.Zero, FloorHalfSize * (float)Math.Sqrt(2)), root, vb, ib, new[] { part }),
            };
            if (skinnedName != null)
                for (int i = 0; i < DoorNames.Length; i++)
                {
                    // Leaf pairs 1.5 apart on the north, east, south and west edges, 30 units out.
                    Vector3 c = Vector3.Transform(new Vector3(i % 2 == 0 ? 0.75f : -0.75f, 1, -30), Matrix.CreateRotationY(-MathHelper.PiOver2 * (i / 2)));
                    meshes.Add(new ModelMesh(DoorNames[i], new BoundingSphere(c, 1), root, vb, ib, new ModelMeshPart[0]));
                }
            if (Array.IndexOf(KegLevels, skinnedName) >= 0)
                for (int i = 0; i < ZoneNames.Length; i++)
                    meshes.Add(new ModelMesh(ZoneNames[i], new BoundingSphere(Vector3.Transform(new Vector3(0, 0, -20), Matrix.CreateRotationY(MathHelper.TwoPi * i / 3)), 3), root, vb, ib, new ModelMeshPart[0]));
            if (skinnedName == "Models/Fort")
                for (int i = 0; i < WallNames.Length; i++)
                    meshes.Add(new ModelMesh(WallNames[i], new BoundingSphere(Vector3.Transform(new Vector3(0, 1, -25), Matrix.CreateRotationY(-MathHelper.PiOver2 * i)), 1), root, vb, ib, new ModelMeshPart[0]));
            for (int i = 0; i < 4; i++)
                if (skinnedName == "Models/Kegs2" || (skinnedName == "Models/Kegs3" && i < 2))
                    bones[(skinnedName == "Models/Kegs2" ? "TELEPORT_" : "FLINGER_") + i].Transform = Matrix.CreateTranslation(Vector3.Transform(new Vector3(28, 0, 28), Matrix.CreateRotationY(MathHelper.PiOver2 * i)));
            return new Model(meshes, bones);
        }
    }
}
