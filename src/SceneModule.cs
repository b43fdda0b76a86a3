/*
 * Owns the live scene of a match: the level, sky, actors, guns and the collision data built from
 * level meshes, and runs each frame through them. Update advances guns, actors and the level, then
 * FinishUpdate moves dead guns into the DeadGuns pool and queued NewActors into Actors, so neither
 * list changes while Update loops over it. Draw renders a low or high HDR pass with one
 * skinned-model effect, and DrawDepthImmediate fills directional shadow depth. Collision queries
 * check the static octtree and every MovingPart, and guns are reused from DeadGuns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using XNAnimation;
using XNAnimation.Effects;
using System.Diagnostics;
using Creed_Arena.Actors;
using Creed_Arena.Levels;
using Creed_Arena.LevelParts;
using Creed_Arena.Collisions;
using Creed_Arena.Guns;
using Creed_Arena.Players;

namespace Creed_Arena
{
    public class SceneModule
    {
        CreedArena game;
        public ContentManager Content;
        public List<Actor> Actors;
        /// <summary>
        /// Actors waiting to join; FinishUpdate appends them to Actors in queue order, so they are
        /// updated from the next Update on.
        /// </summary>
        public List<Actor> NewActors;
        public Level Level;
        Material lastMat;
        /// <summary>
        /// Collision polygons of the static level; each MovingPart holds its own polygons and is
        /// queried next to it.
        /// </summary>
        Octtree octtree;
        public List<MovingPart> MovingParts;
        public SkyDome SkyDome;

        public const bool MultiThreading = false;
        ThreadWorker[] threadWorkers;
        /// <summary>
        /// One ThreadWorker is built per entry in Initialize, and KillThreads stops the same count.
        /// </summary>
        int[] cores = new int[]{ 5, 3, 1 };

        /// <summary>
        /// Guns holds live guns; DeadGuns is the pool of killed guns that the recycling methods
        /// hand out again.
        /// </summary>
        public List<Gun> Guns, DeadGuns;
        public List<Vector3> GunSpawnPoints;

        public float DT;

        SkinnedModelBasicEffect basicEffect;

        public SceneModule(CreedArena game, Level level, string skyName)
        {
            this.game = game;

            Content = new ContentManager(game.Services, "Content");
            this.Level = level;
            Actors = new List<Actor>();
            NewActors = new List<Actor>();
            SkyDome = new SkyDome(game, skyName, false);
            octtree = new Octtree(73, 20, 73, 1);
            MovingParts = new List<MovingPart>();
            Guns = new List<Gun>();
            DeadGuns = new List<Gun>();
            GunSpawnPoints = new List<Vector3>();
        }

        /// <summary>
        /// Replaces the tree outright, so polygons added through AddCollisionPolys before the call
        /// are lost; resize before adding level geometry.
        /// </summary>
        public void ResizeOcttree(int width, int height, int depth, int size)
        {
            octtree = new Octtree(width, height, depth, size);
        }

        public void LoadContent()
        {
            Debug.WriteLine("* Loading Level");
            Level.LoadContent(Content);
            Debug.WriteLine("* Loading Skydome");
            SkyDome.LoadContent(Content);
            Debug.WriteLine("* Loading Actors");
            foreach(Actor actor in Actors)
                actor.LoadContent();

            Debug.WriteLine("* Filling Guns");

            // Builds 8 rifles and 4 each of four other gun types, 24 in all; they are not kept
            // here, and the loop below kills every gun then in Guns and moves it into DeadGuns, so
            // the pool starts stocked.
            for(int i=0; i<8; i++)
            {
                new Creed_Arena.Guns.Rifle(game, Vector3.Zero);
            }

            for (int i = 0; i < 4; i++)
            {
                new Creed_Arena.Guns.Launcher(game, Vector3.Zero);
                new Creed_Arena.Guns.PlasmaCannon(game, Vector3.Zero);
                new Creed_Arena.Guns.Shotgun(game, Vector3.Zero);
                new Creed_Arena.Guns.Lightning(game, Vector3.Zero);
            }

            while (Guns.Count > 0)
            {
                Gun g = Guns[0];
                Guns.Remove(g);
                g.Die();
                DeadGuns.Add(g);
            }

            Debug.WriteLine("* Loading Finished");
        }
                
        /// <summary>
        /// Must run before Draw, DrawDepthImmediate or RegisterNewBake, which all use the effect
        /// created here.
        /// </summary>
        public void Initialize()
        {
            basicEffect = new SkinnedModelBasicEffect(game.GraphicsDevice, game.Content.Load<Effect>("Effects/SkinnedModelEffect"));
            basicEffect.AmbientLightColor = game.Renderer.AmbientColor;
            basicEffect.LightEnabled = true;
            basicEffect.DirectionalLightColor = game.Renderer.DirectionalLightColor;
            basicEffect.DirectionalLightDirection = game.Renderer.DirectionalLightDirection;
            // The shadow size is 512 by 1024 when two players share the screen and 1024 by 1024
            // otherwise.
            Vector2 sizeVector = new Vector2(game.TwoPlayer ? 512 : 1024, 1024);
            basicEffect.Parameters["shadowSize"].SetValue(sizeVector);
            lastMat = new Material();
            Level.Initialize();

            threadWorkers = new ThreadWorker[cores.Length];

            for (int i = 0; i < cores.Length; i++)
            {
                threadWorkers[i] = new ThreadWorker(cores[i]);
            }
        }

        /// <summary>
        /// Copies the renderer's current baked shadow map and its camera into the effect; call it
        /// again after each new bake so shading uses the matching pair.
        /// </summary>
        public void RegisterNewBake()
        {
            basicEffect.DirectionalBakeShadowMap = game.Renderer.DirectBakeShader.Map;
            basicEffect.DirectionalBakeViewProjection = game.Renderer.DirectionalBakeCamera.ViewProjection;
        }

        public void WaitForThreads()
        {
        }

        public void FinishUpdate()
        {
            WaitForThreads();
            Level.UpdateFlingers();

            // Walks backwards so removing entry i does not shift entries not yet visited.
            for (int i = Guns.Count - 1; i >= 0; i--)
            {
                if (Guns[i].Dead)
                {
                    DeadGuns.Add(Guns[i]);
                    Guns.Remove(Guns[i]);
                }
            }

            // Moving actors in only here keeps Actors unchanged while Update iterates it.
            while (NewActors.Count > 0)
            {
                Actor a = NewActors[0];
                NewActors.RemoveAt(0);
                Actors.Add(a);
            }

            game.Multiplayer.RemoveDisconnectedPlayers();
        }

        public void Update(float dt)
        {
            // Gun lighting runs even while paused, before the early return below.
            for (int i = 0; i < Guns.Count; i++)
                Guns[i].DoLighting();

            // A zero step, or the menu showing in a game that is not a network game, skips the
            // simulation; in a network game play continues behind the menu.
            if (dt == 0 || (game.InGameMenu.Showing && !game.NetworkGame))
                return;

            DT = dt;
            WaitForThreads();
            
            for (int i = Actors.Count - 1; i >= 0; i--)
            {
                Actor actor = Actors[i];

                actor.Update(dt);
            }

            for (int i = 0; i < Guns.Count; i++)
            {
                if (Guns[i] == null)
                    continue;

                Guns[i].Update(dt);
            }

            Level.Update(dt);
        }

        public void Draw(float exposure, Camera directionalCamera, bool hdrHigh)
        {
            // The low pass clears colour and sets the camera, shadow and exposure parameters; the
            // high pass clears only depth and reuses what the last low pass set, so a low pass
            // must come first.
            if (!hdrHigh)
            {
                game.GraphicsDevice.Clear(Color.Black);

                basicEffect.ViewInverse = game.Camera.ViewInverse;
                basicEffect.ViewProjection = game.Camera.ViewProjection;
                basicEffect.DirectionalShadowMap = game.Renderer.DirectShader.Map;
                basicEffect.Exposure = exposure;
                basicEffect.AmbientLightColor = game.Renderer.AmbientColor;

                basicEffect.DirectionalViewProjection = directionalCamera.ViewProjection;
            }
            else
                game.GraphicsDevice.Clear(ClearOptions.DepthBuffer, Color.Black, 1, 0);

            string lowHigh = hdrHigh ? "High" : "Low";
            basicEffect.CurrentTechnique = basicEffect.Techniques["AnimatedModel" + lowHigh];

            basicEffect.Begin();

            // Depth prepass: the level writes depth through pass 2 with colour writes off, so its
            // colour pass below can test against that depth without writing it.
            if (!hdrHigh)
            {
                game.GraphicsDevice.RenderState.AlphaBlendEnable = false;
                game.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;
                game.GraphicsDevice.RenderState.ColorWriteChannels = ColorWriteChannels.None;

                basicEffect.CurrentTechnique.Passes[2].Begin();

                Level.DrawDepth(basicEffect, true);

                basicEffect.CurrentTechnique.Passes[2].End();
            }

            game.GraphicsDevice.RenderState.ColorWriteChannels = ColorWriteChannels.All;
            game.GraphicsDevice.RenderState.DepthBufferWriteEnable = false;

            basicEffect.CurrentTechnique.Passes[1].Begin();

            Level.Draw(basicEffect, ref lastMat, false);

            // Guns and Rigid actors write depth in pass 1; non-Rigid actors then go through pass 0
            // with alpha blending on.
            game.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;

            foreach (Gun gun in Guns)
                gun.Draw(basicEffect, ref lastMat);

            foreach (Actor a in this.Actors)
            {
                if(a is Rigid)
                    a.Draw(basicEffect, ref lastMat);
            }

            basicEffect.CurrentTechnique.Passes[1].End();

            game.GraphicsDevice.RenderState.AlphaBlendEnable = true;
            basicEffect.CurrentTechnique.Passes[0].Begin();

            foreach (Actor a in this.Actors)
            {
                if(!(a is Rigid))
                    a.Draw(basicEffect, ref lastMat);
            }

            basicEffect.CurrentTechnique.Passes[0].End();

            Level.DrawDistantObjects(exposure);
            // The sky dome is placed 200 units below the camera so it follows the viewer.
            SkyDome.Draw(game.Camera, exposure, game.Camera.Position + Vector3.Down * 200, hdrHigh);

            // Particles and lasers are drawn only in the low pass.
            if (!hdrHigh)
            {
                game.ParticleManager.Draw(game.Camera, exposure, directionalCamera);

                for (int i = 0; i < Guns.Count; i++)
                    Guns[i].DrawLazer(game.Camera, exposure);
            }

            // Last, pass 1 with blending on draws the part of the level selected by the true flag,
            // then the muzzle flashes, over the rest of the scene.
            basicEffect.CurrentTechnique.Passes[1].Begin();
            game.GraphicsDevice.RenderState.AlphaBlendEnable = true;

            Level.Draw(basicEffect, ref lastMat, true);

            for (int j = 0; j < Guns.Count; j++) //Muzzle Flash
                Guns[j].DrawMuzzelFlash(basicEffect, ref lastMat);

            basicEffect.CurrentTechnique.Passes[1].End();

            basicEffect.End();
        }

        /// <summary>
        /// Renders shadow depth from directionalCamera: non-Rigid actors through pass 0, then the
        /// level, Rigid actors and guns through pass 1; Draw picks its technique again on each
        /// call, so the depth technique left set here does not carry over.
        /// </summary>
        public void DrawDepthImmediate(Camera directionalCamera)
        {
            basicEffect.CurrentTechnique = basicEffect.Techniques["AnimatedModel_DepthOnly"];
            basicEffect.DirectionalViewProjection = directionalCamera.ViewProjection;

            basicEffect.Begin();

            basicEffect.CurrentTechnique.Passes[0].Begin();

            for (int i = Actors.Count-1; i >= 0; i--)
                if(!(Actors[i] is Rigid))
                    Actors[i].DrawDepth(basicEffect);

            basicEffect.CurrentTechnique.Passes[0].End();
            basicEffect.CurrentTechnique.Passes[1].Begin();

            Level.DrawDepth(basicEffect, false);

            for (int i = Actors.Count-1; i >= 0; i--)
                if (Actors[i] is Rigid)
                    Actors[i].DrawDepth(basicEffect);

            for (int i = Guns.Count - 1; i >= 0; i--)
                Guns[i].DrawDepth(basicEffect);

            basicEffect.CurrentTechnique.Passes[1].End();

            basicEffect.End();
        }

        /// <summary>
        /// A value of -1 sends the mesh's polygons to the static octtree; any other value is an
        /// index into MovingParts and must already be in range.
        /// </summary>
        public void AddCollisionPolys(ModelMesh mesh, int which)
        {
            if (which == -1)
                Helper.AddCollisionPolys(mesh, octtree);
            else
                Helper.AddCollisionPolys(mesh, MovingParts[which]);
        }

        /// <summary>
        /// Asks the octtree and then each MovingPart; Helper.AdjustScore compares each candidate
        /// with the one kept so far, using the direction, and updates the kept collision and its
        /// score. Returns null when no source reports a hit.
        /// </summary>
        public Vector3? Collision(BoundingBox bb, Vector3 direction)
        {
            Vector3? collision = null;
            float collisionScore = 0;

            Vector3? lastCollide = octtree.Collision(bb, direction);

            Helper.AdjustScore(lastCollide, direction, ref collisionScore, ref collision);

            foreach (MovingPart m in MovingParts)
            {
                lastCollide = m.Collision(bb, direction);
                Helper.AdjustScore(lastCollide, direction, ref collisionScore, ref collision);
            }

            return collision;
        }

        public Vector3? Collision(Ray ray)
        {
            Vector3? collision = null;
            float collisionScore = 0;

            Vector3? lastCollide = octtree.Collision(ray);

            Helper.AdjustScore(lastCollide, ray.Direction, ref collisionScore, ref collision);

            foreach (MovingPart m in MovingParts)
            {
                lastCollide = m.Collision(ray);
                Helper.AdjustScore(lastCollide, ray.Direction, ref collisionScore, ref collision);
            }

            return collision;
        }

        /// <summary>
        /// Skips the asking actor and dead actors, tests overlap against BodyBox, then clips bb to
        /// BodyHitBox and offers both corners of the overlap to AdjustScore.
        /// </summary>
        public Vector3? CollisionActor(BoundingBox bb, Vector3 direction, Actor thisActor)
        {
            Vector3? collision = null;
            float collisionScore = 0;

            foreach (Actor a in game.Scene.Actors)
            {
                if (a == thisActor)
                    continue;

                if (a.Dead)
                    continue;

                if (!bb.Intersects(a.BodyBox))
                    continue;

                Vector3 min = Vector3.Zero;
                Vector3 max = Vector3.Zero;

                // E.g. bb X from 0 to 2 against a hit box X from 1 to 3 gives min.X 1 and max.X 2.
                min.X = Math.Max(bb.Min.X, a.BodyHitBox.Min.X);
                min.Y = Math.Max(bb.Min.Y, a.BodyHitBox.Min.Y);
                min.Z = Math.Max(bb.Min.Z, a.BodyHitBox.Min.Z);

                max.X = Math.Min(bb.Max.X, a.BodyHitBox.Max.X);
                max.Y = Math.Min(bb.Max.Y, a.BodyHitBox.Max.Y);
                max.Z = Math.Min(bb.Max.Z, a.BodyHitBox.Max.Z);

                Helper.AdjustScore(min, direction, ref collisionScore, ref collision);
                Helper.AdjustScore(max, direction, ref collisionScore, ref collision);
            }

            return collision;
        }

        /// <summary>
        /// Keeps the smallest hit distance over all living actors other than thisActor and turns it
        /// into a point along the ray; null when no BodyBox is hit.
        /// </summary>
        public Vector3? CollisionActor(Ray ray, Actor thisActor)
        {
            float? dist = null, lastDist;

            foreach (Actor a in game.Scene.Actors)
            {
                if (a == thisActor)
                    continue;

                if (a.Dead)
                    continue;

                lastDist = ray.Intersects(a.BodyBox);

                if(lastDist != null)
                {
                    if(dist == null || lastDist < dist)
                        dist = lastDist;
                }
            }

            if (dist != null)
                return ray.Position + (float)dist * ray.Direction;

            return null;
        }

        /// <summary>
        /// Picks whichever of the actor and level hits is closer to the ray origin; on equal
        /// distances the level hit wins, e.g. 5 against 5 returns levelCollision.
        /// </summary>
        public Vector3? CollisionAll(Ray ray, Actor thisActor)
        {
            Vector3? actorCollision = CollisionActor(ray, thisActor);
            float? actorDist = null;
            if (actorCollision != null)
                actorDist = Vector3.Distance(ray.Position, (Vector3)actorCollision);

            Vector3? levelCollision = Collision(ray);
            float? levelDist = null;
            if (levelCollision != null)
                levelDist = Vector3.Distance(ray.Position, (Vector3)levelCollision);

            if (actorDist != null && levelDist != null)
            {
                if ((float)actorDist < (float)levelDist)
                    return actorCollision;
                else
                    return levelCollision;
            }
            else if (actorDist != null)
                return actorCollision;
            else if (levelDist != null)
                return levelCollision;

            return null;
        }

        /// <summary>
        /// Runs the actor candidate and then the level candidate through the same AdjustScore
        /// choice as the single-source queries.
        /// </summary>
        public Vector3? CollisionAll(BoundingBox bb, Vector3 direction, Actor thisActor)
        {
            Vector3? collision = null;
            float collisionScore = 0;

            Vector3? col = CollisionActor(bb, direction, thisActor);

            Helper.AdjustScore(col, direction, ref collisionScore, ref collision);

            col = Collision(bb, direction);

            Helper.AdjustScore(col, direction, ref collisionScore, ref collision);

            return collision;
        }

        /// <summary>
        /// Returns the block from the first active barrier, in list order, that reports one, not
        /// the nearest; null when none does.
        /// </summary>
        public Vector3? AIBlock(BoundingBox bb, Vector3 dir)
        {
            Vector3? collision = null;

            foreach (AIBarrier b in Level.AIBarriers)
            {
                if (b.Active)
                {
                    Vector3? block = b.CheckBlock(bb, dir);

                    if (block != null)
                    {
                        return block;
                    }
                }
            }

            return collision;
        }

        /// <summary>
        /// Hands out the first gun of type T found in DeadGuns after calling Recycle on it; this
        /// method does not take it out of DeadGuns itself.
        /// </summary>
        public Gun GetRecycledGun<T>()
            where T : Gun
        {
            Gun g;

            lock (DeadGuns)
            {
                for (int i = 0; i < DeadGuns.Count; i++)
                {
                    if (DeadGuns[i] is T)
                    {
                        g = DeadGuns[i];
                        g.Recycle();
                        return g;
                    }
                }
            }

            return new Creed_Arena.Guns.Rifle(game, Vector3.Zero);
        }

        /// <summary>
        /// Draws random pool entries until one is neither a Rifle nor a Keg, so DeadGuns must hold
        /// at least one such gun for the loop to end; LoadContent puts 16 of them in at the start.
        /// </summary>
        public Gun GetRecycledRandomGun()
        {
            Gun g;

            lock (DeadGuns)
            {
                int i;
                do
                {
                    i = game.Random(game.Scene.DeadGuns.Count);
                    g = game.Scene.DeadGuns[i];
                }
                while (g is Rifle || g is Keg);

                g.Recycle();
                return g;
            }
        }

        /// <summary>
        /// Returns the nearest gun with no owner that is closer than 1000 units, or null; scanning
        /// from the end with a strict comparison, equal distances keep the gun with the higher
        /// index.
        /// </summary>
        public Gun ClosestGroundGun(Vector3 position)
        {
            Gun bestGun = null;
            float bestDist = 1000;

            int max = Guns.Count;

            for (int gunIndex = max - 1; gunIndex >= 0; gunIndex--)
            {
                if (Guns[gunIndex] == null)
                    continue;

                if (Guns[gunIndex].Owner != null)
                    continue;

                float thisDist = Vector3.Distance(Guns[gunIndex].Position, position);
                if (thisDist < bestDist)
                {
                    bestDist = thisDist;
                    bestGun = Guns[gunIndex];
                }
            }

            return bestGun;
        }

        /// <summary>
        /// Stops each thread worker and calls Die on every live gun; guns already in DeadGuns are
        /// left as they are.
        /// </summary>
        public void KillThreads()
        {
            // The workers exist only once Initialize has run; a window closed while the first
            // scene loads has none yet.
            for (int i = 0; threadWorkers != null && i < cores.Length; i++)
            {
                threadWorkers[i].Die();
            }

            foreach (Gun g in Guns)
                g.Die();
        }
    }
}
