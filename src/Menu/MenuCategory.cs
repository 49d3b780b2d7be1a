using System;
namespace Quaronix.Flex.Menu
{
    /// <summary>
    /// Represents a category in the menu system.
    /// </summary>
    public class MenuCategory : IMenuItem
    {
        /// <summary>
        /// A heading row in the menu. It has no icon or description and cannot be changed.
        /// </summary>
        public MenuCategory(string categoryName)
        {
            Category = categoryName;
        }

        /// <summary>
        /// Represents the name of the category.
        /// </summary>
        public string Category { get; private set; }

        /// <summary>
        /// The text displayed for the category, which is its name.
        /// </summary>
        public string DisplayValue { get { return Category; } }

        /// <summary>
        /// The icon to display with the menu item.
        /// </summary>
        public string MenuIcon => string.Empty;

        /// <summary>
        /// The description of the menu.
        /// </summary>
        public string Description { get { return string.Empty; } }

        /// <summary>
        /// This will handle the event of a menu change. 
        /// </summary>
        /// <returns>The menu to change to. Null indicates no change.</returns>
        public IMenu Change(bool isPositive)
        {
            // Changing a category always throws, so the navigator must never send a change to a
            // category row.
            throw new NotImplementedException("Can't Change a Category");
        }
    }
}
