/*
 * Sounds the model asks its observers to play.
 */
namespace DrDash
{
    enum Sound { Dirt, Slide, Boulder, Diamond, Point, Explode }
}
