/*
 * Finds shortest four-way paths for the demo with A* over the model's cells, using Manhattan
 * distance as the estimate and canDashEnter as the test of which cells can be crossed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace DrDash
{
    class PathFinder
    {
        public List<PathElement> pathelements = new List<PathElement>();
        public List<PathElement> pathsolution = new List<PathElement>();

        /// <summary>
        /// A* over the cells the player can enter, one step costing 1. Leaves every cell reached in
        /// pathelements and the path from start to goal in pathsolution; false when there is none.
        /// </summary>
        public bool find(DashModel model, Point start, Point goal)
        {
            pathelements = new List<PathElement>();
            pathsolution = new List<PathElement>();
            Dictionary<Point, PathElement> found = new Dictionary<Point, PathElement>();
            List<PathElement> open = new List<PathElement>();
            add(new PathElement(start, 0, null), found, open);

            while (open.Count > 0)
            {
                // The open list is scanned in full for the lowest steps-so-far plus Manhattan
                // distance to the goal.
                PathElement element = open.MinBy(e => e.g + Math.Abs(goal.X - e.position.X) + Math.Abs(goal.Y - e.position.Y));
                open.Remove(element);
                if (element.position == goal)
                {
                    // Following parents back from the goal and inserting at the front puts the
                    // start, with g 0, first and the goal last; a start equal to the goal gives
                    // one element.
                    for (; element != null; element = element.parent)
                        pathsolution.Insert(0, element);
                    return true;
                }
                for (int d = 0; d < 4; d++)
                {
                    Point p = element.position + DashModel.steps[d];
                    // The goal itself may be entered even when canDashEnter refuses it.
                    if (p != goal && !model.canDashEnter(p))
                        continue;
                    if (!found.TryGetValue(p, out PathElement old))
                        add(new PathElement(p, element.g + 1, element), found, open);
                    else if (old.g > element.g + 1 && open.Contains(old))
                    {
                        // A shorter route to a cell still open updates its cost and parent; cells
                        // already taken off the open list are not revisited.
                        old.g = element.g + 1;
                        old.parent = element;
                    }
                }
            }
            return false;
        }

        private void add(PathElement element, Dictionary<Point, PathElement> found, List<PathElement> open)
        {
            found[element.position] = element;
            pathelements.Add(element);
            open.Add(element);
        }
    }
}
