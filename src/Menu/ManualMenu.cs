/*
 * A menu whose entries are the fixed array of items passed to its constructor, returned as given
 * by GetMenuEntries.
 */
using System.Collections.Generic;

namespace Quaronix.Flex.Menu
{
    public class ManualMenu : IMenu
    {
        private IMenuItem[] menuItems;
        public ManualMenu(IMenu parentMenu, params IMenuItem[] menuItems)
        {
            this.menuItems = menuItems;
        }

        public ManualMenu(params IMenuItem[] menuItems):this(null, menuItems)
        {
        }

        public IEnumerable<IMenuItem> GetMenuEntries()
        {
            return menuItems;
        }
    }
}
