/*
 * Mutable holder that pairs a grid position with a direction; it has no behaviour beyond storing
 * both.
 */
namespace GLib
{
    public class MouseEdge
    {
        public Vector2i Position { get; set; }
        public Direction Direction { get; set; }

        public MouseEdge(Vector2i position, Direction direction)
        {
            Position = position;
            Direction = direction;
        }
    }
}
