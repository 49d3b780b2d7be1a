/*
 * Integer and floating-point geometry helpers on XNA Points, Vectors and Rectangles. They cover
 * adding and subtracting coordinates, axis projections, grid adjacency, centres and halves,
 * flooring and ceiling to int, and squared distances. Each helper is a pure static function,
 * except for one method that writes to a static field.
 */
using System;
using Microsoft.Xna.Framework;
using Quaronix.Flex.Extensions;

namespace Quaronix.Flex
{
    public static class Math
    {
        private static float maximumSum;

        public static Point Subtract(Point initial, Point amount)
        {
            return new Point(initial.X - amount.X, initial.Y - amount.Y);
        }

        public static Point Add(params Point[] points)
        {
            Point toReturn = Point.Zero;

            foreach (var point in points)
            {
                toReturn.X += point.X;
                toReturn.Y += point.Y;
            }

            return toReturn;
        }

        public static Vector2 Multiply(Vector2 vector, float amount)
        {
            return new Vector2(vector.X * amount, vector.Y * amount);
        }

        public static Point X(Point point)
        {
            return new Point(point.X, 0);
        }

        public static Point Y(Point point)
        {
            return new Point(0, point.Y);
        }

        /// <summary>
        /// True only for orthogonal neighbours one cell apart. For example, (2,3) and (2,4) are
        /// adjacent, while the diagonal (2,3) and (3,4) and the identical pair (2,3) and (2,3) are
        /// not.
        /// </summary>
        public static bool Adjacent(Point pointA, Point pointB)
        {
            return pointA.X == pointB.X && System.Math.Abs(pointA.Y - pointB.Y) == 1
                || pointA.Y == pointB.Y && System.Math.Abs(pointA.X - pointB.X) == 1;
        }

        public static Vector2 Middle(Rectangle rectangle)
        {
            return new Vector2(rectangle.X + rectangle.Width / 2f, rectangle.Y + rectangle.Height / 2f);
        }

        public static Vector2 Half(Vector2 original)
        {
            return new Vector2(original.X / 2f, original.Y / 2f);
        }

        public static Rectangle FromVectors(Vector2 topLeft, Vector2 size)
        {
            // Each component is cast to int, which truncates toward zero. For example, a top-left
            // of (2.9, -2.9) becomes (2, -2).
            return new Rectangle((int)topLeft.X, (int)topLeft.Y, (int)size.X, (int)size.Y);
        }

        /// <summary>
        /// Uses int.MinValue on both axes as a sentinel that no real board coordinate is expected
        /// to reach.
        /// </summary>
        public static Point ImpossiblePoint
        {
            get { return new Point(int.MinValue, int.MinValue); }
        }

        /// <summary>
        /// Floor is applied before the cast, so -1.5 becomes -2. A plain cast would give -1.
        /// </summary>
        public static int Floor(float f)
        {
            return (int)System.Math.Floor(f);
        }

        public static int Floor(double f)
        {
            return (int)System.Math.Floor(f);
        }

        public static int Ceiling(float f)
        {
            return (int)System.Math.Ceiling(f);
        }

        private static float SingleAxisQuadrance(float f1, float f2)
        {
            return (f1 - f2) * (f1 - f2);
        }

        /// <summary>
        /// Returns the squared distance, which avoids a square root when only comparing distances.
        /// For example, (0,0) to (3,4) gives 9 + 16 = 25.
        /// </summary>
        public static float Quadrance(Vector2 v1, Vector2 v2)
        {
            return SingleAxisQuadrance(v1.X, v2.X) + SingleAxisQuadrance(v1.Y, v2.Y);
        }

        public static float Quadrance(Point p1, Vector2 v2)
        {
            return Quadrance(p1.ToVector2(), v2);
        }

        public static Point Negate(Point point)
        {
            // default(Point) is (0,0), so this returns the point with both components
            // sign-flipped.
            return Subtract(default(Point), point);
        }

        public static Vector2 SquareCircle(Vector2 coordinate)
        {
            float sum = coordinate.X + coordinate.Y;
            if (sum > maximumSum)
            {
                maximumSum = sum;
            }

            return coordinate;
        }

    }
}
