/*
 * A named, spinning marker drawn at a world position in each camera's view. Update follows the
 * position and ages the marker, marking it Dead after lifeSpan unless it is Permanent, and Reset
 * revives it for reuse. Draw projects the point through the HUD for each camera, or only the first
 * when the renderer uses a joint camera, and fades the marker over the second half of its life.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

namespace Creed_Arena
{
    public class Indicator
    {
        CreedArena game;

        string name;
        Texture2D img;
        Color color;
        SpriteFont font;

        Vector3 position;

        float lifeSpan = 4000;
        float lifeTimer;
        public bool Dead;

        public bool Permanent = false;

        public Indicator(CreedArena game, string name, Color color)
        {
            this.game = game;
            this.name = name.ToUpper();
            this.color = color;
            img = game.Content.Load<Texture2D>("textures/indicator");
            font = game.Content.Load<SpriteFont>("fonts/digital");

            lifeTimer = 0;
            Dead = false;
        }

        public void Reset()
        {
            Dead = false;
            lifeTimer = 0;
        }

        public void Update(float dt, Vector3 position)
        {
            if (Dead) return;

            this.position = position;

            lifeTimer += dt;
            if (lifeTimer > lifeSpan && !Permanent) Dead = true;
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            if (Dead) return;

            int cameraCount = game.Cameras.Length;
            if (game.Renderer.JointCam) cameraCount = 1;
            for (int i = 0; i < cameraCount; i++)
            {
                Camera camera = game.Cameras[i];
                Vector2 screenPos = game.HUD.ScreenPos(position, i);
                // A zero screen position is treated as not visible for that camera.
                if (screenPos == Vector2.Zero) continue;
                // Camera 0 skips points to the right of its viewport width, and camera 1 skips
                // points to the left of its viewport X. This keeps one view's marker from being
                // drawn over the other view.
                if (i == 0 && screenPos.X > camera.Viewport.Width ||
                    i == 1 && screenPos.X < camera.Viewport.X) continue;

                float alpha = 1;
                // At lifeTimer 3000 of 4000, alpha is 0.5, and it is halved again below to 0.25.
                if (lifeTimer > lifeSpan / 2 && !Permanent) alpha = 1 - (lifeTimer - lifeSpan / 2) / (lifeSpan / 2);

                Color c = new Color(color, alpha*0.5f);

                spriteBatch.Draw(img, screenPos, null, // Original position, and rectangle
                    c,
                    lifeTimer / 1000, // Angle
                    new Vector2(img.Width / 2, img.Height / 2), // Center of rotaion
                    1, // Scale?
                    SpriteEffects.None, 1);

                Vector2 size = font.MeasureString(name);
                // The name is centred above the sprite and overlaps its top by 10.
                screenPos = new Vector2(screenPos.X - size.X / 2, screenPos.Y - img.Height / 2 - size.Y + 10);
                spriteBatch.DrawString(font, name, screenPos, c);
            }
        }
    }
}
