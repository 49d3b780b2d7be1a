/*
 * Picks one rotation point for a piece by running a chain of calculators, each narrowing a list of
 * candidate points handed on from the one before. The first calculator gets null and builds its
 * own candidates; later ones keep only the candidates nearest their own target, and Calculate
 * returns the first survivor. Extremities and Weights both yield doubled values, min plus max and
 * the mean of doubled locations. DCenter chains Extremities then Weights, while DSpecified seeds
 * the list with a caller's point and filters it through BlockCenter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Quaronix.Flex.Extensions;
using Quaronix.Flex.GameModes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Quaronix.Flex
{
  public class RotationPointCalculator
  {
    private enum CalculatorMethod
    {
      ValidList,
      DBestPoint,
      DBestVector
    }

    /// <summary>
    /// SupportedMethod decides which single D method DBestPoints calls, so a subclass overrides
    /// only that one and the other two keep throwing NotImplementedException.
    /// </summary>
    private abstract class RotationCalculator
    {
        public abstract CalculatorMethod SupportedMethod { get; }

        protected virtual IEnumerable<Point> DValidPoints(Piece piece)
        {
          throw new NotImplementedException("The Calculator didn't implement the method it said it would");
        }

        protected virtual Point DBestPoint(Piece piece)
        {
          throw new NotImplementedException("The Calculator didn't implement the method it said it would");
        }

        protected virtual Vector2 DBestVector(Piece piece)
        {
          throw new NotImplementedException("The Calculator didn't implement the method it said it would");
        }

        /// <summary>
        /// With a null list the calculator builds candidates from its own result; otherwise it
        /// returns the incoming points that lie nearest its result. Ties return several points,
        /// which the next calculator or First() settles.
        /// </summary>
        public IEnumerable<Point> DBestPoints(Piece piece, IEnumerable<Point> dBestPoints)
        {
          Vector2 dBestVector;
          switch (this.SupportedMethod)
          {
              case CalculatorMethod.DBestPoint:
                Point point = this.DBestPoint(piece);
                if (dBestPoints == null)
                {
                  return this.DValidFromBest(point);
                }
                dBestVector = point.ToVector2();
                return NearestFromList(dBestVector, dBestPoints);
              case CalculatorMethod.DBestVector:
                dBestVector = this.DBestVector(piece);
                if (dBestPoints == null)
                {
                  return this.DGetNearestPoints(dBestVector);
                }
                return NearestFromList(dBestVector, dBestPoints);
              case CalculatorMethod.ValidList:
                IEnumerable<Point> dValidPoints = this.DValidPoints(piece);
                if (dBestPoints == null)
                {
                  return dValidPoints;
                }
                // Here the roles swap: the piece's own valid points are the candidates and the
                // incoming points are the targets, so the result is whichever block point lies
                // nearest any of them.
                return NearestFromList(dBestPoints.Select(item => item.ToVector2()), dValidPoints);
              default:
                throw new NotImplementedException(string.Format("The RotationCalculator.DBestPoints method doesn't implement the CalculatorMethod.{0} type.", this.SupportedMethod));
          }
        }

        /// <summary>
        /// A point whose coordinates share parity is returned alone; otherwise its four neighbours
        /// are, and each flips one coordinate's parity and so passes DIsValidCorner. For (2, 1)
        /// that gives (2, 2), (2, 0), (3, 1) and (1, 1).
        /// </summary>
        private IEnumerable<Point> DValidFromBest(Point dBest)
        {
            if (this.DIsValidCorner(dBest))
            {
              return new Point[1] { dBest };
            }
            return this.DFourNearest(dBest);
        }

        private IEnumerable<Point> DGetNearestPoints(Vector2 dBestVector)
        {
          Point point = new Point((int)dBestVector.X, (int)dBestVector.Y);
          // The truncating cast equals the vector only when both components are whole, and then it
          // is handled as a point.
          if (point.ToVector2() == dBestVector)
          {
            return this.DValidFromBest(point);
          }
          // Otherwise the candidates are the four grid points around the vector, kept only if
          // valid. For (1.5, 2.5) that leaves (2, 2) and (1, 3), which are equally near, so both
          // are returned.
          return RotationCalculator.NearestFromList(dBestVector, new Point[4]
		  {
			new Point(Math.Floor(dBestVector.X), Math.Floor(dBestVector.Y)),
			new Point(Math.Ceiling(dBestVector.X), Math.Floor(dBestVector.Y)),
			new Point(Math.Floor(dBestVector.X), Math.Ceiling(dBestVector.Y)),
			new Point(Math.Ceiling(dBestVector.X), Math.Ceiling(dBestVector.Y))
		  }.Where(this.DIsValidCorner));
        }

        private static IEnumerable<Point> NearestFromList(Vector2 dBestVector, IEnumerable<Point> dValidPoints)
        {
          return RotationCalculator.NearestFromList(new Vector2[1] { dBestVector }, dValidPoints);
        }

        /// <summary>
        /// Scores every candidate against every target by Math.Quadrance and keeps the candidates
        /// whose score equals the overall minimum. A candidate tied for two targets appears twice,
        /// and an empty candidate list yields an empty result.
        /// </summary>
        private static IEnumerable<Point> NearestFromList(IEnumerable<Vector2> dBestVectors, IEnumerable<Point> dValidPoints)
        {
          var pairings = new List<KeyValuePair<Point, float>>();
          float minimumQuadrance = int.MaxValue;
          foreach (Point point in dValidPoints)
          {
            foreach (Vector2 dBestVector2 in dBestVectors)
            {
              var distance = Math.Quadrance(point, dBestVector2);
              pairings.Add(new KeyValuePair<Point, float>(point, distance));
              if (distance < minimumQuadrance)
              {
                minimumQuadrance = distance;
              }
            }
          }
          // The query is deferred, but pairings and minimumQuadrance are already final by the time
          // it is enumerated.
          return from pair in pairings
                 where pair.Value == minimumQuadrance
                 select pair.Key;
        }

        private IEnumerable<Point> DFourNearest(Point dBest)
        {
            yield return new Point(dBest.X, dBest.Y + 1);
            yield return new Point(dBest.X, dBest.Y - 1);
            yield return new Point(dBest.X + 1, dBest.Y);
            yield return new Point(dBest.X - 1, dBest.Y);
        }

        private bool DIsValidCorner(Point dBest)
        {
          // Abs is needed because the C# remainder keeps the sign: -1 % 2 is -1, which would not
          // match 1 % 2.
          return System.Math.Abs(dBest.X) % 2 == System.Math.Abs(dBest.Y) % 2;
        }
    }

    private class BlockCenter : RotationCalculator
    {
        public override CalculatorMethod SupportedMethod
        {
          get
          {
            return CalculatorMethod.ValidList;
          }
        }

        protected override IEnumerable<Point> DValidPoints(Piece piece)
        {
            foreach (var positionedBlocks in piece.Enumerate())
            {
                yield return DMath.DFrom(positionedBlocks.Location);
            }
        }
    }

    private class Extremities : RotationCalculator
    {
        public override CalculatorMethod SupportedMethod
        {
          get
          {
            return CalculatorMethod.DBestPoint;
          }
        }

        protected override Point DBestPoint(Piece piece)
        {
          int minX = int.MaxValue;
          int maxX = int.MinValue;
          int minY = int.MaxValue;
          int maxY = int.MinValue;
          foreach (var block in piece.Enumerate())
          {
            var location = block.Location;
            var x = location.X;
            var y = location.Y;
            if (x < minX)
              minX = x;
            if (x > maxX)
              maxX = x;
            if (y < minY)
              minY = y;
            if (y > maxY)
              maxY = y;
          }
          // Summing rather than halving keeps the midpoint exact on the doubled scale. Blocks
          // spanning x 0 to 2 and y 0 to 1 give (2, 1).
          int midX = minX + maxX;
          int midY = minY + maxY;
          return new Point(midX, midY);
        }
    }

    private class Weights : RotationCalculator
    {
        public override CalculatorMethod SupportedMethod
        {
          get
          {
            return CalculatorMethod.DBestVector;
          }
        }

        protected override Vector2 DBestVector(Piece piece)
        {
          float sumX = 0f, sumY = 0f, count = 0f;
          foreach (var block in piece.Enumerate())
          {
            var location = block.Location;
            // Each location is doubled to match the Extremities scale, so the result is twice the
            // mean. Blocks (0,0), (1,0), (2,0) and (1,1) give (2, 0.5).
            sumX += (location.X + location.X);
            sumY += (location.Y + location.Y);
            ++count;
          }
          return new Vector2(sumX / count, sumY / count);
        }
    }

    private GameSettings settings;
    private Piece piece;

    public RotationPointCalculator(GameSettings settings, Piece piece)
    {
      this.settings = settings;
      this.piece = piece;
    }

    /// <summary>
    /// The seed point is the only target, so the result is the piece's block point nearest to it,
    /// taking the first one on a tie.
    /// </summary>
    public Point DSpecified(Point nearest)
    {
        IEnumerable<RotationCalculator> calculators = new RotationCalculator[1]
        {
            new BlockCenter()
        };
        return this.Calculate(new[] { nearest }, calculators);
    }

    /// <summary>
    /// For blocks (0,0), (1,0), (2,0) and (1,1), Extremities gives (2, 1). Its four neighbours are
    /// then scored against the Weights target (2, 0.5), which leaves (2, 0) as the centre.
    /// </summary>
    public Point DCenter()
    {
      IEnumerable<RotationCalculator> calculators = new RotationCalculator[2]
	  {
		new Extremities(),
		new Weights()
	  };
      return this.Calculate(calculators);
    }

    private Point Calculate(IEnumerable<RotationCalculator> calculators)
    {
      return this.Calculate(null, calculators);
    }

    private Point Calculate(IEnumerable<Point> dBestPoints, IEnumerable<RotationCalculator> calculators)
    {
      foreach (var calculator in calculators)
      {
        dBestPoints = calculator.DBestPoints(this.piece, dBestPoints);
      }
      // First() throws InvalidOperationException if the chain filtered everything out, and on a
      // tie it picks the earliest point in candidate order.
      return dBestPoints.First();
    }
  }
}
