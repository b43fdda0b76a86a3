/*
 * Status enums for doors, lifts and walls, with transitional door and lift states.
 */
namespace Creed_Arena.LevelParts
{
    public enum DoorStatus
    {
        open, closed, opening, closing
    }

    public enum LiftStatus
    {
        down, up, goingDown, goingUp
    }

    public enum WallStatus
    {
        down, up
    }
}
