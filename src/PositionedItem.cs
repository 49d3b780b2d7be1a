/*
 * Abstract base that gives every positioned item a settable grid Location.
 */
using Microsoft.Xna.Framework;

namespace Quaronix.Flex
{
    public abstract class PositionedItem
    {
        public Point Location { get; set; }
    }
}
