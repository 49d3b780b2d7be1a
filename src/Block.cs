/*
 * Represents one textured cell that draws itself into a given rectangle, dimmed for shadows, and
 * enumerates as a single point at its own origin.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Quaronix.Flex
{
    public class Block : IEnumeratable<Point>
    {
        public int ColorIndex { get; set; }

        public Block(Texture2D texture)
        {
            this.texture = texture;
        }

        /// <summary>
        /// Picks a random palette colour and keeps both its index and the matching texture.
        /// </summary>
        public Block(ColorPalette palette)
        {
            ColorIndex = palette.RandomColor();
            texture = palette.GetTexture(ColorIndex);
        }

        private Texture2D texture;

        public void Draw(SpriteBatch batch, Rectangle rectangle, bool isShadow)
        {
            Color colorFade = Color.White;
            // A shadow reuses the same texture, tinted dim gray.
            if (isShadow)
                colorFade = Color.DimGray;
            batch.Draw(texture, rectangle, colorFade);
        }

        public IEnumerable<Point> Enumerate()
        {
            yield return new Point(0, 0);
        }
    }
}
