/*
 * Level wall that moves up or down by travelHeight through MovingPart.Move, with Status recording
 * which way it last went.
 */
using Microsoft.Xna.Framework;

namespace Creed_Arena.LevelParts {
    public class Wall : MovingPart {

        float height;
        float travelHeight = 12;
        public WallStatus Status = WallStatus.up;

        public Wall(Vector3 position, float size)
            : base(position, size) {
        }

        /// <summary>
        /// Sets the travel distance and starting status without moving the wall.
        /// </summary>
        public void Initialize(float travelHeight, WallStatus status) {
            this.travelHeight = travelHeight;
            Status = status;
            if (status == WallStatus.up) height = travelHeight;
            else height = 0;
        }

        // moves the wall up if it is down and vice versa
        public void Invert() {
            if (Status == WallStatus.down) {
                Status = WallStatus.up;
                Move(position + Vector3.Up * travelHeight);
            } else {
                Status = WallStatus.down;
                Move(position + Vector3.Down * travelHeight);
            }
        }

        public void Drop() {
            Status = WallStatus.down;
            Move(position + Vector3.Down * travelHeight);
        }

        public void Update(float dt) {
            
        }
    }
}
