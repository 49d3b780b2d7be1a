/*
 * Describes a shape as a named list of grid points. It is built either from flat x,y integer pairs
 * or from a sequence of points. Flip gives the mirrored shape by swapping X and Y in each point.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Quaronix.Flex
{
    public class Template
    {
        public List<Point> Points { get; set; }
        public string Name { get; set; }
        public bool Chiral { get; set; }

        /// <summary>
        /// Leaves Points null, unlike the other constructors, which all create the list.
        /// </summary>
        private Template()
        { }

        private Template(string name)
        {
            Name = name;
            Points = new List<Point>();
        }

        public Template(string name, params int[] pointPairs)
            : this(name, false, pointPairs)
        { }

        public Template(string name, bool chiral, params int[] pointPairs)
            : this(name)
        {
            Chiral = chiral;
            // Five values, for example, cannot form whole pairs and throw here.
            if (pointPairs.Length % 2 != 0)
            {
                throw new System.ArgumentException("The Point Pairs passed to Build(params int[]) did not contain an even number of values.");
            }

            Point[] localPoints = new Point[pointPairs.Length / 2];
            // Reads the values two at a time, so ("L", 0,0, 0,1, 1,1) gives the points (0,0),
            // (0,1) and (1,1).
            for (int i = 0; i < pointPairs.Length; i += 2)
            {
                Point point = new Point(pointPairs[i], pointPairs[i + 1]);
                localPoints[i / 2] = point;
            }

            Points.AddRange(localPoints);
        }

        public Template(string name, IEnumerable<Point> points)
            : this(name)
        {
            Points.AddRange(points);
        }

        public Template Flip()
        {
            // Swapping X and Y reflects the shape across the diagonal, and the name gets a prime,
            // so "L" becomes "L'". Chiral is not copied, so the result has it false.
            return new Template(Name + "'", Points.Select(item => new Point(item.Y, item.X)));
        }
    }
}
