/*
 * Small XNA helpers that convert between Point and Vector2 and negate a Point.
 */
using System;
using Microsoft.Xna.Framework;

namespace Quaronix.Flex.Extensions
{
    public static class Extensions
    {
        public static Vector2 ToVector2(this Point point)
        {
            return new Vector2(point.X, point.Y);
        }

        public static Point ToPoint(this Vector2 vector2)
        {
            // The int casts truncate toward zero, so (1.7, -1.7) becomes (1, -1).
            return new Point((int)vector2.X, (int)vector2.Y);
        }

        public static Point Negate(this Point point)
        {
            return Math.Negate(point);
        }
    }
}
