/*
 * Word-wraps text to a rectangle's width and draws it line by line, returning the rectangle the
 * lines filled. Environment.NewLine gives hard breaks; within each resulting line, space-separated
 * words are packed greedily. Lines step down by the height of a measured space, and nothing is
 * clipped to the rectangle's height.
 */
using System.Collections.Generic;
using System.Text;
using Quaronix.Flex.Extensions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Quaronix.Flex
{
    public class TextWrapper
    {
        private SpriteBatch batch;
        private SpriteFont storedFont;
        
        public TextWrapper(SpriteBatch batch, SpriteFont displayFont)
        {
            this.batch = batch;
            this.storedFont = displayFont;
        }

        public Rectangle Draw(string text, Rectangle textRectangle, Color color)
        {
            return Draw(text, textRectangle, color, storedFont);
        }

        public Rectangle Draw(string text, Rectangle textRectangle, Color color, SpriteFont displayFont)
        {
            var measureSpace = displayFont.MeasureString(" ");
            float spaceWidth = measureSpace.X;

            // Only the platform newline splits lines, so a lone "\n" on a platform whose newline
            // is "\r\n" stays inside a line.
            var lines = text.Split(new[] { System.Environment.NewLine }, System.StringSplitOptions.None);
            var linesToDraw = new List<string>();

            foreach (string line in lines)
            {
                var wordsInLine = line.Split(' ');
                var thisLine = new StringBuilder();
                float currentLineWidth = 0.0f;
                int spaceLeftOnLine = textRectangle.Width;
                foreach (string word in wordsInLine)
                {
                    float wordMeasurementX = displayFont.MeasureString(word).X;

                    // The first word on a line is always placed, even when it is wider than the
                    // rectangle. Empty words from extra spaces measure zero, so after a leading
                    // space the next word is still treated as the first.
                    if (currentLineWidth == 0f)
                    {
                        currentLineWidth += wordMeasurementX;
                        thisLine.Append(word);
                    }
                    else if (currentLineWidth + spaceWidth + wordMeasurementX > spaceLeftOnLine)
                    {
                        // For example, with width 100 and a space 5 wide, a line already 60 wide
                        // cannot take a word 40 wide (60+5+40=105). The line is flushed, and the
                        // word starts the next one at width 40.
                        currentLineWidth = wordMeasurementX;
                        linesToDraw.Add(thisLine.ToString());
                        thisLine = new StringBuilder(word);
                    }
                    else
                    {
                        thisLine.Append(' ');
                        thisLine.Append(word);
                        currentLineWidth += wordMeasurementX + spaceWidth;
                    }
                }
                // Each hard line adds its last part, so an empty input line still adds an empty
                // drawn line and keeps blank lines.
                linesToDraw.Add(thisLine.ToString());
            }

            float lineTop = textRectangle.Y;
            foreach (var line in linesToDraw)
            {
                batch.DrawString(displayFont, line, new Vector2(textRectangle.X, lineTop), color);
                lineTop += measureSpace.Y;
            }

            // The height is the number of lines times the line step; for example, 3 lines with a
            // 20-pixel step give 60. This can be larger than the rectangle's own Height.
            return new Rectangle(
                textRectangle.X,
                textRectangle.Y,
                textRectangle.Width,
                (int)(lineTop - textRectangle.Top));
        }
    }
}
