/*
 * Menu item whose action starts the given game with a fixed GameSettings object; null settings are
 * rejected when the item is built, before any action runs.
 */
using Quaronix.Flex.GameModes;

namespace Quaronix.Flex.Menu
{
    public class SettingsMenuItem : TextAction
    {
        public SettingsMenuItem(string category, string displayValue, string description, GameSettings settings, FlexGame game)
            : base(category, displayValue, description)
        {
            if(settings == null) { throw new System.ArgumentNullException("settings"); }
            action = i => { game.StartGame(settings); };
        }

        public override string MenuIcon
        {
            get { return "►"; }
        }
    }
}
