/*
 * Lays out and draws the sidebar panels: a right column of preview and score panels and a left
 * column of stored-piece and objective panels, each added by the constructor only when its
 * GameSettings switch is on. Draw stacks a column's panels downward, drawing each as a gradient
 * frame with an inset interior, its label on the top border, and contents supplied by the panel
 * subclass. Sizes scale with contentLoader.UiScale; piece panels draw through a small Board
 * created on first draw, while text panels measure and draw a string in one font.
 */
using System;
using System.Collections.Generic;
using Quaronix.Flex.GameModes;
using Quaronix.Flex.Extensions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Quaronix.Flex
{
    public class Sidebar
    {
        private GameSettings settings;
        private List<SidebarPanel> leftSidebarPanels;
        private List<SidebarPanel> rightSidebarPanels;
        private ContentLoader contentLoader;
        private ScorePanel scorePanel;
        private PreviewPanel previewPanel;
        private StorePanel storePanel;
        private ObjectivePanel objectivePanel;

        /// <summary>
        /// True when the constructor added a stored-piece or objective panel.
        /// </summary>
        public bool HasLeftSidebars
        {
            get
            {
                return leftSidebarPanels != null && leftSidebarPanels.Count > 0;
            }
        }

        /// <summary>
        /// True when the constructor added a preview or score panel.
        /// </summary>
        public bool HasRightSidebars
        {
            get
            {
                return rightSidebarPanels != null && rightSidebarPanels.Count > 0;
            }
        }

        /// <summary>
        /// Border, Margin and Padding are base sizes times UiScale, truncated to int; at UiScale
        /// 1.5 they are 15, 30 and 15.
        /// </summary>
        private int Border
        {
            get
            {
                return (int)(10 * contentLoader.UiScale);
            }
        }

        private int Margin
        {
            get
            {
                return (int)(20 * contentLoader.UiScale);
            }
        }

        private int Padding
        {
            get
            {
                return (int)(10 * contentLoader.UiScale);
            }
        }

        /// <summary>
        /// Width shared by every panel in both columns: 250 at UiScale 1, 375 at 1.5.
        /// </summary>
        public int Width
        {
            get
            {
                return (int)(250 * contentLoader.UiScale);
            }
        }

        public int Height
        {
            get
            {
                return CalculateHeight();
            }
        }

        /// <summary>
        /// A fixed 700 scaled by UiScale, regardless of which panels exist; 1050 at UiScale 1.5.
        /// </summary>
        public int CalculateHeight()
        {
            return (int)(700 * contentLoader.UiScale);
        }

        /// <summary>
        /// Completes and Clears forward to the score panel, which exists only when ShowScore is
        /// set, so with it off any access throws on the null panel.
        /// </summary>
        public int Completes
        {
            get
            {
                return scorePanel.Completes;
            }
            set
            {
                scorePanel.Completes = value;
            }
        }

        public int Clears
        {
            get
            {
                return scorePanel.Clears;
            }
            set
            {
                scorePanel.Clears = value;
            }
        }

        public Sidebar(GameSettings settings, ContentLoader contentLoader, FuturePieceManager manager)
        {
            this.settings = settings;
            this.contentLoader = contentLoader;
            leftSidebarPanels = new List<SidebarPanel>();
            rightSidebarPanels = new List<SidebarPanel>();
            // List order is drawing order from the top: the right column gets preview then score,
            // the left gets store then objective.
            if (settings.PiecesToPreview > 0)
            {
                previewPanel = new PreviewPanel(this, settings, manager, contentLoader);
                rightSidebarPanels.Add(previewPanel);
            }
            if (settings.PiecesToStore > 0)
            {
                storePanel = new StorePanel(this, settings, manager, contentLoader);
                leftSidebarPanels.Add(storePanel);
            }
            if (settings.ShowScore)
            {
                scorePanel = new ScorePanel(contentLoader.Font);
                rightSidebarPanels.Add(scorePanel);
            }
            if (settings.ShowObjective)
            {
                objectivePanel = new ObjectivePanel(settings, manager, contentLoader.Font);
                leftSidebarPanels.Add(objectivePanel);
            }
        }

        public void Draw(SpriteBatch batch, Point upperLeft, bool isRight)
        {
            // DrawPanel returns the next panel's upper-left corner, so the panels stack downward
            // with Margin between them.
            List<SidebarPanel> panels = isRight ? rightSidebarPanels : leftSidebarPanels;
            foreach (SidebarPanel panel in panels)
            {
                upperLeft = DrawPanel(batch, upperLeft, panel);
            }
        }

        private Point DrawPanel(SpriteBatch batch, Point upperLeft, SidebarPanel panel)
        {
            // At UiScale 1, a panel 40 high gives contentHeight 60 and fullPanelHeight 80, while
            // widths come out as 250 outer, 230 interior and 210 inner.
            Int32 contentHeight = panel.Height + Padding + Padding;
            Int32 fullPanelHeight = contentHeight + Border + Border;

            Int32 fullPanelWidth = Width;
            Int32 interiorPanelWidth = Width - Border - Border;
            Int32 innerPanelWidth = interiorPanelWidth - Padding - Padding;

            Rectangle fullPanel = new Rectangle { Width = fullPanelWidth, Height = fullPanelHeight };
            // Rectangle is a struct, so each copy below starts at the full panel's corner and is
            // shifted inward on its own: interior by Border, inner by Border plus Padding.
            fullPanel.Offset(upperLeft);

            Rectangle interiorPanel = fullPanel;
            interiorPanel.Width = interiorPanelWidth;
            interiorPanel.Height = contentHeight;
            interiorPanel.Offset(Border, Border);

            Rectangle innerPanel = interiorPanel;
            innerPanel.Width = innerPanelWidth;
            innerPanel.Height = panel.Height;
            innerPanel.Offset(Padding, Padding);

            // The outer gradient goes down first and the interior is drawn over it, leaving a
            // Border-wide frame on every side.
            batch.Draw(contentLoader.XGradient, fullPanel, Color.White);
            batch.Draw(contentLoader.VerticalGradient, interiorPanel, contentLoader.GradientBaseColor);

            panel.DrawInterior(batch, innerPanel);

            // One shared ButtonText object draws every label, so its text and position are set
            // afresh before each draw.
            contentLoader.Text.ButtonText.mText = panel.Label;
            Vector2 textSize = contentLoader.Text.ButtonText.MeasureString(panel.Label);

            // Centres the label on the top border strip; a label taller than Border gets a
            // negative offset, e.g. Border 10 and height 24 give -7, so it overhangs the panel's
            // top edge.
            float yCenter = (Border - textSize.Y) / 2;

            int extraXoffset = Border * 2;

            contentLoader.Text.ButtonText.Position = upperLeft.ToVector2() + new Vector2(extraXoffset, yCenter);
            contentLoader.Text.ButtonText.DrawThinBorderedText(batch);

            // Move below this panel plus Margin; with the 80-high panel above at scale 1 the next
            // one starts 100 pixels lower.
            upperLeft.Y = upperLeft.Y + fullPanelHeight + Margin;
            return upperLeft;
        }

        /// <summary>
        /// Height is the content height that DrawPanel pads and frames, and DrawInterior draws
        /// inside the inner rectangle; the empty default label is still measured and drawn.
        /// </summary>
        private abstract class SidebarPanel
        {
            public abstract int Height { get; }
            public abstract void DrawInterior(SpriteBatch batch, Rectangle availableSpace);
            public virtual String Label { get { return ""; } }
        }

        private abstract class TextPanel : SidebarPanel
        {
            private SpriteFont font;
            protected abstract String DisplayString { get; }
            public TextPanel(SpriteFont font)
            {
                this.font = font;
            }

            /// <summary>
            /// Measured from the current string on every read, with ToPoint truncating, so the
            /// panel grows as its text gains lines.
            /// </summary>
            public override Int32 Height
            {
                get
                {
                    return font.MeasureString(DisplayString).ToPoint().Y;
                }
            }

            public override void DrawInterior(SpriteBatch batch, Rectangle availableSpace)
            {
                batch.DrawString(font, DisplayString, availableSpace.Location.ToVector2(), Color.White);
            }
        }

        /// <summary>
        /// Shows one piece on a private Board that is MaximumPieceSize cells square and flagged as
        /// a sidebar board.
        /// </summary>
        private abstract class PiecePanel : SidebarPanel
        {
            private ContentLoader content;
            private GameSettings settings;
            private Board board;
            private GameSettings previewBoardSettings;
            private Sidebar sidebar;
            protected abstract Piece PieceToDisplay { get; }
            public PiecePanel(Sidebar sidebar, GameSettings settings, ContentLoader content)
            {
                this.content = content;
                this.settings = settings;
                this.sidebar = sidebar;
                this.previewBoardSettings = new GameSettings
                {
                    SidebarBoard = true,
                    BoardHeight = this.settings.MaximumPieceSize,
                    BoardWidth = this.settings.MaximumPieceSize
                };
            }

            /// <summary>
            /// Makes the inner area square: at UiScale 1 this is 250 - 2 * (10 + 10) = 210.
            /// </summary>
            public override Int32 Height
            {
                get
                {
                    return sidebar.Width - (2 * (sidebar.Border + sidebar.Padding));
                }
            }

            public override void DrawInterior(SpriteBatch batch, Rectangle availableSpace)
            {
                // The board and its rectangle are fixed on the first draw; later draws reuse them
                // even if the passed space or UiScale has changed.
                if (board == null)
                {
                    Rectangle boardRectangle = GetBoardRectangle(availableSpace);
                    GenerateBoard(batch, boardRectangle);
                }
                // The piece is reassigned before each draw, so the board picks up the manager's
                // current piece.
                board.SidebarBoardPiece = PieceToDisplay;
                board.Draw();
            }

            /// <summary>
            /// Grows the inner rectangle back out by Border + Padding on each side and squares it,
            /// so the board fills the whole framed panel: at scale 1, 210 wide at upperLeft + (20,
            /// 20) becomes 250 by 250 at upperLeft.
            /// </summary>
            private Rectangle GetBoardRectangle(Rectangle availableSpace)
            {
                Rectangle boardRectangle = availableSpace;
                Int32 xOffset = sidebar.Border + sidebar.Padding;
                boardRectangle.Offset(new Point(-xOffset, -xOffset));
                boardRectangle.Height = boardRectangle.Width = availableSpace.Width + xOffset + xOffset;
                return boardRectangle;
            }

            private void GenerateBoard(SpriteBatch batch, Rectangle availableSpace)
            {
                board = new Board(previewBoardSettings, availableSpace, batch, content);
            }
        }

        /// <summary>
        /// Displays the manager's stored piece at index 0.
        /// </summary>
        private class StorePanel : PiecePanel
        {
            private FuturePieceManager manager;
            public StorePanel(Sidebar sidebar, GameSettings settings, FuturePieceManager manager, ContentLoader content)
                : base(sidebar, settings, content)
            {
                this.manager = manager;
            }
            protected override Piece PieceToDisplay
            {
                get
                {
                    return manager.GetStoredPiece(0);
                }
            }
            public override string Label
            {
                get
                {
                    return "Stored";
                }
            }
        }

        /// <summary>
        /// Displays the manager's preview piece at index 0.
        /// </summary>
        private class PreviewPanel : PiecePanel
        {
            private FuturePieceManager manager;
            public PreviewPanel(Sidebar sidebar, GameSettings settings, FuturePieceManager manager, ContentLoader content)
                : base(sidebar, settings, content)
            {
                this.manager = manager;
            }
            protected override Piece PieceToDisplay
            {
                get
                {
                    return manager.GetPreviewPiece(0);
                }
            }
            public override string Label
            {
                get
                {
                    return "Preview";
                }
            }
        }

        private class ScorePanel : TextPanel
        {
            public int Completes { get; set; }
            public int Clears { get; set; }

            public ScorePanel(SpriteFont font)
                : base(font)
            {
                Completes = 0;
                Clears = 0;
            }

            protected override string DisplayString
            {
                get 
                {
                    // With Completes 5 and Clears 0 this is two lines, "Completed:" and "5"; the
                    // Cleared pair is added only once Clears is non-zero, growing Height by two
                    // lines.
                    String score = "Completed:" + Environment.NewLine + Completes;
                    if (Clears != 0) { score += Environment.NewLine + "Cleared:" + Environment.NewLine + Clears; }
                    return score;
                }
            }
            public override string Label
            {
                get
                {
                    return "Score";
                }
            }
        }

        private class ObjectivePanel : TextPanel
        {
            private GameSettings settings;
            private FuturePieceManager manager;
            public ObjectivePanel(GameSettings settings, FuturePieceManager manager, SpriteFont font)
                : base(font)
            {
                this.settings = settings;
                this.manager = manager;
            }
            /// <summary>
            /// Rebuilt from ObjectiveText on every draw and every Height read.
            /// </summary>
            protected override string DisplayString
            {
                get 
                {
                    return ObjectiveText.GetSidebarText(settings, manager); 
                }
            }
            public override string Label
            {
                get
                {
                    return "Objectives";
                }
            }
        }

    }
}
