/*
 * A piece made of positioned blocks that can rotate and flip around a movable rotation point,
 * split into connected parts, and draw itself with glue. Rotation points live in a derived "D"
 * coordinate space reached through DMath; Change converts each block there, moves it around the
 * current rotation point, and converts back. dDefaultRotationPoint comes from
 * RotationPointCalculator, and SetRotationPosition moves dCurrentRotationPoint away from it along
 * an analog stick direction. When a transform runs with the current point off the default, the
 * default is reset to ImpossiblePoint and recomputed on the next SetRotationPosition. Draw uses
 * the static ContentLoader, so that must be set before any omino is drawn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Quaronix.Flex.GameModes;

namespace Quaronix.Flex
{
    public class Omino : Piece
    {
        /// <summary>
        /// Shared by every omino; Draw reads Glue and SolidTexture from it, so it must be set
        /// through ContentLoader first.
        /// </summary>
        private static ContentLoader contentLoader;
        private string name;
        private int id;
        private GameSettings settings;

        public static ContentLoader ContentLoader
        {
            set { contentLoader = value; }
        }

        internal Omino(GameSettings settings, int id, string name, IEnumerable<PositionedItem<Block>> initialBlocks)
            : this(settings, id, name, initialBlocks, null)
        {
        }

        internal Omino(GameSettings settings, int id, string name, Point middle)
            : this(settings, id, name, null, middle)
        {
        }

        /// <summary>
        /// ImpossiblePoint marks a rotation point that hasn't been computed yet or has been
        /// invalidated by Change.
        /// </summary>
        private Point dDefaultRotationPoint = Math.ImpossiblePoint;
        private Point dCurrentRotationPoint = Math.ImpossiblePoint;
        private List<PositionedItem<Block>> blocks = new List<PositionedItem<Block>>();

        /// <summary>
        /// Blocks are copied in before SetupMiddle because RotationPointCalculator is handed this
        /// omino. When a middle is given, only the default point is set and the current one stays
        /// ImpossiblePoint until SetRotationPosition runs.
        /// </summary>
        private Omino(GameSettings settings, int id, string name, IEnumerable<PositionedItem<Block>> initialBlocks, Point? middle)
        {
            this.name = name;
            this.id = id;
            this.settings = settings;

            if (initialBlocks != null)
            {
                foreach (PositionedItem<Block> block in initialBlocks)
                {
                    blocks.Add(block);
                }
            }
            if (middle.HasValue) { SetupMiddle(middle.Value); }
            else { SetupMiddle(settings); }
        }

        private void SetupMiddle(GameSettings settings)
        {
            dDefaultRotationPoint = dCurrentRotationPoint = DDefaultRotationCenter(settings);
        }

        private void SetupMiddle(Point middle)
        {
            dDefaultRotationPoint = middle;
        }

        private Point DDefaultRotationCenter(GameSettings settings)
        {
            RotationPointCalculator calculator = new RotationPointCalculator(settings, this);
            return calculator.DCenter();
        }
        
        /// <summary>
        /// Tells this omino to draw itself to a SpriteBatch, with a given Point as its top-left corner.
        /// </summary>
        /// <param name="batch">The SpriteBatch which the omino is to draw all it's blocks into.</param>
        /// <param name="gridPoint">The location (in the spot grid) of the top left of the omino.</param>
        /// <param name="board">The board which the omino is being drawn relative to.</param>
        /// <param name="isShadow">true if this is a shadow of a falling omino.</param>
        public override void Draw(SpriteBatch batch, Point gridPoint, Board board, bool isShadow)
        {
            DateTime timing1 = DateTime.Now;
            // Glue is drawn on pieces that are settled on a main board; the active piece, shadows
            // and sidebar boards are left plain.
            bool glueDrawMode = !isShadow && (!board.Settings.SidebarBoard && this != board.ActivePiece);
            // Winter decoration applies to the same settled pieces, but it doesn't depend on the
            // sidebar setting.
            bool winter = EasterEggs.ShouldDoWinter(settings) && !isShadow && this != board.ActivePiece;
            // Counts, for each D point next to a block, how many blocks touch it; points touched
            // more than once lie between blocks and get glue.
            Dictionary<Point, int> dBetweenPoints = new Dictionary<Point, int>();
            DateTime timing2 = DateTime.Now;
            // Each braced block below is one timed section.
            {
                foreach (PositionedItem<Block> block in blocks)
                {
                    // computes where to draw the block, relative to the grid's layout.
                    Point drawAt = Math.Add(gridPoint, block.Location);
                    // then issues the block to draw itself.

                    if (board.Settings.Fall == FallStyle.RemoveWholeLine && glueDrawMode || winter)
                    {
                        // Glue strips are drawn when whole-line removal is combined with glue
                        // mode, or whenever winter applies; in winter only the top strip is drawn.
                        Rectangle blockRect = board.GridPointRectangle(drawAt);
                        // The strip's height is a fixed fraction of the block width, and half of
                        // it is used as an offset so the strip straddles the edge: a 40-pixel
                        // block gets glue 9 pixels tall, raised by about 4.6.
                        double glueHeight = blockRect.Width / 4.346153846153846;
                        double halfGlue = glueHeight / 2;
                        batch.Draw(contentLoader.Glue, new Rectangle(blockRect.X, (int)(blockRect.Y - halfGlue), blockRect.Width, (int)glueHeight), null, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.1f);
                        if (!winter)
                        {
                            batch.Draw(contentLoader.Glue, new Rectangle(blockRect.X, (int)(blockRect.Bottom - halfGlue), blockRect.Width, (int)glueHeight), null, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.1f);
                            // A quarter turn about the top-left corner swings the strip to the
                            // left of its X, so adding halfGlue centres it on the vertical edge.
                            batch.Draw(contentLoader.Glue, new Rectangle((int)(blockRect.X + halfGlue), blockRect.Y, blockRect.Width, (int)glueHeight), null, Color.White, MathHelper.PiOver2, Vector2.Zero, SpriteEffects.None, 0.1f);
                            batch.Draw(contentLoader.Glue, new Rectangle((int)(blockRect.Right + halfGlue), blockRect.Y, blockRect.Width, (int)glueHeight), null, Color.White, MathHelper.PiOver2, Vector2.Zero, SpriteEffects.None, 0.1f);
                        }
                    }

                    Rectangle rect = board.GridPointRectangle(drawAt);
                    block.Item.Draw(batch, rect, isShadow);

                    // The four D points one step from this block along each axis are counted; two
                    // neighbouring blocks reach the same point between them.
                    Point derived = DMath.DFrom(drawAt);
                    Point left = new Point(derived.X, derived.Y - 1);
                    Point right = new Point(derived.X, derived.Y + 1);
                    Point up = new Point(derived.X - 1, derived.Y);
                    Point down = new Point(derived.X + 1, derived.Y);

                    BetweenAdd(dBetweenPoints, left);
                    BetweenAdd(dBetweenPoints, right);
                    BetweenAdd(dBetweenPoints, up);
                    BetweenAdd(dBetweenPoints, down);
                }
            }
            Quaronix.Flex.Performance.Timers.Set(Quaronix.Flex.Performance.TimerItem.CurrentPieceDrawBlocks, DateTime.Now - timing2);
            timing2 = DateTime.Now;

            {
                // Glue between blocks is drawn only when pieces fall as whole pieces.
                if (board.Settings.Fall == FallStyle.PiecesFall)
                {
                    if (glueDrawMode && !winter)
                    {
                        // Only points reached from at least two blocks are drawn, so the outer
                        // edges of the piece get no glue.
                        IEnumerable<Point> valleyPoints = from pair in dBetweenPoints where pair.Value > 1 select pair.Key;
                        foreach (Point valleyPoint in valleyPoints)
                        {
                            Rectangle rect = board.ValleyRectangleD(valleyPoint);
                            float rotation = 0;

                            bool vertical = board.IsValleyVerticalD(valleyPoint);
                            if (vertical)
                            {
                                rotation = MathHelper.PiOver2;
                                // Vertical glue is drawn rotated, so width and height are swapped
                                // and X is moved by the old width to keep the strip in place after
                                // the turn.
                                rect = new Rectangle(rect.X + rect.Width, rect.Y, rect.Height, rect.Width);
                            }
                            int xyInflate = 0;
                            // The glue is lengthened by half the unit spacing plus one on each
                            // side; with UnitSpacing 4 it grows by 3 at each end.
                            int widthHeightInflate = (board.UnitSpacing / 2) + 1;
                            rect.Inflate(xyInflate, widthHeightInflate);
                            if (vertical)
                            {
                                // Inflate also moved Y up; for rotated glue this undoes that shift
                                // on Y and moves X instead, which keeps the growth centred after
                                // rotation.
                                rect.X += (xyInflate + widthHeightInflate);
                                rect.Y += (widthHeightInflate - xyInflate);
                            }
                            Vector2 origin = Vector2.Zero;

                            batch.Draw(contentLoader.Glue, rect, null, Color.White, rotation, origin, SpriteEffects.None, 0);
                        }
                    }
                }
            }
            Quaronix.Flex.Performance.Timers.Set(Quaronix.Flex.Performance.TimerItem.CurrentPieceDrawBetween, DateTime.Now - timing2);
            timing2 = DateTime.Now;

            {
                // Only the active, non-shadow piece shows a marker at its rotation point.
                if (this == board.ActivePiece && !isShadow)
                {
                    // An even D X is drawn as a marker at a block centre, an odd one as a marker
                    // at a block corner.
                    if (dCurrentRotationPoint.X % 2 == 0)
                    {
                        Point location = DMath.CenterFromD(dCurrentRotationPoint);
                        Point full = Math.Add(gridPoint, location);
                        Rectangle dr = board.GridPointCenterRectangle(full);
                        batch.Draw(contentLoader.SolidTexture, dr, Color.White);
                    }
                    else
                    {
                        Point location = DMath.CornerFromD(dCurrentRotationPoint);
                        Point full = Math.Add(gridPoint, location);
                        Rectangle dr = board.GridPointCornerRectangle(full);
                        batch.Draw(contentLoader.SolidTexture, dr, Color.White);
                    }
                }
            }
            Quaronix.Flex.Performance.Timers.Set(Quaronix.Flex.Performance.TimerItem.CurrentPieceDrawRotation, DateTime.Now - timing2);

            TimeSpan final = DateTime.Now - timing1;
            if (final != TimeSpan.Zero && final.Ticks > App.Instance.slowThreshold)
            {
                double fps = (double)TimeSpan.TicksPerSecond / final.Ticks;
                fps.ToString();
            }
            // Each draw's total is stored, and the worst one so far is kept separately.
            Quaronix.Flex.Performance.Timers.Set(Quaronix.Flex.Performance.TimerItem.PieceDraw, final);
            Quaronix.Flex.Performance.Timers.SetIfLarger(Quaronix.Flex.Performance.TimerItem.WorstPieceDraw, final);
        }

        /// <summary>
        /// Adds one to the count for dPoint, creating the entry at zero on first sight.
        /// </summary>
        private void BetweenAdd(Dictionary<Point, int> dBetweenPoints, Point dPoint)
        {
            if (!dBetweenPoints.ContainsKey(dPoint))
            {
                dBetweenPoints[dPoint] = 0;
            }
            dBetweenPoints[dPoint] = dBetweenPoints[dPoint] + 1;
        }

        /// <summary>
        /// Enumerates all blocks in this omino.
        /// </summary>
        /// <returns>An IEnumerable that iterates all blocks in this omino.</returns>
        public override IEnumerable<PositionedItem<Block>> Enumerate()
        {
            return blocks; // works internally by enumerating the blocks list
        }

        public override void Flip()
        {
            // Mirrors the X axis of every block about the current rotation point.
            Change(Flip);
        }

        private Point Flip(Point point)
        {
            return new Point(-point.X, point.Y);
        }

        public override void Rotate(GameAction button)
        {
            // Turns every block a quarter turn about the current rotation point.
            Change(point => Rotate(point, button));
        }

        private Point Rotate(Point point, GameAction button)
        {
            // X and Y are swapped, then one axis is negated: Clockwise maps (2,1) to (-1,2) and
            // CounterClockwise maps it to (1,-2); any other action throws.
            Point rotated = new Point(point.Y, point.X);
            switch (button)
            {
                case GameAction.Clockwise:
                    rotated.X *= -1;
                    break;
                case GameAction.CounterClockwise:
                    rotated.Y *= -1;
                    break;
                default:
                    throw new NotImplementedException("cannot rotate with the game button " + button + ".");
            }
            return rotated;
        }

        /// <summary>
        /// Applies invokee to each block relative to the current rotation point: convert to D
        /// space, subtract the rotation point, transform, add it back, convert back. Block
        /// locations are changed in place.
        /// </summary>
        private void Change(Func<Point, Point> invokee)
        {
            foreach (PositionedItem<Block> block in blocks)
            {
                Point derivedPoint = DMath.DFrom(block.Location);
                Point translatedOriginPoint = Math.Subtract(derivedPoint, dCurrentRotationPoint);

                Point invokedPoint = invokee.Invoke(translatedOriginPoint);

                Point reTranslatedDerivedPoint = Math.Add(invokedPoint, dCurrentRotationPoint);

                Point finalPoint = DMath.FromD(reTranslatedDerivedPoint);

                block.Location = finalPoint;
            }
            // After a turn about a moved rotation point, the default point no longer matches the
            // blocks, so it is marked for recomputation in SetRotationPosition.
            if (dCurrentRotationPoint != dDefaultRotationPoint)
            {
                dDefaultRotationPoint = Math.ImpossiblePoint;
            }
        }

        public override Piece Clone()
        {
            // MemberwiseClone copies the blocks reference, and Change writes block.Location in
            // place, so a new list is built from ShallowClone of each entry.
            Omino newOmino = (Omino)MemberwiseClone();
            List<PositionedItem<Block>> newBlocks = new List<PositionedItem<Block>>();
            foreach (PositionedItem<Block> block in newOmino.blocks)
            {
                newBlocks.Add(block.ShallowClone());
            }
            newOmino.blocks = newBlocks;
            return newOmino;
        }

        public override bool RemoveBlock(Point point)
        {
            foreach (PositionedItem<Block> block in blocks)
            {
                if (block.Location == point)
                {
                    // Returning right after Remove keeps the foreach from going on over a list it
                    // has just changed; only the first block at that point is removed.
                    return blocks.Remove(block);
                }
            }
            return false;
        }

        /// <summary>
        /// Splits the blocks into groups joined through Math.Adjacent by flood fill. The first
        /// group stays in this omino, and each later group moves into a new omino with a fresh id
        /// and the same default rotation point. If (0,0) and (0,1) are adjacent and (5,5) touches
        /// neither, this keeps the first two and a new piece "name.0" gets (5,5). With no blocks
        /// the result is empty.
        /// </summary>
        public override IEnumerable<Piece> CleanAndSplit()
        {
            List<Piece> formed = new List<Piece>();
            List<PositionedItem<Block>> movedOut = new List<PositionedItem<Block>>();
            // Counts blocks not yet placed in any group; each loop pass below takes one.
            int until = blocks.Count;
            int omino = 0;
            while (until != 0)
            {
                Omino ominoPiece; PositionedItem<Block> initial;
                // Blocks of the first group stay in this list and are only recorded in movedOut,
                // so later groups start from a block outside it.
                if (formed.Count == 0)
                {
                    ominoPiece = this;
                    initial = blocks[0];
                }
                else
                {
                    initial = null;
                    // Suffixes restart at ".0" on each call.
                    ominoPiece = new Omino(settings, OminoGenerator.UniquePieceId, name + "." + (omino++), this.dDefaultRotationPoint);
                    foreach (PositionedItem<Block> block in blocks)
                    {
                        if (!movedOut.Contains(block))
                        {
                            initial = block;
                            break;
                        }
                    }
                }

                List<PositionedItem<Block>> tested = new List<PositionedItem<Block>>();

                // Grows the group one block at a time from initial, taking any remaining block
                // adjacent to one already in the group, until none is found.
                do
                {
                    tested.Add(initial);
                    until--;
                    if (ominoPiece == this)
                    {
                        movedOut.Add(initial);
                    }
                    else
                    {
                        // Blocks of later groups leave this omino as they join the new one.
                        blocks.Remove(initial);
                        ominoPiece.blocks.Add(initial);
                    }

                    bool foundAnother = false;

                    foreach (PositionedItem<Block> arrayed in blocks)
                    {
                        if (!tested.Contains(arrayed))
                        {
                            foreach (PositionedItem<Block> block in tested)
                            {
                                if (Math.Adjacent(arrayed.Location, block.Location))
                                {
                                    initial = arrayed;
                                    foundAnother = true;
                                    break;
                                }
                            }
                        }
                        if (foundAnother)
                            break;
                    }

                    if (!foundAnother)
                        break;
                } while (true);

                formed.Add(ominoPiece);
            }
            return formed;
        }

        public override Rectangle GetBoundaries()
        {
            int leftmost = int.MaxValue;
            int rightmost = int.MinValue;
            int topmost = int.MaxValue;
            int bottommost = int.MinValue;
            foreach (PositionedItem<Block> block in blocks)
            {
                if (block.Location.X < leftmost)
                {
                    leftmost = block.Location.X;
                }
                if (block.Location.X > rightmost)
                {
                    rightmost = block.Location.X;
                }
                if (block.Location.Y < topmost)
                {
                    topmost = block.Location.Y;
                }
                if (block.Location.Y > bottommost)
                {
                    bottommost = block.Location.Y;
                }
            }
            // Width and height are the spans between block positions, not counts: blocks at X 2 to
            // 4 and Y 1 to 3 give Rectangle(2, 1, 2, 2), and a single block has zero size.
            return new Rectangle(leftmost, topmost, rightmost - leftmost, bottommost - topmost);
        }

        public override void SetRotationPosition(Vector2 newPosition)
        {
            // Recomputes the default point after Change has invalidated it; this also resets the
            // current point.
            if (dDefaultRotationPoint == Math.ImpossiblePoint)
            {
                SetupMiddle(settings);
            }

            // A centred stick returns the rotation point to its default.
            if (newPosition == Vector2.Zero)
            {
                dCurrentRotationPoint = dDefaultRotationPoint;
                return;
            }

            Rectangle reals = GetBoundaries();
            Rectangle boundaries = DMath.DFrom(reals);
            // The bounds in D space grow by one step on every side, so the point can go just past
            // the outer blocks.
            boundaries.Inflate(1, 1);

            // Dividing by √2/2 lets a full diagonal push, about 0.707 on each axis, reach the
            // bounds: with zero tolerance, (0.707, 0.707) becomes about (1, 1).
            float inflate = 1.0f + settings.CustomRotationDistanceTolerance;
            float diagonal = (float)System.Math.Sqrt(2) / 2f;
            inflate /= diagonal;
            newPosition = Math.Multiply(newPosition, inflate);

            Point newCenter = Portion(boundaries, dDefaultRotationPoint, newPosition);
            RotationPointCalculator calculator = new RotationPointCalculator(settings, this);
            dCurrentRotationPoint = calculator.DSpecified(newCenter);
        }

        private static Point Portion(Rectangle boundaries, Point center, Vector2 analogAmount)
        {
            int xPortion = PortionAxis(boundaries.Left, boundaries.Right, center.X, analogAmount.X);
            // Y is negated so pushing the stick up moves toward the smaller, top bound.
            int yPortion = PortionAxis(boundaries.Top, boundaries.Bottom, center.Y, -analogAmount.Y);
            return new Point(xPortion, yPortion);
        }

        /// <summary>
        /// Moves from center toward the bound on the side the stick points, by the stick's share of
        /// that distance, cut toward zero. With lower 0, center 4 and -0.5 the result is 2; with
        /// upper 10 and 0.5 it is 7.
        /// </summary>
        private static int PortionAxis(int lowerBound, int upperBound, int center, float analogAxisAmount)
        {
            int portion;
            if (analogAxisAmount < 0)
            {
                portion = center - (int)((lowerBound - center) * analogAxisAmount);
            }
            else if (analogAxisAmount > 0)
            {
                portion = center + (int)((upperBound - center) * analogAxisAmount);
            }
            else
            {
                portion = center;
            }
            return portion;
        }

        public override string ToString()
        {
            return "#" + id + " - " + name;
        }

        public override bool Equals(Piece other)
        {
            // Pieces are equal by Id alone, so a clone equals its original.
            return other != null && this.Id == other.Id;
        }

        public override int Id
        {
            get { return this.id; }
        }
    }
}
