using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace DrDash
{
    class DObject
    {
        public Point position;
        // Where the object stood when the tick began; drawPosition slides from there.
        public Point lastposition;
        public Vector2 drawPosition;
        public float visphase;
        public Direction direction = Direction.None;
        public Direction lastxdirection = Direction.Right;
        public bool falling;
        // The model's list that holds it, which tells its kind; none for the player and the exit.
        public List<DObject> list;

        public DObject(Point position, List<DObject> list)
        {
            this.position = lastposition = position;
            drawPosition = position.ToVector2() * 48;
            this.list = list;
        }
    }
}
