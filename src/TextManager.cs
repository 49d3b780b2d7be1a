/*
 * Draws strings at fixed places in a display rectangle. Every call goes through one shared Text
 * object, ButtonText: it sets the text and position, sometimes the colour, then draws with the
 * stored SpriteBatch. Because the object is shared, the text and position from one call stay until
 * the next call changes them. Positions come from Size, which measures with ButtonText's font.
 */
using Quaronix.Flex.Extensions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using xnadevelopment.ItsAControlThing;

namespace Quaronix.Flex
{
    public class TextManager
    {
        private Rectangle displayArea;
        private SpriteBatch spriteBatch;
        private Texture2D solid;

        public Text ButtonText { get; private set; }

        public TextManager(
            Rectangle displayArea,
            SpriteBatch spriteBatch,
            Texture2D solid,
            Texture2D xGradient,
            Texture2D verticalGradient,
            SpriteFont font,
            SpriteFont buttonFont,
            Microsoft.Xna.Framework.Content.ContentManager manager)
        {
            this.displayArea = displayArea;
            this.spriteBatch = spriteBatch;
            this.solid = solid;
            
            this.ButtonText = new Text("Default Text", font, buttonFont, default(Vector2), Color.White, xGradient, verticalGradient);
        }

        /// <summary>
        /// Builds a strip as tall as the text along the bottom of the area and centres the text in
        /// it. For example, an area with Y=20 and Height=600 and text 30 high gives a strip at
        /// Y=590, 30 high.
        /// </summary>
        public void BottomText(string bottomText)
        {
            var size = Size(bottomText).ToPoint();
            var height = size.Y;
            var bottomRectangle = displayArea;
            bottomRectangle.Y = displayArea.Height - height + displayArea.Y;
            bottomRectangle.Height = height;

            ButtonText.mText = bottomText;
            ButtonText.Center(bottomRectangle, Text.Alignment.Middle);
            ButtonText.Draw(spriteBatch);
        }

        public void BottomLeftText(string bottomText)
        {
            var size = Size(bottomText).ToPoint();
            // Puts the text's bottom edge on the area's bottom edge, offset by the area's Y.
            int top = displayArea.Height - size.Y + displayArea.Y;
            PositionedText(bottomText, new Vector2(displayArea.X, top));
        }

        public void TopLeftText(string topText)
        {
            TopLeftText(topText, Color.White);
        }

        public void TopLeftText(string topText, Color color)
        {
            PositionedText(topText, new Vector2(displayArea.X, displayArea.Y), color);
        }

        public void BottomRightText(string bottomText)
        {
            var size = Size(bottomText).ToPoint();
            // Right-aligns the text. For example, an area with X=10 and Width=800 and text 120
            // wide gives left=690.
            int left = displayArea.Width - size.X + displayArea.X;
            int top = displayArea.Height - size.Y + displayArea.Y;
            PositionedText(bottomText, new Vector2(left, top));
        }
        
        /// <summary>
        /// Centres the text over the whole area and draws it with a thin border.
        /// </summary>
        public void MiddleText(string middleText)
        {
            ButtonText.mText = middleText;
            ButtonText.Center(displayArea, Text.Alignment.Middle);
            ButtonText.DrawThinBorderedText(spriteBatch);
        }

        public void PositionedText(string positionedText, Vector2 position)
        {
            PositionedText(positionedText, position, Color.White);
        }

        public void PositionedText(string positionedText, Vector2 position, Color color)
        {
            ButtonText.mText = positionedText;
            ButtonText.Position = position;
            // Saves and restores the colour, so the override lasts for this draw only; the new
            // position is not restored.
            var origColor = ButtonText.mColor;
            ButtonText.mColor = color;
            ButtonText.Draw(spriteBatch);
            ButtonText.mColor = origColor;
        }
        
        public Vector2 Size(string optionsText)
        {
            return ButtonText.mFont.MeasureString(optionsText);
        }
    }
}
