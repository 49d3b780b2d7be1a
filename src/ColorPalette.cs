/*
 * Picks block colours: RandomColor draws an index from the configured number of colours,
 * GetTexture looks that index up in the loader's block images, and RandomTexture chains the two.
 */
using System;
using Microsoft.Xna.Framework.Graphics;

namespace Quaronix.Flex
{
    public class ColorPalette
    {
        private GameModes.GameSettings settings;
        private ContentLoader content;

        public ColorPalette(GameModes.GameSettings settings, ContentLoader content)
        {
            this.settings = settings;
            this.content = content;
        }

        public int RandomColor()
        {
            return Randomizer.Random(settings.NumberOfColors);
        }

        public Texture2D GetTexture(int colorIndex)
        {
            return content.ComplexBlockImages[colorIndex];
        }

        public Texture2D RandomTexture()
        {
            // The random value goes straight into ComplexBlockImages, so NumberOfColors has to fit
            // the images that were loaded.
            return GetTexture(RandomColor());
        }
    }
}
