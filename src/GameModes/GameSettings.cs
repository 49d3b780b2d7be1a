/*
 * Holds the rules and display options for one game, with every default assigned in the
 * constructor. Mode attributes give each menu-visible setting a category, label, description,
 * range and control type. Several properties are views over others. The six piece-size booleans
 * read and write bits of PiecesToUse through the two Piece methods. BoardWidth and BoardHeight
 * rebuild BoardSize. The Ticks properties mirror the TimeSpan delays, which are marked XmlIgnore
 * so that XML serialization stores the tick counts instead.
 */
using Microsoft.Xna.Framework;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;

namespace Quaronix.Flex.GameModes
{
    /// <summary>
    /// No validation happens here: the Mode ranges are the only bounds stated, and every setter
    /// accepts any value.
    /// </summary>
    public class GameSettings
    {
        /// <summary>
        /// Defaults give a single 10 by 18 board cleared one whole line at a time, with pieces
        /// falling individually after a clear. They also set four colors, one preview and one
        /// stored piece, a 200 ms move repeat, a 1000 ms rotate repeat and a 250 ms fall step.
        /// </summary>
        public GameSettings()
        {
            Boards = 1;
            MoveSpeed = TimeSpan.FromMilliseconds(200);
            RotateSpeed = TimeSpan.FromMilliseconds(1000);
            BaseDropSpeed = TimeSpan.FromMilliseconds(250);
            Complete = CompleteStyle.Lines;
            CompleteCount = 1;
            Fall = FallStyle.PiecesFall;
            PiecesToUse = Pieces.GameDefault;
            NextPiece = PiecePattern.Random;
            BoardSize = new Point(10, 18);
            DisplayBackground = true;
            EasterEggs = true;
            AllowFlip = true;
            DropPieces = true;
            Stage = StageType.Above;
            ShowBoardOnPause = false;
            ShowPieces = true;
            RandomFlipAndRotate = true;
            RandomStartPosition = false;
            ShowDropShadow = true;
            ShowNextPieceOnBoard = true;
            AllowSlide = true;
            SoundEffects = true;
            Music = Music.Theme;
            ShowScore = true;
            ShowHighest = true;
            ShowGridLines = true;
            ShowObjective = true;
            NumberOfColors = 4;
            High = 0;
            AllowUp = false;
            PiecesToPreview = 1;
            SidebarBoard = false;
            QuickDrop = QuickDropStyle.Soft;
            SoftLanding = false;
            EasySpin = false;
            EasyMove = false;
            PreRotate = true;
            WallKick = true;
            FastMove = true;
            FastMoveMultiplier = 2;
            PiecesToStore = 1;
            AllowCustomRotationPosition = true;
            DropImmediately = true;
            // 0 is the value the Maximum Drop Pieces menu entry shows as No Limit.
            MaximumDropPieces = 0;
            CustomRotationDistanceTolerance = 0.1F;
            // The quadrance is the squared distance tolerance, 0.1 × 0.1 = 0.01, computed once
            // here; changing CustomRotationDistanceTolerance later does not update it.
            CustomRotationQuadranceTolerance = CustomRotationDistanceTolerance * CustomRotationDistanceTolerance;
            IsBoxArtMode = false;
        }

        #region Game settings
		/// <summary>
		/// Stored as one Point, X columns by Y rows; the two properties below each edit one
		/// coordinate.
		/// </summary>
		public Point BoardSize { get; set; }
		[Mode("Board Size", Name = "Board Width", Description = "The number of blocks wide the board is.", Minimum = 1, Maximum = 100, Interval = 1, Type = ModeType.Int32)]
		public int BoardWidth
		{
			get { return BoardSize.X; }
			// Point is a value type, so a new Point replaces BoardSize: from (10, 18), setting
			// BoardWidth to 12 gives (12, 18).
			set { BoardSize = new Point(value, BoardSize.Y); }
		}
		[Mode("Board Size", Name = "Board Height", Description = "The number of blocks tall the board is.", Minimum = 1, Maximum = 100, Interval = 1, Type = ModeType.Int32)]
		public int BoardHeight
		{
			get { return BoardSize.Y; }
			set { BoardSize = new Point(BoardSize.X, value); }
		}

		public bool AllowUp { get; set; }

		public int Boards { get; set; }
		
		/// <summary>
		/// The piece-size flags below have no storage of their own. Get tests one Pieces bit in
		/// PiecesToUse, and set adds or removes it, so turning Tetromino off leaves the other sizes
		/// as they were.
		/// </summary>
		[SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters")]
		[Mode("Pieces to use", Description = "Pieces with one block will fall.", Type = ModeType.CheckBox)]
		public bool Monomino
		{
			get { return Piece(Pieces.Monomino); }
			set { Piece(Pieces.Monomino, value); }
		}
		[SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters")]
		[Mode("Pieces to use", Description = "Pieces with two blocks will fall.", Type = ModeType.CheckBox)]
		public bool Domino
		{
			get { return Piece(Pieces.Domino); }
			set { Piece(Pieces.Domino, value); }
		}
		[SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters")]
		[Mode("Pieces to use", Description = "Pieces with three blocks will fall.", Type = ModeType.CheckBox)]
		public bool Triomino
		{
			get { return Piece(Pieces.Triomino); }
			set { Piece(Pieces.Triomino, value); }
		}
		[SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters")]
		[Mode("Pieces to use", Description = "Pieces with four blocks will fall.", Type = ModeType.CheckBox)]
		public bool Tetromino
		{
			get { return Piece(Pieces.Tetromino); }
			set { Piece(Pieces.Tetromino, value); }
		}
		[SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters")]
		[Mode("Pieces to use", Description = "Pieces with five blocks will fall.", Type = ModeType.CheckBox)]
		public bool Pentomino
        {
			get { return Piece(Pieces.Pentomino); }
			set { Piece(Pieces.Pentomino, value); }
		}
		[SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters")]
		[Mode("Pieces to use", Description = "Pieces with six blocks will fall.", Type = ModeType.CheckBox)]
		public bool Hexomino
		{
			get { return Piece(Pieces.Hexomino); }
			set { Piece(Pieces.Hexomino, value); }
		}
        /// <summary>
        /// Bit set of enabled piece kinds, defaulting to Pieces.GameDefault; MaximumPieceSize also
        /// checks its Custom bit.
        /// </summary>
        public Pieces PiecesToUse { get; set; }

		public bool DropImmediately { get; set; }

		/// <summary>
		/// Excluded from XML because XmlSerializer does not store TimeSpan values usefully;
		/// MoveSpeedTicks carries the value instead. The menu range is 0 to 10000 ms in 25 ms
		/// steps.
		/// </summary>
		[Mode("Delays", Name = "D Pad Delay", Description = "If you hold down a direction to move a piece, this is the frequency which the piece will be moved, or in other words, the delay between the times the piece is moved while the direction button is pressed.", Minimum = 0, Maximum = 10000, Interval = 25, Type = ModeType.TimeSpanMilliseconds)]
        [XmlIgnore]
        public TimeSpan MoveSpeed { get; set; }
        /// <summary>
        /// Persisted through RotateSpeedTicks.
        /// </summary>
        [XmlIgnore]
        [Mode("Delays", Name = "Rotation Delay", Description = "If you hold down a button that rotates a piece, this is the frequency which the piece will be rotated, or in other words, the delay between the times the piece is rotated while the rotation button is pressed.", Minimum = 0, Maximum = 10000, Interval = 25, Type = ModeType.TimeSpanMilliseconds)]
        public TimeSpan RotateSpeed { get; set; }
        /// <summary>
        /// Persisted through BaseDropSpeedTicks; this is the base fall interval, 250 ms by default.
        /// </summary>
        [XmlIgnore]
        [Mode("Delays", Name = "Piece Fall Delay", Description = "How often a piece will move down the board.", Minimum = 0, Maximum = 10000, Interval = 25, Type = ModeType.TimeSpanMilliseconds)]
        public TimeSpan BaseDropSpeed { get; set; }
        #endregion

        #region Game styles
        [Mode("Game Styles", Name = "Completion Style", Description = "This style determines what needs to happen to complete and clear blocks" +
            "\r\n* Nothing - Blocks won't be removed" +
            "\r\n* Lines - Blocks will be removed when an entire line (or multiple lines) is filled" +
            "\r\n* Straight - Blocks will be removed when placed in a straight line (of at least a certain size) with other blocks of the same color" +
            "\r\n* Squares - Blocks will be removed when grouped together in a square (of at least a certain size)", Type = ModeType.Enumeration)]
		public CompleteStyle Complete { get; set; }
        /// <summary>
        /// Its meaning depends on Complete, as the description lists; the menu range is 1 to 10.
        /// </summary>
        [Mode("Game Styles", Name = "Completion Count", Description = "This determines how many need to be connected to be considered a completion. Examples:" +
            "\r\n* Completion Style: Lines -- The number of consecutive lines that will need to be filled to be cleared" +
            "\r\n* Completion Style: Straight -- The number of consecutive blocks of the same color that need to be in a row to be cleared" +
            "\r\n* Completion Style: Squares -- The number if blocks needed on the side of a full square of one color to be cleared", Minimum = 1, Maximum = 10, Type = ModeType.Int32)]
		public int CompleteCount { get; set; }
        [Mode("Game Styles", Name = "Fall Style", Description = "This style determines how pieces fall after lines are completed" +
            "\r\n* Remove Whole Line - This mode removes the whole line and all blocks above the removed line are shifted down one line; the white lines around all blocks represent glue attaching the blocks to the wall behind the board" +
            "\r\n* Pieces Fall - This mode removes the pieces in the line, and allows pieces to fall independently, which can allow for cascading  completions; the white lines between blocks in each piece represents the glue holding the pieces together", Type = ModeType.Enumeration)]
		public FallStyle Fall { get; set; }
        /// <summary>
        /// The menu range is 0 to 1. Together with PiecesToStore, ShowScore and ShowObjective, this
        /// value decides ShowSidebars.
        /// </summary>
        [Mode("Game Styles", Name = "Pieces to Preview", Description = "The number of upcoming pieces to preview.", Maximum = 1, Minimum = 0, Interval = 1, Type = ModeType.Int32)]
        public int PiecesToPreview { get; set; }
        [Mode("Game Styles", Name = "Pieces to Store", Description = "The number of simultaneous pieces to save for later", Maximum = 1, Minimum = 0, Interval = 1, Type = ModeType.Int32)]
        public int PiecesToStore { get; set; }
        [Mode("Game Styles", Name = "Allow Custom Rotation Position", Description = "This allows the player to change the axis of rotation for the active piece to any of the blocks in the piece", Type = ModeType.CheckBox)]
        public bool AllowCustomRotationPosition { get; set; }
        [Mode("Game Styles", Name = "Allow Flip", Description = "This allows pieces to be flipped horizontally; in addition, this turns off duplicates of chiral pieces", Type = ModeType.CheckBox)]
		public bool AllowFlip { get; set; }
        [Mode("Game Styles", Name = "Allow Slide Next Piece", Description = "This allows pieces to be slid before they are placed on the board. This enables the piece to be placed on the edges of the board. This works best when paired with Show Next Piece on Board.", Type = ModeType.CheckBox)]
		public bool AllowSlide { get; set; }
        [Mode("Game Styles", Name = "Allow Pre-rotate", Description = "This allows the player to rotate a piece before it is the active piece", Type = ModeType.CheckBox)]
        public bool PreRotate { get; set; }
        [Mode("Game Styles", Name = "Allow Fast Move", Description = "This allows the player to move a piece faster with the analog stick than is possible with the arrows or the directional pad", Type = ModeType.CheckBox)]
        public bool FastMove { get; set; }
        [Mode("Game Styles", Name = "Staging Method", Description = "Determines where a new piece is staged when placed on the board" +
            "\r\n* Above - The piece starts just above the top of the board; the game is over when the piece that just landed has any blocks above the top of the board" +
            "\r\n* Below - The piece starts just below the top of the board; the game is over when the piece that was just newly placed on the board is placed on top of an existing piece", Type = ModeType.Enumeration)]
        public StageType Stage { get; set; }
        [Mode("Game Styles", Name = "Allow Quick Drop", Description = "How quick drop should work" +
            "\r\n* None - Do not allow quick drop" +
            "\r\n* Soft - Move the piece do the bottom, but give opportunity to move it further" +
            "\r\n* Hard - Move the piece to the bottom, and lock it into position immediately", Unimportant = true, Type = ModeType.Enumeration)]
        public QuickDropStyle QuickDrop { get; set; }
        [Mode("Game Styles", Name = "Wall Kick", Description = "Allows the piece to be kicked away from the wall if the wall is preventing rotation of the piece.", Unimportant = true, Type = ModeType.CheckBox)]
        public bool WallKick { get; set; }
        [Mode("Game Styles", Name = "Soft Landing", Description = "Whether the game should give an additional cycle before locking the piece into position.", Type = ModeType.CheckBox)]
        public bool SoftLanding { get; set; }
        [Mode("Game Styles", Name = "Easy Spin", Description = "This resets the fall time when a piece is spin. This is sometimes referred to as infinite spin, because you can prevent the piece from ever falling at all by repeatedly pressing a rotation button.", Type = ModeType.CheckBox)]
        public bool EasySpin { get; set; }
        [Mode("Game Styles", Name = "Easy Move", Description = "This resets the fall time when a piece is moved. Like easy move, this could theoretically prevent a piece from falling ever.", Type = ModeType.CheckBox)]
        public bool EasyMove { get; set; }
        [Mode("Game Styles", Name = "Starting Height", Description = "The board will drop random pieces at the beginning of the game until the specified height is reached.", Minimum = 0, Maximum = 100, Type = ModeType.Int32)]
        public int High { get; set; }
        /// <summary>
        /// Int32Special shows the SpecialValue 0 as No Limit instead of a number.
        /// </summary>
        [Mode("Game Styles", Name = "Maximum Drop Pieces", Description = "How many pieces can be dropped before the game is over.", Minimum = 0, Maximum = 1000, Type = ModeType.Int32Special, SpecialValue = 0, SpecialText = "No Limit")]
        public int MaximumDropPieces { get; set; }
        /// <summary>
        /// The menu range is 1 to 9, and the default is 4.
        /// </summary>
        [Mode("Game Styles", Name = "Number of Colors", Description = "The number of different colors blocks can be", Minimum = 1, Maximum = 9, Type = ModeType.Int32)]
        public int NumberOfColors { get; set; }
        #endregion

        #region Information display
		[Mode("Information", Name = "Show Drop Shadow", Description = "Whether or not to show where the piece would land without moving it to the left or the right", Unimportant = true, Type = ModeType.CheckBox)]
		public bool ShowDropShadow { get; set; }
        [Mode("Information", Name = "Show Next Piece on Board", Description = "Whether or not to show the next piece on the board; it will be shown where the piece will enter play", Type = ModeType.CheckBox)]
        public bool ShowNextPieceOnBoard { get; set; }
        [Mode("Information", Name = "Show Board on Pause", Description = "Whether or not to show the board while the game is paused", Type = ModeType.CheckBox)]
        public bool ShowBoardOnPause { get; set; }
        [Mode("Information", Name = "Show Highest", Description = "Whether or not to show a line indicating the highest point on the board", Unimportant = true, Type = ModeType.CheckBox)]
		public bool ShowHighest { get; set; }
        [Mode("Information", Name = "Show Pieces", Description = "Whether or not to show the pieces (turning it off is called \"invisible mode\", and is quite a challenge)", Type = ModeType.CheckBox)]
        public bool ShowPieces { get; set; }
        [Mode("Information", Name = "Show Grid Lines", Description = "Shows the grid lines on the board.", Type = ModeType.CheckBox)]
        public bool ShowGridLines { get; set; }
        [Mode("Information", Name = "Sound Effects", Description = "Turns sounds effects on.", Unimportant = true, Type = ModeType.CheckBox)]
        public bool SoundEffects { get; set; }
        [Mode("Information", Name = "Play Music", Description = "Determines which music should play:" +
            "\r\n* Off - turns off all music" +
            "\r\n* Theme - plays the Flex theme song" +
            "\r\n* Library - plays music from your own music library.", Unimportant = true, Type = ModeType.Enumeration)]
        public Music Music { get; set; }
        #endregion

        #region Other
        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters")]
        [Mode("Other", Name = "Easter Eggs", Description = "Turns easter eggs on. I'm not going to elaborate on the current easter eggs. If I did, they would no longer be easter eggs.", Type = ModeType.CheckBox)]
		public bool EasterEggs { get; set; }
        #endregion

        /// <summary>
        /// True when PiecesToUse shares any bit with mask, so a mask of several kinds matches if
        /// any one of them is enabled.
        /// </summary>
        public bool Piece(Pieces mask)
        {
            return (PiecesToUse & mask) != 0;
        }

        /// <summary>
        /// Sets or clears exactly the bits in mask. With PiecesToUse = Tetromino | Pentomino,
        /// Piece(Pentomino, false) leaves Tetromino, and Piece(Domino, true) then gives Tetromino |
        /// Domino.
        /// </summary>
        public void Piece(Pieces mask, bool value)
        {
            if (value)
            {
                PiecesToUse |= mask;
            }
            else
            {
                PiecesToUse &= ~mask;
            }
        }

        #region undisplayed settings

        /// <summary>
        /// Whether the game display a background behind the piece or not
        /// </summary>
        public bool DisplayBackground { get; set; }
        /// <summary>
        /// None of the remaining properties here carries a Mode attribute; their defaults come from
        /// the constructor.
        /// </summary>
        public PiecePattern NextPiece { get; set; }
        public bool RandomFlipAndRotate { get; set; }
        public bool RandomStartPosition { get; set; }
        public bool ShowScore { get; set; }
        public bool ShowObjective { get; set; }
        public bool SidebarBoard { get; set; }

        /// <summary>
        /// True when any sidebar content is enabled; with the default settings, ShowScore alone
        /// makes it true.
        /// </summary>
        public bool ShowSidebars
        {
            get
            {
                return ShowScore || ShowObjective || PiecesToPreview != 0 || PiecesToStore != 0;
            }
        }

        public int MaximumPieceSize
        {
            get
            {
                // Takes the largest enabled standard size, checking from six blocks downward. With
                // none enabled, it falls back to 5 when EasterEggs is on and 1 otherwise. Example:
                // with Domino and Tetromino enabled, the result is 4.
                int size = Hexomino ? 6 : Pentomino ? 5 : Tetromino ? 4 : Triomino ? 3 : Domino ? 2 : Monomino ? 1 : EasterEggs ? 5 : 1;
                // With the Custom bit set, any custom template with more points raises the result,
                // so Tetromino plus a seven-point template gives 7. CustomDropPieces must be
                // non-null in that case.
                if ((PiecesToUse & Pieces.Custom) != 0)
                {
                    foreach (var template in CustomDropPieces)
                    {
                        if (template.Points.Count > size)
                        {
                            size = template.Points.Count;
                        }
                    }
                }
                return size;
            }
        }

        #region Menu display methods
        /// <summary>
        /// These are tick-count mirrors of the TimeSpan delays, read and written as plain longs. A
        /// tick is 100 ns, so the 200 ms default move speed reads as 2,000,000.
        /// </summary>
        public long MoveSpeedTicks
        {
            get
            {
                return MoveSpeed.Ticks;
            }
            set
            {
                MoveSpeed = new TimeSpan(value);
            }
        }
        public long RotateSpeedTicks
        {
            get
            {
                return RotateSpeed.Ticks;
            }
            set
            {
                RotateSpeed = new TimeSpan(value);
            }
        }
        public long BaseDropSpeedTicks
        {
            get
            {
                return BaseDropSpeed.Ticks;
            }
            set
            {
                BaseDropSpeed = new TimeSpan(value);
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// StartPieces, CustomDropPieces and StartedMessage are not set in the constructor, so they
        /// start null, and Diagnostics starts false.
        /// </summary>
        public bool DropPieces { get; set; }
        public int FastMoveMultiplier { get; set; }
        public float CustomRotationDistanceTolerance { get; set; }
        public float CustomRotationQuadranceTolerance { get; set; }
        public PositionedPiece[] StartPieces { get; set; }
        public Template[] CustomDropPieces { get; set; }
        public string StartedMessage { get; set; }
        public bool Diagnostics { get; set; }

        public bool IsBoxArtMode { get; set; }
    }
}
