using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Xna.Framework;

namespace Creed_Arena
{
    /// <summary>
    /// The CPU players' routes of one level, read from Content/Waypoints/[level].txt: one point
    /// per line, "type x y z" (type start, normal, jump or finish); each start begins a new route;
    /// # starts a comment. A level without a file has no routes.
    /// </summary>
    public class WaypointSystem
    {
        string levelName;
        Vector3 offset;
        List<List<Waypoint>> routes = new List<List<Waypoint>>();

        public WaypointSystem(CreedArena game, string levelName)
            : this(game, levelName, Vector3.Zero)
        {
        }

        public WaypointSystem(CreedArena game, string levelName, Vector3 offset)
        {
            this.levelName = levelName;
            this.offset = offset;
            Initialize();
        }

        // (Re)reads the routes; the constructor already did, so a system built after
        // Level.Initialize is usable too.
        public void Initialize()
        {
            routes.Clear();
            string path = Path.Combine(Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Content"), "Waypoints"), levelName + ".txt");
            if (!File.Exists(path)) return;
            foreach (string line in File.ReadAllLines(path))
            {
                string[] fields = line.Split(new[] { '#' })[0].Split(new[] { ' ', '\t', ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (fields.Length < 4) continue;
                Waypoint wp = new Waypoint();
                wp.type = (WaypointType)Enum.Parse(typeof(WaypointType), fields[0], true);
                wp.position = offset + new Vector3(float.Parse(fields[1], CultureInfo.InvariantCulture),
                    float.Parse(fields[2], CultureInfo.InvariantCulture), float.Parse(fields[3], CultureInfo.InvariantCulture));
                if (wp.type == WaypointType.start || routes.Count == 0) routes.Add(new List<Waypoint>());
                routes[routes.Count - 1].Add(wp);
            }
        }

        // Without routes: routeNum -1 and a finish point where the asker stands, so it carries on.
        public Waypoint GetClosestStartPoint(Vector3 position, out int routeNum)
        {
            routeNum = -1;
            float best = float.MaxValue;
            for (int i = 0; i < routes.Count; i++)
            {
                float d = Vector3.Distance(position, routes[i][0].position);
                if (d < best) { best = d; routeNum = i; }
            }
            if (routeNum == -1) return new Waypoint { position = position, type = WaypointType.finish };
            return routes[routeNum][0];
        }

        // The point after current on the route; the last point stays; an unknown route ends here.
        public Waypoint GetNextPoint(int routeNum, Waypoint current)
        {
            if (routeNum < 0 || routeNum >= routes.Count)
                return new Waypoint { position = current.position, type = WaypointType.finish };
            List<Waypoint> route = routes[routeNum];
            int i = route.FindIndex(w => w.position == current.position);
            return route[Math.Min(i + 1, route.Count - 1)];
        }

        public float DistanceXZ(Vector3 a, Vector3 b)
        {
            float dx = b.X - a.X, dz = b.Z - a.Z;
            return (float)Math.Sqrt(dx * dx + dz * dz);
        }

        public Vector3 DirectionXZ(Vector3 from, Vector3 to)
        {
            float d = DistanceXZ(from, to);
            return d < 1e-4f ? Vector3.Zero : new Vector3((to.X - from.X) / d, 0, (to.Z - from.Z) / d);
        }
    }
}
