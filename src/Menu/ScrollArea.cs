/*
 * Scrolls content drawn by a caller's callback inside a fixed screen rectangle. Draw ends the
 * caller's already-begun InitialBatch and aims the graphics device viewport at the display
 * rectangle. The callback then draws through a private batch shifted up by the scroll offset, and
 * Draw restores the viewport and restarts InitialBatch. The height the callback returns limits
 * every later offset set by Scroll and EnsureRectangleVisible, so before the first Draw the offset
 * stays 0.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Quaronix.Flex.Menu
{
	public class ScrollArea
	{
		private Rectangle displayRectangle;
		private float scrollOffset = 0;
		/// <summary>
		/// Content height returned by the last draw callback; SafeSetOffset uses it as the scroll
		/// limit.
		/// </summary>
		private int drawnHeight = 0;
        private string scrollNotificationText;
	    private ContentLoader content;
        /// <summary>
        /// Null hides the more-above and more-below text; true places it at the left edge, false at
        /// the right.
        /// </summary>
        private bool? displayLeft;

		public delegate int DrawMethod(SpriteBatch batch, Rectangle drawingArea);

		public SpriteBatch InitialBatch { get; private set; }
		private SpriteBatch NewBatch { get; set; }

        public ScrollArea(SpriteBatch initialBatch, Rectangle displayRectangle, ContentLoader content, string scrollNotificationText, bool? displayLeft)
        {
            this.displayLeft = displayLeft;
	        this.content = content;
	        InitialBatch = initialBatch;
			this.displayRectangle = displayRectangle;
            this.scrollNotificationText = scrollNotificationText;
			NewBatch = new SpriteBatch(InitialBatch.GraphicsDevice);
		}

		public void Scroll(float amount)
		{
			if (System.Math.Abs(amount) > 0.01)
			{
				// Positive amounts scroll toward the top: an amount of 2 lowers the offset by 10
				// before clamping.
				SafeSetOffset(scrollOffset - 5 * amount);
			}
		}

		public void Reset()
		{
			scrollOffset = 0;
		}

		private void SafeSetOffset(float newOffset)
		{
			// The largest offset is content height minus view height, so 500 and 200 give 0..300;
			// shorter content makes this negative, and the next line forces 0.
			if (newOffset > drawnHeight - displayRectangle.Height) newOffset = drawnHeight - displayRectangle.Height;
			if (newOffset < 0) newOffset = 0;

			scrollOffset = newOffset;
		}

		public void EnsureRectangleVisible(Rectangle rectangleToScrollTo)
		{
			if (rectangleToScrollTo == Rectangle.Empty) return;

			// Adds a 63-pixel margin above and below; Rectangle is a struct, so the caller's copy
			// is unchanged.
			rectangleToScrollTo.Inflate(0, 63);

			// The rectangle is in the callback's already-shifted coordinates, so these tests
			// amount to top above 0 or bottom past the view height; an inflated top of -23 lowers
			// the offset by 23.
			int topDelta = rectangleToScrollTo.Top + displayRectangle.Top;
			int bottomDelta = rectangleToScrollTo.Bottom + displayRectangle.Top;
			if (topDelta < displayRectangle.Top)
			{
				SafeSetOffset(topDelta - displayRectangle.Top + scrollOffset);
			}
			else if (bottomDelta > displayRectangle.Bottom)
			{
				SafeSetOffset(bottomDelta - displayRectangle.Bottom + scrollOffset);
			}
		}

		public void Draw(DrawMethod drawMethod)
		{
			Draw(drawMethod, false);
		}
		public void Draw(DrawMethod drawMethod, bool calculateOnly)
		{
			Viewport oldViewport = InitialBatch.GraphicsDevice.Viewport;
			if (!calculateOnly)
			{
				InitialBatch.End();
				InitialBatch.GraphicsDevice.Viewport = new Viewport(displayRectangle);
				NewBatch.Begin();
			}

			// Y starts at minus the offset so content moves up; the zero height is left for the
			// callback, which returns the full height it used.
			Rectangle drawingArea = new Rectangle(0, -(int)scrollOffset, displayRectangle.Width, 0);
			drawnHeight = drawMethod(NewBatch, drawingArea);

			if (!calculateOnly)
			{
				NewBatch.End();
				InitialBatch.GraphicsDevice.Viewport = oldViewport;
				InitialBatch.Begin();

		        if (displayLeft != null)
		        {
                    var textSize = content.Text.ButtonText.MeasureString(scrollNotificationText);
                    if (scrollOffset != 0)
		            {
		                Vector2 upPosition = displayLeft.Value
		                    ? new Vector2(displayRectangle.X, displayRectangle.Y)
		                    : new Vector2(displayRectangle.Right - textSize.X, displayRectangle.Y);
		                content.Text.PositionedText(scrollNotificationText, upPosition);
		            }
		            if (scrollOffset + displayRectangle.Height < drawnHeight)
		            {
		                Vector2 downPosition = displayLeft.Value
		                    ? new Vector2(displayRectangle.X, displayRectangle.Bottom - textSize.Y)
		                    : new Vector2(displayRectangle.Right - textSize.X, displayRectangle.Bottom - textSize.Y);
		                content.Text.PositionedText(scrollNotificationText, downPosition);
		            }
		        }
			}
		}
	}
}
