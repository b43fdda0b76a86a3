/*
 * Manages a fixed set of point-sprite particles. AddParticle takes a parked slot and gives its
 * Flame a random direction and spin. Update copies each living Flame's position and colour into
 * the vertex array and parks the sprite again once its Flame dies. Draw sends the whole array,
 * parked slots included, as one additive point list. Allocate creates the storage, effect and
 * texture lazily on the first AddParticle or Update, so name and particleCount must be set before
 * then, and Draw does nothing until that has happened.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Creed_Arena
{
    /// <summary>
    /// A fixed pool of point sprites (texture "Textures/" + name), each moved by a Flame for
    /// lifeSpan ms. A free slot has its sprite parked at Parked; subclasses that move sprites
    /// themselves park their dead ones there too.
    /// </summary>
    public class SpriteParticleCollection
    {
        /// <summary>
        /// A sprite at exactly this position marks a free slot, because AddParticle compares each
        /// position with this value.
        /// </summary>
        public static readonly Vector3 Parked = new Vector3(-1000, -1000, -1000);

        protected CreedArena game;
        // Set by subclasses after this constructor: the arrays are made on first use.
        protected string name;
        protected int particleCount;
        protected VertexPositionColorTexture[] spriteArray;
        protected float lifeSpan = 2000, speed = 0, size = 1;

        Flame[] flames;
        /// <summary>
        /// The slot where the next search for a free slot begins, so slots are handed out in turn
        /// rather than always from slot 0.
        /// </summary>
        int next;
        Effect effect;
        Texture2D texture;
        VertexDeclaration vertexDeclaration;

        public SpriteParticleCollection(CreedArena game)
        {
            this.game = game;
        }

        public SpriteParticleCollection(CreedArena game, string name, int particleCount, float lifeSpan, float speed, float size)
            : this(game)
        {
            this.name = name;
            this.particleCount = particleCount;
            this.lifeSpan = lifeSpan;
            this.speed = speed;
            this.size = size;
        }

        void Allocate()
        {
            // Runs only once. A later change to particleCount has no effect, and a particleCount
            // of 0 gives empty arrays, so AddParticle then always returns -1.
            if (spriteArray != null) return;
            spriteArray = new VertexPositionColorTexture[particleCount];
            flames = new Flame[particleCount];
            for (int i = 0; i < particleCount; i++)
            {
                // Every slot starts parked, so all slots are free.
                spriteArray[i].Position = Parked;
                flames[i] = new Flame();
            }
            effect = game.Content.Load<Effect>("Effects/PointSprite");
            texture = game.Content.Load<Texture2D>("Textures/" + name);
            vertexDeclaration = new VertexDeclaration(game.GraphicsDevice, VertexPositionColorTexture.VertexElements);
        }

        // The slot taken, or -1 when every slot is in use.
        protected internal int AddParticle(Vector3 pos)
        {
            Allocate();
            for (int n = 0; n < particleCount; n++)
            {
                // Wraps around the pool. For example, with particleCount 4 and next 3, the slots
                // tried are 3, 0, 1, 2.
                int i = (next + n) % particleCount;
                if (spriteArray[i].Position != Parked) continue;
                // next can equal particleCount here; the modulo above wraps it on the next call.
                next = i + 1;
                // Subtracting 100 from each random component centres the direction on zero.
                Vector3 dir = new Vector3(game.Random(200) - 100, game.Random(200) - 100, game.Random(200) - 100);
                // All three components can come out zero, and normalizing a zero vector would give
                // NaN components, so that case is left unnormalized.
                if (dir != Vector3.Zero) dir.Normalize();
                // The starting rotation is a random whole number of degrees converted to radians.
                flames[i].Initialize(speed, 1, pos, dir, lifeSpan, MathHelper.ToRadians(game.Random(360)), 0);
                // Moving the sprite off Parked claims the slot at once, so a second AddParticle in
                // the same frame cannot take it again before Update runs.
                spriteArray[i].Position = pos;
                return i;
            }
            return -1;
        }

        public virtual void Update(float dt)
        {
            Allocate();
            for (int i = 0; i < particleCount; i++)
            {
                // Dead flames are skipped, so a slot a subclass is moving itself is not
                // overwritten here.
                if (flames[i].Dead) continue;
                spriteArray[i].Position = flames[i].Update(dt);
                spriteArray[i].Color = flames[i].Color;
                // The sprite is parked after its last position update, so the slot is free again
                // for AddParticle.
                if (flames[i].Dead) spriteArray[i].Position = Parked;
            }
        }

        // Additive point sprites that do not write depth.
        public virtual void Draw(Camera camera, float exposure, Camera directionalCamera)
        {
            // Nothing has been allocated yet, so there is nothing to draw.
            if (spriteArray == null) return;
            GraphicsDevice device = game.GraphicsDevice;
            device.RenderState.PointSpriteEnable = true;
            device.RenderState.AlphaBlendEnable = true;
            device.RenderState.AlphaBlendOperation = BlendFunction.Add;
            device.RenderState.SourceBlend = Blend.SourceAlpha;
            // With SourceAlpha onto One, colours add, so overlapping sprites brighten instead of
            // covering each other.
            device.RenderState.DestinationBlend = Blend.One;
            // Depth writes are turned off so sprites do not hide one another, and they are turned
            // back on after the draw.
            device.RenderState.DepthBufferWriteEnable = false;
            device.VertexDeclaration = vertexDeclaration;

            effect.Parameters["WVPMatrix"].SetValue(camera.ViewProjection);
            effect.Parameters["SpriteTexture"].SetValue(texture);
            effect.Parameters["GlobalSize"].SetValue(size);
            effect.Parameters["exposure"].SetValue(exposure);
            effect.Begin();
            effect.CurrentTechnique.Passes[0].Begin();
            // Sends all particleCount points, parked ones included, in a single call.
            device.DrawUserPrimitives<VertexPositionColorTexture>(PrimitiveType.PointList, spriteArray, 0, spriteArray.Length);
            effect.CurrentTechnique.Passes[0].End();
            effect.End();
            device.RenderState.PointSpriteEnable = false;
            device.RenderState.DepthBufferWriteEnable = true;
        }
    }
}
