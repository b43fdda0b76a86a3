/*
 * Flag set for level part kinds, plus the waypoint record of position, color and kind.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Creed_Arena.LevelParts;

namespace Creed_Arena
{
    /// <summary>
    /// Each kind is a distinct power of two, so kinds combine. For example, Lift | Wall is 5.
    /// </summary>
    [Flags]
    enum PartType
    {
        Normal = 0,
        Lift = 1,
        Door = 2,
        Wall = 4,
        AIBarrier = 8,
        KegZone = 16,
        Flinger = 32,
        Teleport = 64,
        Transperant = 128,
        Distant = 256,
        Barrier = 512
    }

    public enum WaypointType
    {
        start, normal, jump, finish
    }

    public struct Waypoint
    {
        public Vector3 position;
        public Color color;
        public WaypointType type;
    }
}
