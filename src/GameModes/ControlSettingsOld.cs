/*
 * Builds one menu entry per activated input that shows and steps that input's board index, stored
 * in ControllerSettings under the input's name and shown as the matching boardValues text.
 */
using System.Collections.Generic;
using System.Linq;
using Quaronix.Flex.Menu;

namespace Quaronix.Flex.GameModes
{
    public class ControlSettingsOld : IMenu
    {
        public Dictionary<string, int> ControllerSettings { get; private set; }
        int boardCount;
        string[] boardValues;

        IEnumerable<Input> ValidInputMappings()
        {
            return App.Instance.Inputs.Where(input => input.IsActivated);
        }

        public IEnumerable<IMenuItem> GetMenuEntries()
        {
            foreach (var input in ValidInputMappings())
            {
                var name = input.Name;
                // ControllerSettings must already hold every activated input's name, since the
                // dictionary indexer throws on a missing key.
                yield return new DynamicTextAction("Controls", () => name + " [" + boardValues[ControllerSettings[name]] + "]",
                    isPositive => ControllerSettings[name] = AutoSettingMenuItem.NewValue(ControllerSettings[name],
                        isPositive,
                        0,
                        boardCount,
                        1), 
                    "Sets the board for " + name);
            }
        }
    }
}
