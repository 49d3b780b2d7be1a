/*
 * Converts between a doubled coordinate grid and the ordinary grid for ints, Points and
 * Rectangles. Doubling multiplies by two, and halving uses integer division, which truncates
 * toward zero.
 */
using System.Linq;
using Microsoft.Xna.Framework;

namespace Quaronix.Flex
{
    public static class DMath
    {
        public static int FromD(int dValue)
        {
            return dValue / 2;
        }

        public static int DFrom(int from)
        {
            return from * 2;
        }

        public static Point FromD(Point dValue)
        {
            return new Point(FromD(dValue.X), FromD(dValue.Y));
        }

        public static Point DFrom(Point value)
        {
            return new Point(DFrom(value.X), DFrom(value.Y));
        }

        public static int CornerFromD(int dValue)
        {
            // Halves while rounding up for positive values: 5 gives 4/2+1 = 3, 4 gives 3/2+1 = 2,
            // and 1 gives 1. For 0, C# truncates -1/2 to 0, so the result is 1 rather than 0.
            return (dValue - 1) / 2 + 1;
        }

        public static Point CornerFromD(Point dPoint)
        {
            return new Point(CornerFromD(dPoint.X), CornerFromD(dPoint.Y));
        }

        public static Point CenterFromD(Point dPoint)
        {
            return new Point(dPoint.X / 2, dPoint.Y / 2);
        }

        public static Rectangle DFrom(Rectangle boundaries)
        {
            return new Rectangle(DFrom(boundaries.X), DFrom(boundaries.Y),
                DFrom(boundaries.Width), DFrom(boundaries.Height));
        }
    }
}
