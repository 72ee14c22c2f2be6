/*
 * One cell of a path search: g counts steps from the start, parent is the cell before.
 */
using Microsoft.Xna.Framework;

namespace DrDash
{
    class PathElement
    {
        public Point position;
        public int g;
        public PathElement parent;

        public PathElement(Point position, int g, PathElement parent)
        {
            this.position = position;
            this.g = g;
            this.parent = parent;
        }
    }
}
