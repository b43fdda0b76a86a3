/*
 * Splits space into a width by height by depth grid of equal Box cells centred on the origin, and
 * answers collision queries by visiting only the cells a shape covers. AddPoly files each polygon
 * into every cell in its bounds that it intersects, so one polygon can sit in several cells.
 * CalcX, CalcY and CalcZ map a world coordinate to a clamped cell index; both Collision overloads
 * walk those indices and fold each cell's hit into one result through Helper.AdjustScore.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using XNAnimation.Controllers;
using XNAnimation.Effects;

#endregion

namespace Creed_Arena.Collisions
{
    /// <summary>
    /// An octree made of a 3D array of boxes
    /// </summary>
    public class Octtree : CollisionEntity
    {
        /// <summary>
        /// Indexed [x, y, z]; filled once in the constructor.
        /// </summary>
        private Box[,,] boxes;
        private float size;
        private int width, height, depth;
        /// <summary>
        /// Counts polygons AddPoly rejected because their plane's D was NaN.
        /// </summary>
        private int illegalCount = 0;

        public Octtree(int width, int height, int depth, float size)
        {
            this.size = size;
            this.width = width;
            this.height = height;
            this.depth = depth;

            boxes = new Box[width, height, depth];

            // initialize the boxes
            Vector3 pos;
            for (int w = 0; w < width; w++)
            {
                for (int h = 0; h < height; h++)
                {
                    for (int d = 0; d < depth; d++)
                    {
                        // Cell w gets the position (w - width/2) * size, using integer division;
                        // with width 10 and size 2, cell 0 is at -10 and cell 9 at 8.
                        pos = new Vector3(w-width/2, h-height/2, d-depth/2);
                        pos *= size;
                        boxes[w,h,d] = new Box(pos, size);
                    }
                }
            }
        }

        /// <summary>
        /// Add a polygon 
        /// </summary>
        /// <param name="verts"></param>
        public override void AddPoly(Vector3[] verts)
        {
            // create polygon
            Primitive poly = new Primitive(verts);
            // Polygons whose plane D is NaN are counted and dropped instead of being filed into
            // any cell.
            if (float.IsNaN(poly.plane.D))
            {
                illegalCount++;
                return;
            }

            // add the primitive to all boxes it intersects
            for (int x = CalcX(poly.box.Min.X); x <= CalcX(poly.box.Max.X); x++)
            {
                for (int y = CalcY(poly.box.Min.Y); y <= CalcY(poly.box.Max.Y); y++)
                {
                    for (int z = CalcZ(poly.box.Min.Z); z <= CalcZ(poly.box.Max.Z); z++)
                    {
                        // The index range comes from the polygon's bounding box, so a cell inside
                        // that range is still skipped when the polygon itself does not intersect
                        // it.
                        if (poly.Intersects(boxes[x,y,z].boundingBox, Vector3.Up) != null)
                           boxes[x,y,z].AddPrimitive(poly);
                    }
                }
            }
        }

        /// <summary>
        /// Get the array index of x
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        private int CalcX(float x)
        {
            // Inverts the constructor's placement: with size 2 and width 10, x = 3.2 gives
            // Round(1.6) = 2, plus 5 = 7, the cell at 4. Math.Round rounds halves to even.
            // Out-of-range coordinates are clamped to the edge cells, so points outside the grid
            // still land in a cell.
            int ind = (int)Math.Round(x / size) + width / 2;
            if (ind < 0)
                ind = 0;
            if (ind >= width)
                ind = width - 1;
            return ind;
        }

        /// <summary>
        /// Get the array index of y
        /// </summary>
        /// <param name="y"></param>
        /// <returns></returns>
        private int CalcY(float y)
        {
            int ind = (int)Math.Round(y / size) + height / 2;
            if (ind < 0)
                ind = 0;
            if (ind >= height)
                ind = height - 1;
            return ind;
        }


        /// <summary>
        /// Gets the array index of z
        /// </summary>
        /// <param name="z"></param>
        /// <returns></returns>
        private int CalcZ(float z)
        {
            int ind = (int)Math.Round(z / size) + depth / 2;
            if (ind < 0)
                ind = 0;
            if (ind >= depth)
                ind = depth - 1;
            return ind;
        }


        /// <summary>
        /// Check if a bounding box collided with something
        /// </summary>
        /// <param name="bb"></param>
        /// <returns></returns>
        public override Vector3? Collision(BoundingBox bb, Vector3 direction)
        {
            // Visits every cell from the clamped indices of bb's minimum to those of its maximum;
            // score and result carry the best hit that Helper.AdjustScore keeps across cells.
            Vector3? result = null;
            float score = 0;

            // check each primitive inside the bounding box
            for (int x = CalcX(bb.Min.X); x <= CalcX(bb.Max.X); x++)
            {
                for (int y = CalcY(bb.Min.Y); y <= CalcY(bb.Max.Y); y++)
                {
                    for (int z = CalcZ(bb.Min.Z); z <= CalcZ(bb.Max.Z); z++)
                    {                       
                        // process the collision
                        Vector3? col = boxes[x, y, z].Collision(bb, direction);
                        Helper.AdjustScore(col, direction, ref score, ref result);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Marches a point from the ray origin by one ray.Direction per step, so the step length
        /// equals the direction vector's length. A newly entered cell is tested only if the ray
        /// meets its box; lastBox stops the same cell being tested on consecutive steps.
        /// </summary>
        public override Vector3? Collision(Ray ray)
        {
            Vector3? result = null;
            float score = 0;
            Vector3 point = ray.Position;
            bool done = false;
            Box lastBox = null;
            while(!done)
            {
                int x = CalcX(point.X);
                int y = CalcY(point.Y);
                int z = CalcZ(point.Z);

                Box curBox = boxes[x, y, z];
                if(curBox != lastBox)
                {
                    if(ray.Intersects(curBox.boundingBox) != null)
                    {
                        Vector3? col = boxes[x, y, z].Collision(ray);
                        if (col != null && float.IsNaN(col.Value.X)) 
                            throw new OutOfMemoryException();
                        Helper.AdjustScore(col, ray.Direction, ref score, ref result);
                    }

                    lastBox = curBox;                
                }
                
                
                point = point + ray.Direction;
                // The walk ends when the point passes half the grid's extent on any axis, beyond
                // ±10 for width 10 and size 2, or as soon as any cell has produced a result.
                if (point.X < (-width * size) / 2 || point.X > (width * size) / 2)
                    done = true;
                if (point.Y < (-height * size) / 2 || point.Y > (height * size) / 2)
                    done = true;
                if (point.Z < (-depth * size) / 2 || point.Z > (depth * size) / 2)
                    done = true;

                if (result != null)
                    done = true; 
            }
            return result;
        }
    }
}
