using Microsoft.Xna.Framework;

namespace Quaronix.Flex.LinearAlgebra
{
    /// <summary>
    /// Extension forms of the Math helpers, so points and vectors can be worked on in place.
    /// </summary>
    public static class LinearAlgebra
    {
        public static Point Subtract(this Point initial, Point amount)
        {
            return Math.Subtract(initial, amount);
        }

        public static Vector2 Multiply(this Vector2 vector, float amount)
        {
            return Math.Multiply(vector, amount);
        }
    }
}
