namespace DrDash
{
    // Clockwise, so a turn is a step through the first four.
    enum Direction { Up, Right, Down, Left, None }
}
