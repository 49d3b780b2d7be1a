/*
 * Menu screen contract: load content for a display area, draw title and options, update with game
 * time, and reset from storage.
 */
using Quaronix.Flex.GameModes;
using Quaronix.Flex.Performance;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Quaronix.Flex.Menu
{
	public interface IGameMenu : IControllable
	{
		void LoadContent(SpriteBatch spriteBatch, Rectangle displayArea, ContentLoader contentLoader);
		void DrawOptions();
		void DrawTitle();
		void Update(GameTime gameTime);
		void Reset(Storage storage);

		/// <summary>
		/// Both properties are set-only, so a menu gets its string-keyed callbacks and owning game
		/// but cannot read them back.
		/// </summary>
		System.Collections.Generic.Dictionary<string, System.Action<object>> SettingsEvents { set; }
		FlexGame Game { set; }
	}
}
