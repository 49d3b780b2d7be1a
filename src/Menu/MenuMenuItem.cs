/*
 * Menu item that does no action of its own; changing it in either direction returns its stored
 * submenu for navigation, shown with a "≡" icon.
 */
namespace Quaronix.Flex.Menu
{
    public class MenuMenuItem : TextNoAction
    {
        private IMenu subMenu;

        public MenuMenuItem(string category, string displayValue, IMenu subMenu, string description)
            : base(category, displayValue, description)
        {
            this.subMenu = subMenu;
        }

        public override IMenu Change(bool isPositive)
        {
            return subMenu;
        }

        public override string MenuIcon
        {
            get { return "≡"; }
        }
    }
}
