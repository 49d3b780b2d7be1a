/*
 * Runs one falling-block playfield. It lays out a grid inside a screen rectangle and turns player
 * input into moves, rotations, flips, stores and drops of the active piece. On a timer it advances
 * that piece and locks it among the placed pieces, then removes completed patterns and lets the
 * remaining pieces fall. Update drives each frame by calling CheckAdvance and then CheckNewPiece,
 * which act as a small state machine over activePiece, shouldMakeThingsFall and the staged
 * preview. Every piece change goes through ChangePieceGetPreventing, which tries it on a clone and
 * commits it only when CheckForCollisions finds no wall or piece in the way. A board flagged as a
 * sidebar board only draws SidebarBoardPiece centred, and its Update does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Quaronix.Flex.Extensions;
using Quaronix.Flex.GameModes;
using Quaronix.Flex.Performance;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Quaronix.Flex.LinearAlgebra;

namespace Quaronix.Flex
{
	public class Board: Controllable
	{
		private SpriteBatch spriteBatch;
		private Rectangle boardSafe;
		private ContentLoader contentLoader;

		/// <summary>
		/// Side length in pixels of one grid cell, set by CalculateSizes; every grid-to-screen
		/// conversion uses it together with UnitSpacing.
		/// </summary>
		private int unitSize;

		/// <summary>
		/// gridBorder is the framed board rectangle; gridArea is the same rectangle shrunk by
		/// Border on every side, and the cells are placed inside it.
		/// </summary>
		Rectangle gridArea;
		Rectangle gridBorder;
		Point leftSideBarUpperLeftCorner;
		Point rightSideBarUpperLeftCorner;
		Point boardUpperLeftCorner;

		private Sidebar sidebar;

		/// <summary>
		/// Extra rows above the playfield when the stage is above (MaximumPieceSize), or 0 for a
		/// stage below; new pieces spawn in these rows, and a placed block left there ends the
		/// game.
		/// </summary>
		private int stageAmount;
		/// <summary>
		/// Latest trigger values from SlideLeft and SlideRight; their difference positions the
		/// staged preview, and both above .5 together make ManipulatePiece act on the preview when
		/// PreRotate is on.
		/// </summary>
		private float slideAmountLeft;
		private float slideAmountRight;
		private Vector2 fastMoveAmount;

		private GameSettings settings;
		/// <summary>
		/// Requested rotation point from cartesian input; storedRotationPosition is the last value
		/// actually applied to the active piece, used to ignore small changes.
		/// </summary>
		private Vector2 customRotationPosition = Vector2.Zero;
		private Vector2 storedRotationPosition = Vector2.Zero;
		/// <summary>
		/// Time of the last gravity step. TimeSpan.Zero makes the next CheckAdvance step at once;
		/// TimeSpan.MaxValue is a sentinel that makes CheckAdvance restart the timer at the current
		/// time, giving a full interval.
		/// </summary>
		TimeSpan lastFallTime = TimeSpan.Zero;

		#region DependencyManagement
		/// <summary>
		/// Supplies normal play pieces and backs the sidebar; CurrentPieceManager starts as
		/// InitialPieceManager and is switched to this one once the initial pieces run out.
		/// </summary>
		FuturePieceManager primaryPieceManager;

		public FuturePieceManager CurrentPieceManager { get;  private set; }

		/// <summary>
		/// Pieces that have landed; collisions, drawing, completion checks and falling all work on
		/// this list.
		/// </summary>
		List<PositionedPiece> currentBoardPieces = new List<PositionedPiece>();

		/// <summary>
		/// Next piece shown on the board, promoted to active when the current one locks; filled
		/// lazily from preview slot 0 by EnsureStaged and set to null whenever it must be
		/// recomputed.
		/// </summary>
		PositionedPiece stagedPiece;

		PositionedPiece activePiece;
		/// <summary>
		/// Cached landing position for the drop shadow and quick drop; Math.ImpossiblePoint means
		/// not yet computed, and the getter below computes it on first use.
		/// </summary>
		private Point activeFallLocation = Math.ImpossiblePoint;
		private Point ActiveFallLocation
		{
			get
			{
				if (activeFallLocation == Math.ImpossiblePoint)
					SetupFallLocation();
				return activeFallLocation;
			}
		}

		/// <summary>
		/// Set after a completion that does not empty the board, so that the following
		/// CheckNewPiece calls each run one fall step until nothing moves.
		/// </summary>
		private bool shouldMakeThingsFall;
		/// <summary>
		/// True after one blocked gravity step under SoftLanding, so the next blocked step locks
		/// the piece; a hard quick drop sets it so the piece locks at once.
		/// </summary>
		private bool inSoftLandingCycle;
		private TimeSpan dropStartTime = TimeSpan.MinValue;
		/// <summary>
		/// Makes sure settings.StartPieces are added to the board only once, the first time a new
		/// piece is needed.
		/// </summary>
		private bool placedStartPieces;
		#endregion

		#region Settings Only Held For Local Convenience

		private TimeSpan dropInterval;
		#endregion

		/// <summary>
		/// Sidebar counters; assigned only for non-sidebar boards, which are the only boards whose
		/// Update reaches the completion logic.
		/// </summary>
		private Action CompletesIncrement;
		private Action ClearsIncrement;

		/// <summary>
		/// Fraction of a cell used as the gap between cells; CalculateSizes divides by 1 plus this
		/// value so that a cell and its gap fit the available space.
		/// </summary>
		private const float unitSpacingPortion = .07f;

		#region Facts about the board as you'd call it

		private Point size;

		/// <summary>
		/// Pixel sizes scale with the content loader's UI scale, so a scale of 2 gives a Border of
		/// 20 and a Margin of 40.
		/// </summary>
		private int Border { get { return (int)(10f * contentLoader.UiScale); } }

		private int Margin { get { return (int)(20f * contentLoader.UiScale); } }

		private int Padding { get { return (int)(10f * contentLoader.UiScale); } }

		/// <summary>
		/// Gap between neighbouring cells, computed with Math.Ceiling from 7% of the cell size;
		/// rotation-centre and corner markers use the same size.
		/// </summary>
		public int UnitSpacing { get { return Math.Ceiling(unitSize * unitSpacingPortion); } }

		public int RotationCenterSize { get { return UnitSpacing; } }

		public bool Lost;

		public bool Won;

		/// <summary>
		/// Exposes only the item; null before the first spawn and between a lock and the next
		/// spawn.
		/// </summary>
		public Piece ActivePiece
		{
			get
			{
				if (null == activePiece)
					return null;
				else
					return activePiece.Item;
			}
		}

		public GameSettings Settings { get { return settings; } }

		public ContentLoader ContentLoader { get { return contentLoader; } }

		private int stagingHeight = 5;
		#endregion

		public FuturePieceManager InitialPieceManager { get; set; }

		public Piece SidebarBoardPiece { get; set; }

		/// <summary>
		/// Cleared when CheckNewPiece reports that play is over; after that Update no longer runs
		/// gravity or spawning.
		/// </summary>
		public bool StillPlaying { get; private set; }

		/// <summary>
		/// Builds settings for the start-of-game piece manager from the board settings; for a
		/// non-sidebar board it also forces a random start column, which Stage reads from
		/// CurrentPieceManager.settings.
		/// </summary>
		private static GameSettings GetInitialPieceManagerSettings(GameSettings boardSettings)
		{
			GameSettings initializerSettings = new GameSettings();
			SettingsReflector.Update(initializerSettings, boardSettings);
			if (!boardSettings.SidebarBoard)
				initializerSettings.RandomStartPosition = true;

			return initializerSettings;
		}

		/// <summary>
		/// Creates the initial piece manager from the derived settings and passes it to the full
		/// constructor.
		/// </summary>
		public Board(GameSettings settings, Rectangle boardSafe, SpriteBatch spriteBatch, ContentLoader contentLoader):
			this(settings, boardSafe, spriteBatch, contentLoader, new FuturePieceManager(GetInitialPieceManagerSettings(settings), contentLoader)) {
		}

		public Board(GameSettings settings, Rectangle boardSafe, SpriteBatch spriteBatch, ContentLoader contentLoader, FuturePieceManager initialPieceManager)
		{
			this.settings = settings;

			this.contentLoader = contentLoader;
			this.spriteBatch = spriteBatch;

			this.boardSafe = boardSafe;

			this.size = settings.BoardSize;

			#region Variable initializations
			// An above stage reserves room for the tallest piece; any other stage type is
			// rejected.
			switch (settings.Stage)
			{
				case StageType.Above:
					stageAmount = settings.MaximumPieceSize;
					break;
				case StageType.Below:
					stageAmount = 0;
					break;
				default:
					throw new NotImplementedException(string.Format("Constructor not setup for setting stage amount with StageType {0}", settings.Stage));
			}

			dropInterval = settings.BaseDropSpeed;
			#endregion

			primaryPieceManager = new FuturePieceManager(settings, contentLoader);
			InitialPieceManager = initialPieceManager;
			CurrentPieceManager = InitialPieceManager;
			// Only a playing board gets a sidebar, completion counters and the extra staging rows;
			// a sidebar board keeps its configured size.
			if (!this.settings.SidebarBoard)
			{
				sidebar = new Sidebar(this.settings, this.contentLoader, primaryPieceManager);
				CompletesIncrement = () => sidebar.Completes++;
				ClearsIncrement = () => sidebar.Clears++;
				size.Y += stageAmount;
			}

			CalculateSizes ();
			StillPlaying = true;
		}

		/// <summary>
		/// Fits the grid into boardSafe. Margins are reserved when the rectangle touches the
		/// screen's left or top edge, and sidebar widths are reserved when sidebars are shown. The
		/// cell size is the largest that fits both axes, and the leftover space is split evenly to
		/// centre the board. For example, 540 pixels of height over 20 rows gives 27 per row; 27 /
		/// 1.07 is about 25.2, so Math.Floor gives a 25-pixel cell when height is the tighter axis.
		/// </summary>
		private void CalculateSizes()
		{
			bool isEdgeDetection = boardSafe.Left == 0 || boardSafe.Top == 0;

			int requiredSizeX = 0;
			int requiredSizeY = 0;

			boardUpperLeftCorner = new Point(boardSafe.Left, boardSafe.Top);

			if (isEdgeDetection)
			{
				requiredSizeX += Margin + Margin;
				requiredSizeY += Margin + Margin;
				boardUpperLeftCorner = Math.Add(boardUpperLeftCorner, new Point(Margin, Margin));
			}

			if (!settings.SidebarBoard)	{
				leftSideBarUpperLeftCorner = boardUpperLeftCorner;
				// A left sidebar pushes the board right by its width plus a margin.
				if (sidebar.HasLeftSidebars && settings.ShowSidebars)
				{
					requiredSizeX += sidebar.Width + Margin;
					boardUpperLeftCorner = Math.Add(boardUpperLeftCorner, new Point(sidebar.Width + Margin, 0));
				}

				if (sidebar.HasRightSidebars && settings.ShowSidebars)
				{
					requiredSizeX += Margin + sidebar.Width;
				}
			}

			Rectangle safeBorderSize = new Rectangle(
				boardUpperLeftCorner.X, boardUpperLeftCorner.Y, 
				boardSafe.Width - requiredSizeX, boardSafe.Height - requiredSizeY
				);

			int availableSizeX = safeBorderSize.Width - Border - Border; 
			int availableSizeY = safeBorderSize.Height - Border - Border; 

			double attemptSizeX = (double)availableSizeX / size.X;
			double attemptSizeY = (double)availableSizeY / size.Y;

			// The tighter axis decides the cell size so that the whole grid fits in both
			// directions.
			if (attemptSizeX < attemptSizeY)
				unitSize = Math.Floor(attemptSizeX / (1 + unitSpacingPortion));
			else
				unitSize = Math.Floor(attemptSizeY / (1 + unitSpacingPortion));

			// Each line of cells has a gap before every cell plus a trailing gap: (cell + gap) ×
			// count + gap.
			int idealGridSizeX = ((unitSize + UnitSpacing) * size.X) + UnitSpacing;
			int idealGridSizeY = ((unitSize + UnitSpacing) * size.Y) + UnitSpacing;

			int idealBorderSizeX = idealGridSizeX + Border + Border;
			int idealBorderSizeY = idealGridSizeY + Border + Border;

			int extraBorderSpaceX = safeBorderSize.Width - idealBorderSizeX;
			int extraBorderSpaceY = safeBorderSize.Height - idealBorderSizeY;

			// Half the unused space shifts the board and the left sidebar so the board sits
			// centred; the right sidebar is then placed a margin beyond the border.
			boardUpperLeftCorner = Math.Add(boardUpperLeftCorner, new Point(extraBorderSpaceX / 2, extraBorderSpaceY / 2));
			leftSideBarUpperLeftCorner = Math.Add(leftSideBarUpperLeftCorner, new Point(extraBorderSpaceX / 2, extraBorderSpaceY / 2));
			rightSideBarUpperLeftCorner = Math.Add(boardUpperLeftCorner, new Point(idealBorderSizeX + Margin, 0));


			gridBorder = new Rectangle(
				boardUpperLeftCorner.X, boardUpperLeftCorner.Y,
				idealBorderSizeX, idealBorderSizeY);
			
			gridArea = gridBorder;
			gridArea.Inflate(-Border, -Border);

		}

		/// <summary>
		/// True when the active piece at its spawn position overlaps no wall and no placed piece; a
		/// false result ends the game as a loss.
		/// </summary>
		private bool CheckNewPieceFits()
		{
			var preventing = CheckForCollisions(activePiece, Enumerable.Empty<Piece>());
			return 0 == preventing.Count;
		}

		private void InvalidateFallLocation()
		{
			activeFallLocation = Math.ImpossiblePoint;
		}

		/// <summary>
		/// Drops a shallow clone one row at a time while each move succeeds; a blocked move is not
		/// committed, so the clone ends on the last free row, which becomes the cached fall
		/// location.
		/// </summary>
		private void SetupFallLocation()
		{
			var tempPiece = (PositionedPiece)activePiece.ShallowClone();

			bool canNotMoveAnyFurther;
			do
			{
				var preventing = MovePiece(new Point(0, 1), tempPiece, true);
				canNotMoveAnyFurther = preventing == null || preventing.Count == 0;
			} while (canNotMoveAnyFurther);

			activeFallLocation = tempPiece.Location;
		}

		/// <summary>
		/// Returns the spawn location for a piece: a column offset, random or centred, that
		/// corrects for the piece's own boundary offset, and a row offset that depends on the board
		/// type and the stage.
		/// </summary>
		private Point Stage(Piece omino)
		{
			Rectangle ominoBoundaries = omino.GetBoundaries();

			int amountToMoveX;
			// The + 1 makes this the last offset that still fits, since a boundary width is one less
			// than the columns it spans. For example, a width of 10 and a piece 3 wide give 7, so
			// the random start is 0 to 7 and the centred offset is 3.
			int maximumFallWidth = size.X - (ominoBoundaries.Width + 1);
			if (CurrentPieceManager.settings.RandomStartPosition && maximumFallWidth > 0)
			{
				amountToMoveX = Randomizer.Random(maximumFallWidth + 1) - ominoBoundaries.Left;
			}
			else
			{
				int centerizedX = maximumFallWidth / 2;
				amountToMoveX = centerizedX - ominoBoundaries.Left;
			}

			int amountToMoveY;
			if (settings.SidebarBoard)
			{
				// A sidebar board centres the piece vertically as well.
				int fallHeight = size.Y - (ominoBoundaries.Height);
				int centerizedY = fallHeight / 2;
				amountToMoveY = centerizedY - ominoBoundaries.Top;
			}
			else
			{
				switch (settings.Stage)
				{
					case StageType.Below:
						// With a below stage the top block starts on row 0.
						amountToMoveY = -ominoBoundaries.Top;
						break;
					case StageType.Above:
						// With an above stage the bottom block lands on row stageAmount - 1, the
						// last staging row. For example, with stageAmount 4 and a boundary bottom
						// of 1 the offset is 2, which puts that block on row 3.
						amountToMoveY = -ominoBoundaries.Bottom + stageAmount - 1;
						break;
					default:
						throw new NotImplementedException(string.Format("Constructor not setup for setting stage amount with StageType {0}", settings.Stage));
				}
			}

			return new Point(amountToMoveX, amountToMoveY);
		}

		/// <summary>
		/// Amount to be staging above 
		/// </summary>
		/// <value>The staging height.</value>
		public int StagingHeight
		{
			get { return stagingHeight; }
			set {
				stagingHeight = value;
			}
		}

		#region Drawing Functions

		/// <summary>
		/// Draws back to front: diagnostics tint, background and grid, highest-row marker, placed
		/// pieces, drop shadow, active piece, on-board preview, sidebars and diagnostic text; later
		/// calls paint over earlier ones.
		/// </summary>
		public void Draw()
		{
			if (settings.SidebarBoard)
			{
				// A sidebar board re-stages its piece on every draw, so a changed
				// SidebarBoardPiece is shown centred at once.
				var item = SidebarBoardPiece;
				if (item != null)
				{
					SetNewPiece(new PositionedPiece(Stage(item), item));
					activePiece.Item.Draw(spriteBatch, activePiece.Location, this, false);
				}
			}
			else
			{
				if (settings.Diagnostics)
					spriteBatch.Draw(contentLoader.SolidTexture, boardSafe, new Color(128, 0, 0, .5f));

				DrawBackground();

				if (settings.ShowHighest)
					spriteBatch.Draw(contentLoader.SolidTexture, HighestRectangle(), Color.Gray);

				// Placed pieces are always shown once play has ended, even when ShowPieces is off.
				if (settings.ShowPieces || !StillPlaying)
				{
					foreach (var z in currentBoardPieces)
						z.Item.Draw(spriteBatch, z.Location, this);
				}

				if (null != activePiece)
				{
					if (settings.ShowDropShadow)
						activePiece.Item.Draw(spriteBatch, ActiveFallLocation, this, true);
					activePiece.Item.Draw(spriteBatch, activePiece.Location, this);

					// The preview is drawn only after the active piece has fully left the staging
					// rows, so the two never overlap there.
					if (!ActivePieceAboveStagingArea() && settings.ShowNextPieceOnBoard)
					{
						if (null != EnsureStaged())
							stagedPiece.Item.Draw(spriteBatch, stagedPiece.Location, this, true);
					}
				}

				DrawSidebars();

				if (settings.Diagnostics)
				{
					StringBuilder text = new StringBuilder(App.debugMessage.ToString());
					text.AppendLine();
					if (null != activePiece)
						text.AppendLine(activePiece.ToString());

					Performance.Timers.Display(text);

					contentLoader.Text.TopLeftText(text.ToString(), Color.Turquoise);
				}
			}
		}

		/// <summary>
		/// The gradient fills the whole border rectangle and the black grid area is drawn over it,
		/// which leaves a Border-wide gradient frame; grid lines and the stage line lie in the gaps
		/// between cells.
		/// </summary>
		private void DrawBackground()
		{
			if (settings.DisplayBackground)
			{
				spriteBatch.Draw(contentLoader.XGradient, this.gridBorder, Color.White);
				spriteBatch.Draw(contentLoader.SolidTexture, this.gridArea, Color.Black);
				if (settings.ShowGridLines)
				{
					Color gridColor = new Color(20, 20, 20);
					// Grid lines are drawn before the stage line, so the white stage line sits on
					// top of them.
					for (int i = 1; i < this.size.Y; i++) // 1 to size.Y for all lines except wall
						spriteBatch.Draw(contentLoader.SolidTexture, GridLineHorizontal(i), gridColor);

					for (int i = 1; i < this.size.X; i++) // 1 to size.X for all lines except wall
						spriteBatch.Draw(contentLoader.SolidTexture, GridLineVertical(i), gridColor);
				}
				// The stage line is the gap row above row stageAmount, where the playfield starts;
				// with a below stage it lies along the top edge.
				spriteBatch.Draw(contentLoader.SolidTexture, StageRectangle(), Color.White);
			}
		}

		/// <summary>
		/// Marker along the gap row above the highest placed block; on an empty board it lies along
		/// the bottom.
		/// </summary>
		private Rectangle HighestRectangle()
		{
			return GridLineHorizontal(HighestPiecePosition());
		}

		private Rectangle StageRectangle()
		{
			return GridLineHorizontal(this.stageAmount);
		}

		public void DrawSidebars()
		{
			if (null != this.sidebar)
			{
				if (this.sidebar.HasLeftSidebars)
					this.sidebar.Draw(this.spriteBatch, this.leftSideBarUpperLeftCorner, false);
				if (this.sidebar.HasRightSidebars)
					this.sidebar.Draw(this.spriteBatch, this.rightSideBarUpperLeftCorner, true);
			}
		}

		#endregion

		/// <summary>
		/// Converts a grid cell to the pixel of its upper-left corner, with one gap before each
		/// cell; with a 25-pixel cell and a 2-pixel gap, cell (3, 1) starts 83 pixels right of and
		/// 29 pixels below gridArea's corner.
		/// </summary>
		private Point GridPointUpperLeft(Point gridPoint)
		{
			return new Point(
				gridArea.X + (gridPoint.X * (UnitSpacing + unitSize)) + UnitSpacing,
				gridArea.Y + (gridPoint.Y * (UnitSpacing + unitSize)) + UnitSpacing
			);
		}

		private Point GridPointLowerRight(Point gridPoint)
		{
			return Math.Add(GridPointUpperLeft(gridPoint), new Point(unitSize, unitSize));
		}

		private Point GridPointCenter(Point gridPoint)
		{
			return Math.Add(GridPointUpperLeft(gridPoint), new Point(unitSize / 2, unitSize / 2));
		}

		/// <summary>
		/// Unions the gap-corner squares in front of column 0 and column size.X of a row. The
		/// result is a UnitSpacing-tall strip across the whole grid, just above that row; a row of
		/// size.Y gives the bottom gap.
		/// </summary>
		private Rectangle GridLineHorizontal(int targetHeight)
		{
			var pt1 = GridPointCornerRectangle(new Point(0, targetHeight));
			var pt2 = GridPointCornerRectangle(new Point(size.X, targetHeight));
			return Rectangle.Union(pt1, pt2);
		}

		/// <summary>
		/// Same as the horizontal case, giving the gap strip left of column targetLeft from the top
		/// to the bottom of the grid.
		/// </summary>
		private Rectangle GridLineVertical(int targetLeft)
		{
			var pt1 = GridPointCornerRectangle(new Point(targetLeft, 0));
			var pt2 = GridPointCornerRectangle(new Point(targetLeft, size.Y));
			return Rectangle.Union(pt1, pt2);
		}

		/// <summary>
		/// On the D-grid an odd X marks a vertical gap between two cells and an even X a horizontal
		/// one.
		/// </summary>
		public bool IsValleyVerticalD(Point dGridBetweenPoint)
		{
			return 1 == dGridBetweenPoint.X % 2;
		}

		/// <summary>
		/// Returns the pixel strip of a gap. The D-point is stepped to a neighbouring cell point
		/// and converted with DMath.FromD. That cell's rectangle is moved back by one gap and
		/// narrowed or flattened to gap size, covering the gap left of or above the cell.
		/// </summary>
		public Rectangle ValleyRectangleD(Point dGridBetweenPoint)
		{
			Rectangle rectangle;

			if (1 == dGridBetweenPoint.X % 2)
			{
				Point dGridVerticalPoint = new Point(dGridBetweenPoint.X + 1, dGridBetweenPoint.Y); // Vertical D-Grid point
				Point regularGridPoint = DMath.FromD(dGridVerticalPoint);
				rectangle = GridPointRectangle(regularGridPoint);
				rectangle.Offset(new Point(-UnitSpacing, 0));
				rectangle.Width = this.UnitSpacing; // Width of spacing
			} else
			{
				Point dGridHorizontalPoint = new Point(dGridBetweenPoint.X, dGridBetweenPoint.Y + 1); // Horizontal D-Grid pt
				Point regularGridPoint = DMath.FromD(dGridHorizontalPoint);
				rectangle = GridPointRectangle(regularGridPoint);
				rectangle.Offset(new Point(0,-UnitSpacing));
				rectangle.Height = this.UnitSpacing; // Height of spacing
			}

			return rectangle;
		}

		/// <summary>
		/// Cell rectangle grown by one gap on every side, so it covers the cell and the gaps around
		/// it.
		/// </summary>
		public Rectangle GridPointSurroundingRectangle(Point gridPoint)
		{
			Rectangle rect = GridPointRectangle(gridPoint);
			rect.Offset(-UnitSpacing, -UnitSpacing);
			rect.Width += UnitSpacing * 2;
			rect.Height += UnitSpacing * 2;
			return rect;
		}

		public Rectangle GridPointRectangle(Point gridPoint)
		{
			Rectangle r = new Rectangle(0, 0, unitSize, unitSize);
			r.Offset(GridPointUpperLeft(gridPoint));
			return r;
		}

		/// <summary>
		/// Small square of RotationCenterSize centred on the cell, used as a rotation-centre
		/// marker.
		/// </summary>
		public Rectangle GridPointCenterRectangle(Point gridPoint)
		{
			Rectangle r = new Rectangle(0, 0, RotationCenterSize, RotationCenterSize);
			r.Offset(Math.Add(GridPointCenter(gridPoint), new Point(-RotationCenterSize / 2, -RotationCenterSize / 2)));
			return r;
		}

		/// <summary>
		/// Square of RotationCenterSize that ends exactly at the cell's upper-left pixel; since its
		/// size equals UnitSpacing, it fills the gap corner before the cell.
		/// </summary>
		public Rectangle GridPointCornerRectangle(Point gridPoint)
		{
			Rectangle r = new Rectangle(0, 0, RotationCenterSize, RotationCenterSize);
			r.Offset(Math.Add(GridPointUpperLeft(gridPoint), new Point(-RotationCenterSize, -RotationCenterSize)));
			return r;
		}

		public Vector2 Middle()
		{
			return Math.Middle(this.gridArea);
		}

		/// <summary>
		/// Rejects player input while the initial piece manager is feeding pieces, by throwing
		/// MessageException.
		/// </summary>
		private void EnsureControlsValid()
		{
			if (UsingInitialPieceManager())
			{
				throw new MessageException("These pieces dropping at the beginning of the game can't be manipulated.\r\nPlease wait until they are finished.");
			}
		}

		/// <summary>
		/// Menu and Pause are looked for over the whole batch first, and they return a mode change
		/// before any other action runs. After that each action is applied in order. Because the
		/// validity check runs before the switch, during the initial drops any action in the batch
		/// throws, even Help or a scroll.
		/// </summary>
		protected override GameMode ProcessActions(IEnumerable<GameAction> actionsToPerform)
		{
			if (actionsToPerform != null) {

				foreach (GameAction item in actionsToPerform)
					switch(item)
					{
						case GameAction.Menu:
							return GameMode.Quitting;
						case GameAction.Pause:
							return GameMode.Paused;
					}

				foreach (var action in actionsToPerform) {
					EnsureControlsValid ();

					switch (action) {
						case GameAction.Clockwise:
						case GameAction.CounterClockwise:
							this.RotatePiece (action);
							break;
						case GameAction.Flip:
							this.FlipPiece ();
							break;
						case GameAction.QuickDrop:
							this.QuickDropPiece ();
							break;
						case GameAction.Store:
							this.StorePiece ();
							break;
						case GameAction.Up:
						case GameAction.Down:
						case GameAction.Left:
						case GameAction.Right:
							this.MovePiece (action);
							break;
						default:
							throw new NotImplementedException (string.Format ("the action {0} has not been implemented in Board.Actions()", action));
						case GameAction.Pause:
						case GameAction.Menu:
						case GameAction.Help:
						case GameAction.ScrollUp:
						case GameAction.ScrollDown:
							break;
					}
				}
			}

			return GameMode.NoAction;
		}

		protected override void ProcessCartesian(GameActionCartesian action, Vector2 cartesian)
		{
			// Zero input skips the check so that idle input does not throw during the initial
			// drops; the value is still passed on.
			if (cartesian != Vector2.Zero)
				EnsureControlsValid();

			switch (action) {
				case GameActionCartesian.FastMove:
					FastMovePiece (cartesian);
					break;
				case GameActionCartesian.RotationPosition:
					ChangeRotationPosition (cartesian);
					break;
				default:
					throw new NotImplementedException (string.Format ("the GameActionCartesian {0} has not been implemented in Board.Cartesian()", action));
			}
		}

		protected override void ProcessRay(GameActionRay action, float ray)
		{
			// As with cartesian input, only a non-zero ray is checked.
			if (0 != ray)
				EnsureControlsValid();

			switch (action) {
				case GameActionRay.SlideLeft:
				case GameActionRay.SlideRight:
					SlideNextPiece (action, ray);
					break;
				default:
					throw new NotImplementedException (string.Format ("the GameActionRay {0} has not been implemented in Board.Ray()", action));
			}
		}

		/// <summary>
		/// Exchanges the active piece with the manager's storage. When the manager hands back a
		/// different piece, that piece spawns afresh at its staging position, and the cached fall
		/// location and staged preview are cleared so both get recomputed.
		/// </summary>
		public GameMode StorePiece()
		{
			if (null != activePiece)
			{
				Piece fromStorage = this.CurrentPieceManager.StorePiece(activePiece.Item);
				if (activePiece.Item != fromStorage)
				{
					SetNewPiece(new PositionedPiece(Stage(fromStorage), fromStorage));
					activeFallLocation = Math.ImpossiblePoint;
					stagedPiece = null;
				}
			}
			return GameMode.NoAction;
		}

		/// <summary>
		/// Also sets the gravity timer: DropImmediately makes the next CheckAdvance step at once,
		/// otherwise the MaxValue sentinel gives the new piece a full interval.
		/// </summary>
		private void SetNewPiece(PositionedPiece newPiece)
		{
			this.activePiece = newPiece;
			if (settings.DropImmediately)
				lastFallTime = TimeSpan.Zero;
			else
				lastFallTime = TimeSpan.MaxValue;
		}

		/// <summary>
		/// Moves the active piece straight to its cached fall location, then chooses the landing
		/// timing by QuickDrop style; nothing happens when the piece already sits there.
		/// </summary>
		public GameMode QuickDropPiece()
		{
			if (null != activePiece && GameModes.QuickDropStyle.None != settings.QuickDrop && ActiveFallLocation != activePiece.Location)
			{
				activePiece.Location = ActiveFallLocation;
				switch (settings.QuickDrop)
				{
					case QuickDropStyle.None: // Nothing
						break;
					case QuickDropStyle.Soft: // Freeze the lastFallTime, and the piece gets dropped after the initial delay
						this.lastFallTime = TimeSpan.MaxValue;
						break;
					case QuickDropStyle.Hard: // Has no delay - super drops
						this.lastFallTime = TimeSpan.Zero;
						// Marking the soft-landing cycle makes the next blocked Advance lock the
						// piece even when SoftLanding is on.
						this.inSoftLandingCycle = true;
						break;
					default:
						throw new NotImplementedException(string.Format("The QuickDropStyle {0} has not been implemented in QuickDropPiece", settings.QuickDrop));
				}
			}
			return GameMode.NoAction;
		}

		public void RotatePiece(GameAction button)
		{
			ManipulatePiece(delegate(PositionedPiece piece)
			{
				return RotatePiece(button, piece);
			});
		}

		public void FlipPiece()
		{
			if (this.settings.AllowFlip)
				ManipulatePiece(piece => FlipPiece(piece));
		}

		/// <summary>
		/// Applies a rotate or flip to the active piece. When PreRotate is on and both slide
		/// triggers are past .5, it acts on the staged preview instead and writes the result back
		/// to manager preview slot 0. A success with EasySpin restarts the gravity timer, and a
		/// sound marks success or failure.
		/// </summary>
		private void ManipulatePiece(Func<PositionedPiece, bool> invokee)
		{
			PositionedPiece pieceToManipulate = this.activePiece;

			bool pieceMustReplace = false;
			if (this.settings.PreRotate && this.slideAmountLeft > .5 && this.slideAmountRight > .5)
			{
				pieceToManipulate = EnsureStaged();
				if (null != pieceToManipulate)
					pieceMustReplace = true;
			}

			if (null != pieceToManipulate)
			{
				bool success = invokee.Invoke(pieceToManipulate);

				if (success && settings.EasySpin)
					lastFallTime = TimeSpan.MaxValue;

				PlayActionNoise(success);
			}

			if (pieceMustReplace)
				CurrentPieceManager.SetPreviewPiece(0, pieceToManipulate.Item);
		}

		/// <summary>
		/// Invokees action on a copy of pieceToChange; attempting to kick if there is a wall, and then returns if it was successful in shifting it,
		/// </summary>
		/// <returns><c>true</c>, if piece to change was gotten valid, <c>false</c> otherwise.</returns>
		/// <param name="invokee">Invokee.</param>
		/// <param name="pieceToChange">Piece to change.</param>
		private bool ChangePieceTryKickGetValid(Action<PositionedPiece> invokee, PositionedPiece pieceToChange)
		{
			// The plain change is tried first; when nothing blocks it, it is already committed to
			// pieceToChange.
			var preventing = this.ChangePieceGetPreventing(invokee, pieceToChange);

			// Blocking items are handled in turn. A side wall pushes the piece away one column at
			// a time and ends the attempt. A floor or ceiling fails at once. A blocking piece
			// tries one column right, then one column left, and moves on to the next item if both
			// fail.
			if (settings.WallKick) {
				foreach (IBlockingItem prevent in preventing)
				{
					if (prevent is BlockingWall)
					{
						BlockingWall p = (BlockingWall)prevent;
						GameAction direction = p.Direction;
						switch (direction)
						{
							case GameAction.Left:
							case GameAction.Right:
								// The kick goes away from the wall's side; a Left wall gives (1,
								// 0).
								Point amountToKick = GetMoveAmount (direction).Negate ();

								var proposed = (PositionedPiece)pieceToChange.ShallowClone ();
								bool blockedBySameWall = true;
								// Keeps stepping away while the same wall still blocks; it stops
								// with success as soon as the change fits, and fails once only
								// other things block it.
								do {
									proposed.Location = Math.Add(proposed.Location, amountToKick);
									var newPreventing = ChangePieceGetPreventing (invokee, proposed);

									if (newPreventing == null ||  newPreventing.Count == 0)
									{
										pieceToChange.Item = proposed.Item;
										pieceToChange.Location = proposed.Location;
										return true;
									}

									blockedBySameWall = false; // Just to make sure it doesn't loop forever with no walls.
									foreach (var item in newPreventing)
									{
										if (item is BlockingWall && ((BlockingWall)item).Direction == direction)
										{
											blockedBySameWall = true;
											break;
										}
									}
								} while (blockedBySameWall);
								goto case GameAction.Up;
							default:
								throw new Exception (string.Format ("How did this happen? A Blocking wall that wasn't a direction? {0}", direction));
							case GameAction.Up:
							case GameAction.Down:
								return false;
						}
					}

					// A piece is in the way: try the change shifted one column right, then one
					// column left.
					Point movementAmount = new Point(1, 0);
					PositionedPiece kickedPiece = (PositionedPiece)pieceToChange.ShallowClone();
					kickedPiece.Location = Math.Add(kickedPiece.Location, movementAmount);
					var preventingKicked = ChangePieceGetPreventing(invokee, kickedPiece);

					bool preventsKicked = !(preventingKicked == null ||
						preventingKicked.Count == 0);

					if (preventsKicked)
					{
						movementAmount = movementAmount.Negate ();
						kickedPiece = (PositionedPiece)pieceToChange.ShallowClone();
						kickedPiece.Location = Math.Add(kickedPiece.Location, movementAmount);
						preventingKicked = ChangePieceGetPreventing(invokee, kickedPiece);
						preventsKicked = !(preventingKicked == null ||
						                       preventingKicked.Count == 0);
					}

					if (!preventsKicked)
					{
						pieceToChange.Item = kickedPiece.Item;
						pieceToChange.Location = kickedPiece.Location;
						return true;
					}
				}
			}

			// Without a successful kick, the result is whether the first attempt fitted.
			return preventing != null ? preventing.Count == 0 : true;
		}

		/// <summary>
		/// Change piece, and return what prevents the change.  Works on a clone before implementing changes.
		/// </summary>
		/// <returns>The piece get preventing.</returns>
		/// <param name="invokee">Invokee.</param>
		/// <param name="pieceToChange">Piece to change.</param>
		private List<IBlockingItem> ChangePieceGetPreventing(Action<PositionedPiece> invokee, PositionedPiece pieceToChange)
		{
			return ChangePieceGetPreventing (invokee, pieceToChange, new Piece[]{ pieceToChange.Item});
		}

		/// <summary>
		/// Applies invokee to a clone of the item inside a new positioned wrapper, then checks
		/// collisions, skipping the given pieces and the item itself. Only a collision-free result
		/// is copied back to pieceToChange. The cached fall location is invalidated on every call,
		/// successful or not.
		/// </summary>
		private List<IBlockingItem> ChangePieceGetPreventing(Action<PositionedPiece> invokee, PositionedPiece pieceToChange, Piece[] piecesToIgnore)
		{
			AssertOverlappingBlocksDontExist();

			List<IBlockingItem> preventing;
			Piece pieceTemporary = pieceToChange.Item.Clone();
			Point pieceLocation = pieceToChange.Location;
			PositionedPiece pieceForManipulation = new PositionedPiece(pieceLocation, pieceTemporary);

			invokee.Invoke(pieceForManipulation);

			preventing = CheckForCollisions (pieceForManipulation, piecesToIgnore);
			if (preventing.Count == 0) {
				pieceToChange.Location = pieceForManipulation.Location;
				pieceToChange.Item = pieceForManipulation.Item;
			}

			AssertOverlappingBlocksDontExist();
			InvalidateFallLocation();

			return preventing;
		}

		private bool FlipPiece(PositionedPiece pieceToFlip)
		{
			return this.ChangePieceTryKickGetValid(item => {  item.Item.Flip();  }, pieceToFlip);
		}

		private bool RotatePiece(GameAction button, PositionedPiece pieceToRotate)
		{
			return this.ChangePieceTryKickGetValid(item => {  item.Item.Rotate(button);  }, pieceToRotate);
		}

		/// <summary>
		/// Moves a group of placed pieces one step each. Every group member is passed as an ignore,
		/// so pieces in the group never block each other, only outside pieces or walls do. Each
		/// moved piece's BlockingPieces is cleared, and a blocked member throws.
		/// </summary>
		private bool MoveAlreadyPlacedPieces(Point moveAmount, IEnumerable<PositionedPiece> piecesToMove)
		{
			var pieceRepresentors = piecesToMove.Select(piece => piece.Item).ToArray();

			PositionedItem<Piece> wouldCollide = null;
			foreach (PositionedPiece piece in piecesToMove)
			{
				var preventing = MovePiece(moveAmount, piece, pieceRepresentors, false);
				if (preventing != null && preventing.Count > 0)
				{
					wouldCollide = piece;
					break;
				}

				piece.BlockingPieces = null;
			}

			// If we could move them when one piece can't move, something is wrong bad
			if (wouldCollide != null)
				throw new Exception("Why didn't everything move? I must have done my graph wrong?");

			return true;
		}

		/// <summary>
		/// Works out what would block a piece one row lower by moving a shallow clone, skipping
		/// both items so the piece is never counted as blocking itself.
		/// </summary>
		public List<IBlockingItem> CheckPreventingIfAdvanced(PositionedPiece pieceToCheckPreventing)
		{
			PositionedPiece copyOfPieceToAdvance = (PositionedPiece)pieceToCheckPreventing.ShallowClone();
			return MovePiece(new Point(0, 1), copyOfPieceToAdvance, new Piece[] { pieceToCheckPreventing.Item, copyOfPieceToAdvance.Item }, false);
		}

		private List<IBlockingItem> MovePiece(Point moveAmount, PositionedPiece pieceToMove, bool isShadowPiece)
		{
			return MovePiece(moveAmount, pieceToMove, new Piece[]{ pieceToMove.Item }, isShadowPiece);
		}

		private List<IBlockingItem> MovePiece(Point moveAmount, PositionedPiece pieceToMove, Piece[] ignores, bool isShadowPiece)
		{
			var preventing = ChangePieceGetPreventing (delegate(PositionedPiece item){ item.Location = Math.Add(item.Location, moveAmount); }, pieceToMove, ignores);
			// With EasyMove, a successful player move restarts the drop timer. Shadow probes and
			// moves of no distance never do this.
			if (preventing.Count == 0 && moveAmount != Point.Zero && settings.EasyMove && !isShadowPiece)
				lastFallTime = TimeSpan.MaxValue;
			return preventing;
		}

		/// <summary>
		/// Turns a stick vector into repeated one-cell moves. Y is negated, so positive input moves
		/// toward row 0, and without AllowUp that part is clamped to downward only. For example, an
		/// X input of 0.6 with a multiplier of 3 scales to 1.8, so only pass 1 moves, one cell
		/// right.
		/// </summary>
		public GameMode FastMovePiece(Vector2 value)
		{
			if (settings.FastMove)
				if (this.activePiece != null)
				{
					this.fastMoveAmount = new Vector2(value.X, -value.Y);

					if (!settings.AllowUp)
						fastMoveAmount.Y = System.Math.Max(fastMoveAmount.Y, 0);

					fastMoveAmount = fastMoveAmount.Multiply(settings.FastMoveMultiplier);
					// Repeats up to FastMoveMultiplier single-cell steps on each axis. An axis
					// steps on pass i only while its scaled magnitude is at least i, so input
					// below 1 after scaling never moves.
					for (int i = 1; i <= settings.FastMoveMultiplier; i++)
					{
						if (System.Math.Abs(fastMoveAmount.X) >= i)
							MovePiece(new Point(System.Math.Sign(fastMoveAmount.X), 0), activePiece, false);
						if (System.Math.Abs(fastMoveAmount.Y) >= i)
							MovePiece(new Point(0, System.Math.Sign(fastMoveAmount.Y)), activePiece, false);
					}
				}
			return GameMode.NoAction;
		}


		public GameMode ChangeRotationPosition(Vector2 value)
		{
			if (settings.AllowCustomRotationPosition)
			{
				customRotationPosition = value;
				SetRotationPosition();
			}
			return GameMode.NoAction;
		}

		/// <summary>
		/// Applies the custom rotation point unless there is no active piece, or the new point is
		/// non-zero and within CustomRotationQuadranceTolerance of the one applied last; a zero
		/// point is always applied.
		/// </summary>
		private void SetRotationPosition()
		{
			if (!(null == activePiece || (customRotationPosition != Vector2.Zero && Math.Quadrance(customRotationPosition, storedRotationPosition) <= settings.CustomRotationQuadranceTolerance)))
			{
				this.activePiece.Item.SetRotationPosition(customRotationPosition);
				storedRotationPosition = customRotationPosition;
			}
		}

		/// <summary>
		/// 0.0 is normal; -1.0 is far left; 1.0 is far right
		/// </summary>
		public GameMode SlideNextPiece(GameActionRay action, float value)
		{
			// Each trigger value is kept separately, and the staged piece is positioned by their
			// difference, right minus left.
			switch (action) {
				case GameActionRay.SlideLeft:
					this.slideAmountLeft = value;
					break;
				case GameActionRay.SlideRight:
					this.slideAmountRight = value;
					break;
				default:
					throw new Exception ("Only left and right are supported for slide next piece.");
			}

			this.SlideNextPiece(this.slideAmountRight - this.slideAmountLeft);
			return GameMode.NoAction;
		}

		/// <summary>
		/// Shifts the staged preview sideways by a fraction of the free columns on the chosen side;
		/// the value is clamped to -1..1, and 0 restores the normal staging position. For example,
		/// with width 10 and the piece's blocks in columns 3 to 5, there are 3 free columns left
		/// and 4 right. 0.5 moves 2 columns right, while -0.5 gives -1.5, truncated to 1 column
		/// left.
		/// </summary>
		public void SlideNextPiece(float value)
		{
			value = System.Math.Min(System.Math.Max(value, -1), 1);

			if (settings.AllowSlide)
				if (null != EnsureStaged())
				{
					Point standardPoint = Stage(stagedPiece.Item);
					if (value == 0)
						stagedPiece.Location = standardPoint;
					else
					{

						Rectangle boundaries = stagedPiece.Item.GetBoundaries();
						int highestAvailableSpace;
						if (value < 0)
							highestAvailableSpace = standardPoint.X + boundaries.Left;
						else
							highestAvailableSpace = (size.X) - (standardPoint.X + boundaries.Right + 1); // +1 because 0,0 is 1,1 with only one block.
						int originMovement = (int)(highestAvailableSpace * value);
						stagedPiece.Location = new Point(standardPoint.X + originMovement, standardPoint.Y);
					}
				}
				
		}

		public GameMode MovePiece(GameAction button)
		{
			//Canget called before we get a valid piece.
			if (null != activePiece)
			{
				Point moveAmount = GetMoveAmount(button);

				MovePiece(moveAmount, activePiece, false);
			}
			return GameMode.NoAction;
		}

		/// <summary>
		/// Up moves only when AllowUp is set; otherwise it returns a zero move, which leaves the
		/// position unchanged.
		/// </summary>
		private Point GetMoveAmount(GameAction button)
		{
			switch (button)
			{
				case GameAction.Left:
					return new Point(-1, 0);
				case GameAction.Right:
					return new Point(1, 0);
				case GameAction.Down:
					return new Point(0, 1);
				case GameAction.Up:
					return new Point(0, settings.AllowUp ? -1 : 0);
				default:
					throw new NotImplementedException(string.Format("Button {0} does not have a move amount.", button));
			}
		}

		/// <summary>
		/// Collects every obstacle for each block of the piece: a wall side when the block is
		/// outside the grid, and the first placed piece covering its cell. The piece's own item and
		/// the exclusions are skipped. One obstacle can appear several times, and an empty list
		/// means the piece fits.
		/// </summary>
		private List<IBlockingItem> CheckForCollisions(PositionedPiece piece, IEnumerable<Piece> exclusions)
		{
			var preventing = new List<IBlockingItem>();

			foreach (var positionedBlock in piece.Enumerate()) {
				var doNotCheck = new List<Piece>();
				doNotCheck.Add(piece.Item);
				doNotCheck.AddRange(exclusions);

				var wall = CheckForCollisionsWithWall(positionedBlock.Location);
				if (wall.HasValue)
					preventing.Add(new BlockingWall() { Direction = wall.Value });
				
				var other = CheckForCollisionsWithPieces(positionedBlock.Location, doNotCheck);
	
				if (null != other)
					preventing.Add(other);
			}

			return preventing;
		}

		/// <summary>
		/// Side checks come first, so a block outside a corner reports Left or Right rather than
		/// Down or Up. Rows grow downward, so a Y at or past size.Y is the floor.
		/// </summary>
		private GameAction? CheckForCollisionsWithWall(Point location)
		{
			if (location.X < 0)
				return GameAction.Left;
			if (location.X >= size.X)
				return GameAction.Right;
			if (location.Y >= size.Y)
				return GameAction.Down;
			if (location.Y < 0)
				return GameAction.Up;
			return null;
		}

		/// <summary>
		/// Pieces are skipped by their item, compared with List.Contains; returns the first placed
		/// piece covering the location, or null.
		/// </summary>
		private PositionedPiece CheckForCollisionsWithPieces(Point location, List<Piece> excludingPieces)
		{
			foreach (var set in currentBoardPieces)
				if (!excludingPieces.Contains(set.Item))
					foreach (var positionedBlock in set.Enumerate()) {
						if (location == positionedBlock.Location)
							return set;
					}
			return null;
		}

		/// <summary>
		/// Each frame a playing board first applies gravity and then decides what happens next.
		/// Once CheckNewPiece returns false the board stops updating, and the game-over sound plays
		/// only for a loss.
		/// </summary>
		public void Update(GameTime gameTime)
		{
			if (!this.settings.SidebarBoard)
			{
				AssertPiecesHaventMerged();
				if (this.StillPlaying)
				{
					CheckAdvance(gameTime);
					this.StillPlaying = CheckNewPiece();
					if (!this.StillPlaying && this.Lost)
						this.PlayGameOver();
				}
				AssertPiecesHaventMerged();
			}
		}

		private void AssertPiecesHaventMerged()
		{
		}

		private void AssertOverlappingBlocksDontExist()
		{
		}

		/// <summary>
		/// Counts grid cells, staging rows included, that hold at least one block; the break stops
		/// a cell that is covered twice from counting twice.
		/// </summary>
		private int CountAllSpacesWithBlocks()
		{
			PositionedItem<Block>[] allBlocks = GetAllBlocks();
			int count = 0;
			for (int x = 0; x < settings.BoardWidth; x++)
				for (int y = 0; y < settings.BoardHeight + this.stageAmount; y++)
					foreach (var block in allBlocks)
						if (block.Location.X == x && block.Location.Y == y)
						{
							count++;
							break;
						}
			return count;
		}

		private PositionedItem<Block>[] GetAllBlocks()
		{
			return this.currentBoardPieces.SelectMany(item => item.Enumerate()).ToArray();
		}

		private int CountAllBlocks()
		{
			int count = 0;
			foreach (var item in this.currentBoardPieces)
				foreach (var block in item.Enumerate())
					count++;
			return count;
		}

		/// <summary>
		/// Lazily fills the staged preview from manager preview slot 0 at its normal staging
		/// position; while the initial manager is in use nothing new is staged.
		/// </summary>
		private PositionedPiece EnsureStaged()
		{
			if (stagedPiece == null && !UsingInitialPieceManager())
			{
				var item = this.CurrentPieceManager.GetPreviewPiece(0);
				if (null != item)
					stagedPiece = new PositionedPiece(Stage(item), item);
			}
			return stagedPiece;
		}

		/// <summary>
		/// Advances the board state while no piece is active, doing one kind of work per call.
		/// Pending falls come first, then completion removal, then the loss check, one-time start
		/// pieces, manager switching and spawning the next piece. It returns false when play ends,
		/// setting Lost for a loss, and true otherwise, including whenever a piece is still active.
		/// </summary>
		private bool CheckNewPiece()
		{
			// Switches to normal play as soon as the initial manager is empty, even while a piece
			// is still falling.
			if (this.UsingInitialPieceManager() && !this.CurrentPieceManager.HasPieces())
			{
				this.CurrentPieceManager = this.primaryPieceManager;
			}

			if (activePiece == null)
			{
				if (shouldMakeThingsFall)
				{
					// Falls run one step per call, so pieces drop one row per update until nothing
					// moves; the next call then checks completions again, so chains of completions
					// are found.
					bool happened = MakeSomethingFall();
					if (!happened)
						shouldMakeThingsFall = false;
					return true;
				}
				else if (RemoveCompletes())
				{
					// A removal that empties the board counts as a clear; otherwise the removed
					// blocks may leave pieces hanging, so falls are scheduled.
					if (BoardIsEmpty())
					{
						PlayClearMusic();
						ClearsIncrement();
					}
					else
					{
						PlayCompleteNoise();
						shouldMakeThingsFall = true;
					}
					return true; 
				}
				else
				{
					// Check if the board is full to capacity... because of all the work we just did (things fall, removing blocks).
					if (this.settings.Stage == StageType.Above)
					{
						// A placed block on any row above stageAmount, that is inside the staging
						// rows, means the stack reached the top.
						int topBlockPosition = HighestPiecePosition();
						if (topBlockPosition < this.stageAmount)
						{
							this.Lost = true;
							return false;
						}
					}

					if (!this.placedStartPieces && null != settings.StartPieces)
					{
						foreach (var item in settings.StartPieces)
						{
							this.currentBoardPieces.Add(item.PieceClone());
						}
					}
					this.placedStartPieces = true;
		
					// Initial random pieces stop once the stack is at least settings.High rows
					// tall. For example, with 20 rows and the highest block on row 14 the height
					// is 6, so a High of 6 stops them.
					if (this.UsingInitialPieceManager() &&
						0 <= this.HighestHeight() - settings.High)
					{
						this.InitialPieceManager.StopSendingRandomPieces();
					}

					if (this.UsingInitialPieceManager() && !this.InitialPieceManager.HasPieces())
					{
						this.CurrentPieceManager = this.primaryPieceManager;
					}

					// The staged preview, if there is one, becomes the active piece first; it must
					// fit at its spawn position or the game is lost.
					SetNewPiece(stagedPiece);
					stagedPiece = null;
					if (activePiece != null && !CheckNewPieceFits())
					{
						this.Lost = true;
						return false;
					}

					{
						// Next is called whether or not a staged piece was promoted, but its
						// result is used only when no piece is active yet. When it yields nothing,
						// a piece is taken from storage; when storage is empty too, play ends
						// without a loss.
						var item = this.CurrentPieceManager.Next();
						if (activePiece == null)
							if (null != item)
							{
								SetNewPiece(new PositionedPiece(Stage(item), item));
								if (!CheckNewPieceFits())
								{
									this.Lost = true;
									return false;
								}
							}
							else
							{
								var item2 = this.CurrentPieceManager.StorePiece(null);
								if (null != item2)
									SetNewPiece(new PositionedPiece(Stage(item2), item2));
								else
									return false;
							}
					}
					return true;
				}
			}
			return true;
		}

		/// <summary>
		/// Stack height in rows; it is 0 on an empty board, because HighestPiecePosition then
		/// returns size.Y.
		/// </summary>
		private int HighestHeight()
		{
			return this.size.Y - HighestPiecePosition();
		}

		/// <summary>
		/// Smallest row index of any placed block, which is the top of the stack since rows grow
		/// downward.
		/// </summary>
		private int HighestPiecePosition()
		{
			var height = size.Y;
			foreach (var item in currentBoardPieces)
			{
				foreach (var block in item.Enumerate())
					if (height > block.Location.Y)
						height = block.Location.Y;
			}
			return height;
		}

		/// <summary>
		/// True while any block of the active piece is on a staging row; with a below stage
		/// stageAmount is 0, so this is never true.
		/// </summary>
		private bool ActivePieceAboveStagingArea()
		{
			foreach (var block in this.activePiece.Enumerate())
				if (block.Location.Y < stageAmount)
					return true;
			return false;
		}

		/// <summary>
		/// Performs one fall step according to the fall style; for PiecesFall the result is whether
		/// any piece moved.
		/// </summary>
		private bool MakeSomethingFall() {
			switch (settings.Fall)	{
				case FallStyle.PiecesFall:
	

					var pieceDependenciesByWall = new Dictionary<PositionedPiece, Object>();
					var pieceDependenciesByPiece = new Dictionary<PositionedPiece, Object>();
					var itemSpecificDependency = new Dictionary<PositionedPiece, Object>();

					// Each placed piece is passed to FallDependencyMath with the three
					// dictionaries; afterwards the keys of pieceDependenciesByPiece are moved down
					// one row as a group.
					foreach (var piece in this.currentBoardPieces)
						FallDependencyMath.CheckIfPieceBlockedByWall(piece, pieceDependenciesByWall, pieceDependenciesByPiece, itemSpecificDependency, this);

					if (pieceDependenciesByPiece.Any()) {
						var moveSuccess = this.MoveAlreadyPlacedPieces (new Point (0, 1), pieceDependenciesByPiece.Keys);
						if (!moveSuccess)
							throw new Exception ("Why didn't anything move? I must have done my math wrong.");

						return true;
					}
					break;

				case FallStyle.RemoveWholeLine:
					bool somethingFell = false;

					// In whole-line style, for each empty row the pieces judged to lie above it
					// are moved down one row.
					for (int row = 0; row < size.Y; row++) {
						bool rowOccupied = false;

						// Checking if any block in the row is occupied.
						for (int column = 0; column < size.X; column++) {
							Func<PositionedItem<Block>, bool> isPositionedBlockOfCurrentLine =  block => block.Location.X == column && block.Location.Y == row;
							
							if (this.currentBoardPieces.Any(piece => piece.Enumerate().Any(isPositionedBlockOfCurrentLine)))
							{
								rowOccupied = true;
								break;
							}
						}
						//If it's empty...
						if (!rowOccupied) { 
							foreach (var ominoPair in this.currentBoardPieces) {
								if (ominoPair.Enumerate().First().Location.Y < row) { // We don't know the highest piece; we just know the way the blocks are drawn we can just check the first one.
									ominoPair.Location = new Point(ominoPair.Location.X, ominoPair.Location.Y + 1);
								}
							}
						}
					}
	
					return somethingFell;
				default:
					throw new NotImplementedException(string.Format("fallStyle {0} not implemented in MakeSomethingFall", settings.Fall));
			}

			return false;
		}

		private bool BoardIsEmpty()
		{
			return this.currentBoardPieces.Count == 0;
		}

		/// <summary>
		/// Snapshot of the placed blocks as a size.X by size.Y grid, with null for empty cells.
		/// Each cell carries its colour and a Remove mark, so completions are found on the full
		/// board before anything is deleted. Every block must lie inside the grid, or the indexing
		/// throws.
		/// </summary>
		private class BoardData
		{
			public BoardDataItem[,] Data { get; set; }

			public BoardData(Board board)
			{
				this.Data = new BoardDataItem[board.size.X, board.size.Y];
				foreach (var positionedPiece in board.currentBoardPieces)
				{
					foreach (var positionedBlock in positionedPiece.Enumerate())
					{
						Data[positionedBlock.Location.X, positionedBlock.Location.Y] = new BoardDataItem(positionedBlock.Item);
					}
				}
			}

			public class BoardDataItem
			{
				public BoardDataItem(Block block)
				{
					this.ColorIndex = block.ColorIndex;
					this.Remove = false;
				}

				public int ColorIndex { get; set; }
				public bool Remove { get; set; }
			}
		}
	

		/// <summary>
		/// Marks completed cells on a BoardData snapshot using the Complete style, then removes
		/// every marked block, and returns whether anything was removed. Marking before removing
		/// lets overlapping completions share cells without changing what is detected.
		/// </summary>
		private bool RemoveCompletes()
		{
			var boardData = new BoardData(this);

			switch (settings.Complete)
			{
				case CompleteStyle.Lines:
				{
					// Counts consecutive full rows from top to bottom. Once the run reaches
					// CompleteCount, the whole run so far is marked and Completes is incremented,
					// and again for each further full row. With CompleteCount 2 and full rows 17
					// to 19, row 18 marks 17 and 18 and row 19 marks 17 to 19, for two increments.
					var counter = 0;
					for (var currentLine = 0; currentLine < size.Y; currentLine++)
					{
						bool filled = true;
						for (int column = 0; column < size.X; column++)
							if (boardData.Data[column, currentLine] == null)
							{
								filled = false;
								break;
							}
						if (filled)
						{
							counter++;
							if (counter >= settings.CompleteCount)
							{
								for (var i = 0; i < counter; i++)
									for (int column = 0; column < size.X; column++)
										boardData.Data[column, currentLine - i].Remove = true;
								this.CompletesIncrement();
							}
						}
						else counter = 0;
					}
				} break;
				case CompleteStyle.Straight:
				{
					//Horizontal
					for (int currentRow = 0; currentRow < this.size.Y; currentRow++)
					{
						int currentColorIndex = -1;
						int currentColorCount = 0;
						for (int currentColumn = 0; currentColumn < this.size.X; currentColumn++)
						{
							// getPrevious(k) reads the cell k steps back along the row; it is
							// called only within this iteration, so it sees the current column.
							Func<int, BoardData.BoardDataItem> getPrevious = (goBack) => boardData.Data[currentColumn - goBack, currentRow];
							CheckStraightConnections(boardData.Data[currentColumn, currentRow], getPrevious, ref currentColorIndex, ref currentColorCount);
						}
					}

					//Vertical
					for (int currentColumn = 0; currentColumn < this.size.X; currentColumn++)
					{
						int currentColorIndex = -1;
						int currentColorCount = 0;
						for (int currentRow = 0; currentRow < this.size.Y; currentRow++)
						{
							Func<int, BoardData.BoardDataItem> getPrevious = (goBack) => boardData.Data[currentColumn, currentRow - goBack];
							CheckStraightConnections(boardData.Data[currentColumn, currentRow], getPrevious, ref currentColorIndex, ref currentColorCount);
						}
					}
				}break;
				case CompleteStyle.Squares:
				{
					// Checks every CompleteCount-sized square window that fits inside the grid. A
					// window whose cells all share the corner's colour is marked, and each
					// overlapping window counts as its own completion.
					for (int x = 0; x <= size.X - settings.CompleteCount; x++)
					{
						for (int y = 0; y <= size.Y - settings.CompleteCount; y++)
						{
							var corner = boardData.Data[x, y];
							if (corner != null)
							{
								bool someoneIsntTheSame = false;

								for (int a = 0; a < settings.CompleteCount; a++)
								{
									for (int b = 0; b < settings.CompleteCount; b++)
									{
										var cell = boardData.Data[x + a, y + b];
										if (cell == null || corner.ColorIndex != cell.ColorIndex)
										{
											someoneIsntTheSame = true;
											break;
										}
									}
									if (someoneIsntTheSame)
										break;
								}

								if (!someoneIsntTheSame)
								{
									for (int a = 0; a < settings.CompleteCount; a++)
									{
										for (int b = 0; b < settings.CompleteCount; b++)
										{
											boardData.Data[x + a, y + b].Remove = true;
										}
									}
									this.CompletesIncrement();
								}
							}
						}
					}
				}break;
				case CompleteStyle.Nothing:
					break;
				default: 
					throw new NotImplementedException(string.Format("CompleteStyle {0} not implemented in Quaronix.Flex.Board.RemoveCompletes.", settings.Complete));
			}

			bool somethingWasRemoved = false;

			// Removal happens only after all marking, one block per marked cell.
			for (int x = 0; x < boardData.Data.GetLength(0); x++)
			{
				for (int y = 0; y < boardData.Data.GetLength(1); y++)
				{
					var temp = boardData.Data[x, y];

					if (temp != null && temp.Remove)
					{
						RemoveBlock(new Point(x, y));
						somethingWasRemoved = true;
					}
				}
			}
				
			return somethingWasRemoved;
		}

		/// <summary>
		/// Tracks the current run of equal colours along a line. An empty cell resets the run and a
		/// new colour restarts it at 1. Once the run reaches CompleteCount every cell in it is
		/// marked and Completes is incremented, again for each longer run. With CompleteCount 3 and
		/// four cells of one colour, the third cell marks three cells and the fourth marks four,
		/// for two increments.
		/// </summary>
		private void CheckStraightConnections(BoardData.BoardDataItem item, Func<int, BoardData.BoardDataItem> getPrevious, ref int currentColorIndex, ref int currentColorCount)
		{
			if (item == null)
			{
				currentColorIndex = -1;
				currentColorCount = 0;
				return;
			}
			if (item.ColorIndex != currentColorIndex)
			{
				currentColorIndex = item.ColorIndex;
				currentColorCount = 0;
			}
			currentColorCount++;

			if (currentColorCount >= settings.CompleteCount)
			{
				var temp = currentColorCount;
				while (temp > 0)
				{
					temp--;
					var b = getPrevious(temp);
					b.Remove = true;
				}
				this.CompletesIncrement();
			}
		}

		/// <summary>
		/// Pieces are collected first and changed afterwards, because the list cannot be modified
		/// while it is being enumerated. Each changed piece is flagged destroyed and replaced by
		/// the pieces CleanAndSplit returns, all at the old location.
		/// </summary>
		private void RemoveBlock(Point location)
		{
			var modifiedBlocks = new List<PositionedPiece>();
			foreach (var piece in this.currentBoardPieces)
				if (RemoveBlock(piece, location))
					modifiedBlocks.Add(piece);
			foreach (var piece in modifiedBlocks)
			{
				currentBoardPieces.Remove(piece);
				piece.IsDestroyed = true;
				IEnumerable<PositionedPiece> newBlocks = piece.Item.CleanAndSplit().Select(i => new PositionedPiece(piece.Location, i));
				currentBoardPieces.AddRange(newBlocks);
			}
		}

		/// <summary>
		/// Converts the board location into the piece's own coordinates before removing; for a
		/// piece at (4, 10), the block at (5, 12) is local (1, 2). Only the first matching block is
		/// removed.
		/// </summary>
		private bool RemoveBlock(PositionedPiece piece, Point location)
		{
			foreach (var positionedBlock in piece.Enumerate()) {
				if (positionedBlock.Location == location) {
					Point normalizedLocation = positionedBlock.Location.Subtract(piece.Location);
					piece.Item.RemoveBlock(normalizedLocation);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Steps gravity once the drop interval has passed since lastFallTime; during the initial
		/// drops the interval is zero, so those pieces move on every update. With the MaxValue
		/// sentinel the difference is negative, so no step happens and the timer restarts at the
		/// current time.
		/// </summary>
		private void CheckAdvance(GameTime gameTime)
		{
			var dropInterval = this.dropInterval;
			if (UsingInitialPieceManager())
				dropInterval = TimeSpan.Zero;

			if (gameTime.TotalGameTime - this.lastFallTime > dropInterval)
			{
				Advance();
				lastFallTime = gameTime.TotalGameTime;
			} else if (lastFallTime == TimeSpan.MaxValue)
				lastFallTime = gameTime.TotalGameTime;
		}

		/// <summary>
		/// Moves the active piece down one row and records on it the blocking pieces and whether a
		/// wall blocked it. A blocked piece locks at once, or under SoftLanding on the second
		/// blocked step in a row; a step that moves resets the cycle. Locking clears activePiece,
		/// so that CheckNewPiece runs completions and spawns the next piece.
		/// </summary>
		private void Advance()
		{
			bool hitTheGround = false;
			if (null != activePiece)
			{
				List<IBlockingItem> preventing = MovePiece(new Point(0, 1), activePiece, false);
				hitTheGround = preventing != null && preventing.Count > 0;
				activePiece.BlockingPieces = preventing.OfType<PositionedPiece>().ToList();
				activePiece.DoesWallBlock = preventing.OfType<BlockingWall>().Any();
			}

			if (hitTheGround)
			{
				if (!settings.SoftLanding || inSoftLandingCycle)
				{
					PlayLandingNoise ();
					currentBoardPieces.Add(activePiece);
					activePiece = null;
					inSoftLandingCycle = false;
				}
				else
					inSoftLandingCycle = true;
			}
			else
				inSoftLandingCycle = false;
		}

		/// <summary>
		/// Reference comparison; true only while play is fed by the initial manager.
		/// </summary>
		private bool UsingInitialPieceManager()
		{
			return this.InitialPieceManager == this.CurrentPieceManager;
		}

		private void PlayLandingNoise()
		{
			if (settings.SoundEffects)
				contentLoader.LandingEffect.Play();
		}

		private void PlayActionNoise(bool success)
		{
			if (settings.SoundEffects)
				if (success)
					contentLoader.ActionEffect.Play();
				else
					contentLoader.FailedEffect.Play();
		}

		private void PlayCompleteNoise()
		{
			if (settings.SoundEffects)
				contentLoader.CompleteEffect.Play();
		}

		/// <summary>
		/// The clear music goes to the app's sound system as an interjected song effect instead of
		/// being played directly.
		/// </summary>
		private void PlayClearMusic()
		{
			if (settings.SoundEffects)
				App.Instance.Sound.InterjectSongEffect(contentLoader.ClearMusic);
				
		}

		/// <summary>
		/// Called only when a loss ends play.
		/// </summary>
		private void PlayGameOver()
		{
			if (settings.SoundEffects)
				contentLoader.LoseGameEffect.Play();
		}
	}
}
