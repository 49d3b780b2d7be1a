using System;
using Microsoft.Xna.Framework;

namespace Quaronix.Flex.GameModes
{
    public class VideoSettings
	{
        private GraphicsDeviceManager graphics;

        public VideoSettings(GraphicsDeviceManager graphics)
        {
            this.graphics = graphics;
        }

        /// <summary>
        /// The checkbox only stores the choice; nothing changes until Apply is set.
        /// </summary>
        [Mode("Graphics Settings", Type = ModeType.CheckBox)]
        public Boolean FullScreen { get; set; }
        public Boolean TitleBar { get; set; }
        /// <summary>
        /// Always reads true; setting it with any value pushes FullScreen to the graphics device
        /// and applies it.
        /// </summary>
        [Mode("Graphics Settings", Type = ModeType.CheckBox)]
        public Boolean Apply { get { return true; } set
            {
                graphics.IsFullScreen = FullScreen;  
                graphics.ApplyChanges();
            } }
	}
}
