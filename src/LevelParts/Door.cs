using Microsoft.Xna.Framework;

namespace Creed_Arena.LevelParts
{
    /// <summary>
    /// A sliding door leaf: it travels up to travel units along its direction while opening and
    /// back while closing.
    /// </summary>
    public class Door : MovingPart
    {
        float travel;
        float offset;
        float speed;
        Vector3 direction;
        public DoorStatus Status;

        public Door(Vector3 position, float size)
            : base(position, size)
        {
        }

        // snap: place the leaf where the status says (closed at its start, open at full travel).
        public void Initialize(float travel, Vector3 direction, DoorStatus status, bool snap)
        {
            this.travel = travel;
            this.direction = direction;
            Status = status;
            if (snap)
            {
                float wanted = status == DoorStatus.open ? travel : 0;
                base.Move(position + direction * (wanted - offset));
                offset = wanted;
            }
        }

        public void Move(DoorStatus status, float speed)
        {
            Status = status;
            this.speed = speed;
        }

        public void Update(float dt)
        {
            float newOffset = offset;
            // speed is in units per second, dt in milliseconds.
            if (Status == DoorStatus.opening)
            {
                newOffset += speed * dt / 1000;
                if (newOffset >= travel) Status = DoorStatus.open;
            }
            else if (Status == DoorStatus.closing)
            {
                newOffset -= speed * dt / 1000;
                if (newOffset <= 0) Status = DoorStatus.closed;
            }
            if (Status == DoorStatus.open) newOffset = travel;
            if (Status == DoorStatus.closed) newOffset = 0;
            if (newOffset != offset)
                base.Move(position + direction * (newOffset - offset));
            offset = newOffset;
        }
    }
}
