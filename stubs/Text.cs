// Stand-in for the button text class from xnadevelopment.com's "It's a control thing" sample, which
// the game reworked and which is not to be had here; written from the game's calls. It draws text
// with newlines, and draws each button token such as [A] or [START] as that button from the button
// font, sized to the line. With a plain button font a button shows as its name in its colour.
using System;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace xnadevelopment.ItsAControlThing
{
    public class Text
    {
        public enum Alignment
        {
            Middle,
        }

        /// <summary>
        /// Split keeps the captured button names, so they stand at the odd indexes of the parts.
        /// </summary>
        private static readonly Regex buttonToken = new Regex(@"\[(A|B|X|Y|START|BACK|DPAD|GUIDE|LSHOULDER|RSHOULDER|LTRIGGER|RTRIGGER|LTHUMB|RTHUMB)\]");

        public string mText;
        public SpriteFont mFont;
        public Color mColor;
        public Vector2 Position;

        private SpriteFont mButtonFont;
        private Texture2D mXGradient;
        private Texture2D mVerticalGradient;

        public Text(string text, SpriteFont font, SpriteFont buttonFont, Vector2 position, Color color, Texture2D xGradient, Texture2D verticalGradient)
        {
            mText = text;
            mFont = font;
            mButtonFont = buttonFont;
            Position = position;
            mColor = color;
            mXGradient = xGradient;
            mVerticalGradient = verticalGradient;
        }

        public void Draw(SpriteBatch batch)
        {
            Layout(mText, batch);
        }

        public Vector2 MeasureString(string text)
        {
            return Layout(text, null);
        }

        public void Center(Rectangle area, Alignment alignment)
        {
            Position = new Vector2(area.Center.X, area.Center.Y) - MeasureString(mText) / 2;
        }

        /// <summary>
        /// Puts a dark backdrop with a thin border behind the text, so it reads over the board.
        /// </summary>
        public void DrawThinBorderedText(SpriteBatch batch)
        {
            Vector2 size = MeasureString(mText);
            Rectangle backdrop = new Rectangle((int)Position.X, (int)Position.Y, (int)size.X, (int)size.Y);
            backdrop.Inflate(6, 3);
            Rectangle border = backdrop;
            border.Inflate(2, 2);
            batch.Draw(mXGradient, border, Color.White);
            batch.Draw(mVerticalGradient, backdrop, Color.Black);
            Draw(batch);
        }

        /// <summary>
        /// Measures the text, and draws it as well when a batch is given.
        /// </summary>
        private Vector2 Layout(string text, SpriteBatch batch)
        {
            float lineHeight = mFont.LineSpacing;
            float buttonScale = lineHeight / mButtonFont.LineSpacing;
            Vector2 size = Vector2.Zero;
            foreach (string line in (text ?? string.Empty).Split(new[] { "\r\n", "\n" }, StringSplitOptions.None))
            {
                float x = 0;
                string[] parts = buttonToken.Split(line);
                for (int i = 0; i < parts.Length; i++)
                {
                    bool isButton = i % 2 == 1;
                    SpriteFont font = isButton ? mButtonFont : mFont;
                    float scale = isButton ? buttonScale : 1f;
                    if (batch != null && parts[i].Length > 0)
                    {
                        batch.DrawString(font, parts[i], Position + new Vector2(x, size.Y), isButton ? ButtonColor(parts[i]) : mColor, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
                    }
                    x += font.MeasureString(parts[i]).X * scale;
                }
                size.X = Math.Max(size.X, x);
                size.Y += lineHeight;
            }
            return size;
        }

        private Color ButtonColor(string button)
        {
            switch (button)
            {
                case "A":
                    return Color.LimeGreen;
                case "B":
                    return Color.Red;
                case "X":
                    return Color.DodgerBlue;
                case "Y":
                    return Color.Gold;
                default:
                    return Color.LightGray;
            }
        }
    }
}
