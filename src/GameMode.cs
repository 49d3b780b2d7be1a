using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Quaronix.Flex.GameModes;

namespace Quaronix.Flex
{
	/// <summary>
	/// Shown values include requests such as NoAction and GoBack as well as screens.
	/// </summary>
	public enum GameMode
	{
		//Do nothing
		NoAction,

		//GoBack: Go back to the last menu
		GoBack,

		Controller,

		Menu,

		//Game: State (When in the game itself)
		Game,

		Paused,
		Started,

		Message,

		Ended,

		Help,
		KeyboardHelp,

		Quit,
		Quitting,
	}
}
