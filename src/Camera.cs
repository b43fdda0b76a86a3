/*
 * Keeps the view and projection matrices for one screen viewport, which the constructor sets to a
 * perspective view of the origin from (0, 20, -20). In two-player mode the constructor halves the
 * aspect ratio and viewport width, and side 1 takes the right half. The Initialize methods switch
 * between perspective and orthographic projection. The Move methods reposition the camera and
 * rebuild. The matrices are cached, so CalcMatricies must run after any field changes before they
 * are read. MoveAim also refreshes Frustrum; the other paths leave it as it was.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Creed_Arena
{
    public class Camera
    {
        private CreedArena game;

        public Vector3 TopDir = Vector3.Up;
        public Matrix View;
        public Matrix Projection;
        public Matrix ViewInverse;
        public Matrix ViewProjection;
        public float NearPlane;
        public float FarPlane;
        public Vector3 Position;
        public Vector3 Target;
        public Vector3 Direction;
        public float FieldOfView;
        public float AspectRatio;
        private bool ortho;
        private float width;
        private float height;
        public BoundingFrustum Frustrum;
        public Viewport Viewport;

        public Camera(CreedArena game,bool twoPlayer,int side)
        {
            this.game = game;
            NearPlane = 0.1f;
            FarPlane = 1000.0f;
            
            Position = new Vector3(0.0f, 20.0f, -20.0f);
            Target = new Vector3(0.0f, 0.0f, 0.0f);
            FieldOfView = 0.8f;
            // For example, a 1280x720 game gives 1.78, or 0.89 in two-player mode, where each
            // viewport is 640 wide and side 1 starts at X = 640.
            AspectRatio = (float)game.Width / (float)game.Height;
            if (twoPlayer)
                AspectRatio /= 2.0f;

            Viewport = game.GraphicsDevice.Viewport;
            if (twoPlayer)
                Viewport.Width = game.Width / 2;
            if (twoPlayer&& side==1)
                Viewport.X = Viewport.Width;

            CalcMatricies();
            Frustrum = new BoundingFrustum(ViewProjection);
        }

        public void InitializeProj(Vector3 position,Vector3 target,float fieldOfView,float aspectRatio)
        {
            Position = position;
            Target = target;
            FieldOfView = fieldOfView;
            AspectRatio = aspectRatio;
            ortho = false;
            CalcMatricies();
        }

        public void InitializeOrtho(Vector3 position, Vector3 target, float width,float height)
        {
            Position = position;
            Target = target;
            this.width = width;
            this.height = height;
            ortho = true;
            CalcMatricies();
        }

        public void MoveAim(Vector3 position,Vector3 target)
        {
            Position = position;
            Target = target;
            Direction = Vector3.Normalize(Target - Position);
            CalcMatricies();
            Frustrum.Matrix = ViewProjection;
        }

        public void MoveRotate(Vector3 position, Vector3 rotation)
        {
            // The vector is rotated about Z, then Y, then X, and Vector3.Left becomes the facing
            // direction. The target sits 50 units along it, but any positive distance gives the
            // same look-at view.
            Matrix matrix = Matrix.CreateRotationZ(rotation.Z) * Matrix.CreateRotationY(rotation.Y) * Matrix.CreateRotationX(rotation.X);
            Vector3 direction = Vector3.Transform(Vector3.Left, matrix);
            Vector3 target = position + direction * 50.0f;
            MoveAim(position, target);
        }

        public void CalcMatricies()
        {
            if (ortho)
                Projection = Matrix.CreateOrthographic(width, height, NearPlane, FarPlane);
            else
                Projection = Matrix.CreatePerspectiveFieldOfView(FieldOfView, AspectRatio, NearPlane, FarPlane);
            // The world up vector is TopDir, so looking straight along it makes the look-at matrix
            // degenerate.
            View = Matrix.CreateLookAt(Position, Target, TopDir);
            ViewInverse = Matrix.Invert(View);
            ViewProjection = View * Projection;
        }

        public void MoveFOV(float d)
        {
            // Only takes a step that keeps FOV between 0.1 and 3.1 radians, so it never reaches pi
            // and can always zoom back.
            if (FieldOfView * d > 0.1f && FieldOfView * d < 3.1f)
            {
                // Field of view is multiplied by d while the near plane and position are divided
                // by it, with position scaled about the origin and the target reset there. With
                // FOV 0.8 and d 1.25 this gives FOV 1.0, near plane 0.08 and a camera 20% closer
                // to the origin.
                FieldOfView *= d;
                NearPlane *= 1.0f / d;
                Position *= 1.0f / d;
                Target = Vector3.Zero;
                CalcMatricies();
            }
        }

        public Vector3 UnProject(Vector3 screenPos)
        {
            // A screen Z of 0 maps to the near plane and 1 to the far plane; the identity world
            // matrix gives a world-space result.
            return Viewport.Unproject(screenPos, Projection, View, Matrix.Identity);
        }
    }
}
