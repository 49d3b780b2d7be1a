/*
 * Preset game modes, each a nested NamedMode subclass whose Settings getter builds a new
 * GameSettings with a handful of fields set and the rest left at whatever GameSettings
 * initializes. Name defaults to the runtime class name and is overridden where the display text
 * needs a space.
 */
using System;
using Microsoft.Xna.Framework;

namespace Quaronix.Flex.GameModes
{

    public class NamedModes
    {
        public abstract class NamedMode
        {
            public abstract GameSettings Settings { get; }
            /// <summary>
            /// GetType gives the most-derived type, so a subclass without an override, such as
            /// Classic, is named "Classic".
            /// </summary>
            public virtual string Name { get { return this.GetType().Name; } }
        }

        public class Easy : NamedMode
        {
            public override GameSettings Settings
            {
                get
                {
                    // Easy uses a 12 by 20 board with the EasySpin and EasyMove aids on and quick
                    // drop off; building a new object on each read lets callers modify the result
                    // without changing later reads.
                    return new GameSettings
                    {
                        BoardWidth = 12,
                        BoardHeight = 20,
                        BaseDropSpeed = TimeSpan.FromMilliseconds(333),
                        EasySpin = true,
                        EasyMove = true,
                        ShowBoardOnPause = true,
                        QuickDrop = QuickDropStyle.None
                    };
                }
            }
        }

        public class Classic : NamedMode
        {
            public override GameSettings Settings 
            {
                get 
                { return new GameSettings{
                        AllowCustomRotationPosition = false,
                        AllowFlip = false,
                        AllowSlide = false,
                        PiecesToUse = Pieces.Tetromino,
                        EasterEggs = false,
                        Fall = FallStyle.RemoveWholeLine,
                        FastMove = false,
                        PiecesToPreview = 1,
                        PiecesToStore = 0,
                        PreRotate = false,
                        QuickDrop = QuickDropStyle.None,
                        RandomFlipAndRotate = false,
                        ShowDropShadow = false,
                        ShowHighest = false,
                        ShowNextPieceOnBoard = false,
                        Stage = StageType.Below,
                        WallKick = false
                    };
                }
            }
        }
        
        public class Alleytris : NamedMode
        {
            public override GameSettings Settings
            {
                get 
                {
                    // Alleytris changes only the piece set and narrows the board to 4 columns.
                    return new GameSettings
                    {
                        PiecesToUse = Pieces.Tetromino,
                        BoardWidth = 4
                    };
                }
            }
        }

        public class TripleColor : NamedMode
        {
            public override string Name
            {
                get
                {
                    return "Triple Color";
                }
            }
            public override GameSettings Settings
            {
                get
                {
                    // Triple Color uses three colours with the Straight complete style at a count
                    // of 3, leaving board size and pieces at their GameSettings values.
                    return new GameSettings
                    {
                        Complete = CompleteStyle.Straight,
                        CompleteCount = 3,
                        NumberOfColors = 3,
                    };
                }
            }
        }

        public class FourSquare : NamedMode
        {
            public override string Name
            {
                get
                {
                    return "Four Square";
                }
            }
            public override GameSettings Settings
            {
                get
                {
                    // Four Square sizes its board through the BoardSize Point instead of
                    // BoardWidth and BoardHeight, and combines the Monomino and Domino flags with
                    // a bitwise OR so both are set.
                    return new GameSettings
                    {
                        Complete = CompleteStyle.Squares,
                        CompleteCount = 2,
                        NumberOfColors = 4,
                        PiecesToUse = Pieces.Monomino | Pieces.Domino,
                        BoardSize = new Point(10, 10),
                        BaseDropSpeed = TimeSpan.FromMilliseconds(500)
                    };
                }
            }
        }

    }
}
