/*
 * Wraps a menu position that is either a selectable item or a category header built as a
 * MenuCategory from its name, with IsCategory telling the two apart.
 */
namespace Quaronix.Flex.Menu
{
    public class MenuEntry
    {
        private MenuEntry(int index)
        {
            this.Index = index;
        }

        public MenuEntry(IMenuItem menuItem, int index):this(index)
        {
            this.IsCategory = false;
            this.MenuItem = menuItem;
        }

        public MenuEntry(string categoryName,int index):this(index)
        {
            this.IsCategory = true;
            this.MenuItem = new MenuCategory(categoryName);
        }

        public int Index { get; set; }
        public bool IsCategory { get; set; }
        public IMenuItem MenuItem { get; set; }
    }
}
