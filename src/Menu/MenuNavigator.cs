/*
 * Lays out a menu as one flat list of entries and draws it on the left half of the display, with
 * the selected item's description on the right. Each category change inserts a blank spacer entry
 * and a header entry before the items, and every entry's Index equals its position in the list.
 * Draw lazily creates the two scroll areas from the first display rectangle it receives. Each
 * change to SelectedIndex resets the description scroll and re-runs the menu layout in
 * calculate-only mode so the selected row can be scrolled into view. Submenus returned by an
 * item's Change are pushed onto a stack along with the selection, and ParentMenu restores them.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using System;

namespace Quaronix.Flex.Menu
{
    public class MenuNavigator
    {
        /// <summary>
        /// Half of the gap between the two panes. With a width of 800, the menu pane covers 0 to
        /// 395 and the description pane 405 to 800.
        /// </summary>
        private const int halfBuffer = 5;
        
        private int OptionHeight { get { return (int)(25f * contentLoader.UiScale); } }
        private int IconSpacing { get { return (int)(22f * contentLoader.UiScale); } }

        private int selectedIndex;
        private Rectangle selectedItemLocation;
        
        private ScrollArea menuScrollArea;
        private ScrollArea descriptionScrollArea;
        
        private ContentLoader contentLoader;
        private List<MenuEntry> menuEntries = new List<MenuEntry>();

        private IMenu currentMenu;
        /// <summary>
        /// Each element pairs a parent menu with the index that was selected in it, so returning to
        /// the parent restores the previous selection.
        /// </summary>
        private Stack<Tuple<IMenu, int>> previousMenus = new Stack<Tuple<IMenu, int>>(); 

        /// <summary>
        /// Counts the entries built for the current menu, including spacers and headers. It also
        /// serves as the modulus for wrapping the selection.
        /// </summary>
        public int Size { get; set; }

        public MenuNavigator(IMenu menu, ContentLoader contentLoader)
        {
            this.contentLoader = contentLoader;
            Size = 0;
            SetupNewMenu(menu);
        }

        /// <summary>
        /// Example: items A and B in category X and item C in category Y give the entries 0 blank,
        /// 1 "X", 2 A, 3 B, 4 blank, 5 "Y", 6 C, so Size becomes 7.
        /// </summary>
        private void SetupNewMenu(IMenu menu)
        {
            currentMenu = menu;
            if (currentMenu != null)
            {
                menuEntries.Clear();
                Size = 0;
                
                var currentTag = string.Empty;
                
                var menuItems = currentMenu.GetMenuEntries();

                foreach (IMenuItem menuItem in menuItems)
                {
                    if (menuItem.Category != currentTag)
                    {
                        // currentTag is only ever assigned a non-null category, so an item with a
                        // null category always differs from it and reaches this exception.
                        if (menuItem.Category == null)
                        {
                            throw new System.NotImplementedException("option " + menuItem.DisplayValue + " does not have a category");
                        }

                        menuEntries.Add(new MenuEntry(string.Empty, Size++));
                        menuEntries.Add(new MenuEntry(menuItem.Category, Size++));

                        currentTag = menuItem.Category;
                    }
                    menuEntries.Add(new MenuEntry(menuItem, Size++));
                }

                // Index 2 is the first item after the leading spacer and header, as long as the
                // first item's category is not the empty string.
                SelectedIndex = 2;
            }
        }

        public void ScrollMenu(float amount)
        {
            if (menuScrollArea != null)
            {
                menuScrollArea.Scroll(amount);
            }
        }

        public void ScrollDescription(float amount)
        {
            if (descriptionScrollArea != null)
            {
                descriptionScrollArea.Scroll(amount);
            }
        }

        public void Draw(SpriteBatch originalBatch, Rectangle displayRectangle)
        {
            EnsureScrollAreasSetUp(originalBatch, displayRectangle);
            IMenuItem currentItem = DrawMenu();
            DisplayDescription(currentItem);
        }

        /// <summary>
        /// Each scroll area is built only once, so later calls with a different rectangle keep the
        /// original split.
        /// </summary>
        private void EnsureScrollAreasSetUp(SpriteBatch currentBatch, Rectangle displayRectangle)
        {
            if (menuScrollArea == null)
            {
                var originalMenuDisplayRectangle = new Rectangle(displayRectangle.X, displayRectangle.Y,
                    displayRectangle.Width / 2 - halfBuffer, displayRectangle.Height);

                menuScrollArea = new ScrollArea(currentBatch, originalMenuDisplayRectangle, contentLoader,
                    "[LTHUMB]", false);
            }

            if (descriptionScrollArea == null)
            {
                var originalDescriptionDisplayRectangle = new Rectangle(displayRectangle.X + displayRectangle.Width / 2 + halfBuffer, displayRectangle.Y,
                                                                        displayRectangle.Width / 2 - halfBuffer, displayRectangle.Height);
                
                descriptionScrollArea = new ScrollArea(currentBatch, originalDescriptionDisplayRectangle, contentLoader,
                    "[RTHUMB]", true);
            }
        }

        private IMenuItem DrawMenu()
        {
            return DrawMenu(false);
        }

        /// <summary>
        /// With calculateOnly set, this runs the same layout without drawing anything. It still
        /// records the selected row's rectangle and item, which MakeSelectedVisible relies on.
        /// </summary>
        private IMenuItem DrawMenu(bool calculateOnly)
        {
            int selectSize = OptionHeight;
            IMenuItem currentMenuItem = null;
            
            menuScrollArea.Draw((scrollBatch, areaRectangle) =>
            {
                foreach (MenuEntry entry in menuEntries)
                {
                    // At a UI scale of 1, the option height is 25, so index 5 sits 125 pixels
                    // below the top. Headers are then raised by half a row, to 113.
                    int lineHeight = areaRectangle.Top + OptionHeight * entry.Index;

                    float lineX = areaRectangle.Right;
                    var color = Color.White;

                    string displayValue;
                    if (entry.IsCategory)
                    {
                        lineHeight -= OptionHeight / 2;
                        displayValue = entry.MenuItem.DisplayValue;
                        lineX -= selectSize;
                        color = Color.IndianRed;
                    }
                    else
                    {
                        IMenuItem menuItem = entry.MenuItem;
                        displayValue = menuItem.DisplayValue;
                        lineX -= selectSize;
                    }

                    
                    // The icon is centred in a column IconSpacing wide at the right edge. The text
                    // is right-aligned, one marker's width to the left of that edge.
                    float iconX = areaRectangle.Right - IconSpacing;
                    
                    var iconSize = contentLoader.Text.ButtonText.MeasureString(entry.MenuItem.MenuIcon);
                    iconX += (IconSpacing - iconSize.X) / 2;
                    
                    var size = contentLoader.Text.ButtonText.MeasureString(displayValue);
                    lineX -= size.X;

                    var linePoint = new Vector2(lineX, lineHeight);
                    var iconPoint = new Vector2(iconX, lineHeight);

                    if (calculateOnly == false)
                    {
                        contentLoader.Text.ButtonText.Position = linePoint;
                        contentLoader.Text.ButtonText.mText = displayValue;
                        contentLoader.Text.ButtonText.mColor = color;
                        contentLoader.Text.ButtonText.Draw(scrollBatch);
                    }
                    
                    if (entry.Index == SelectedIndex)
                    {
                        // The left marker sits just before the text and the right marker sits at
                        // the pane's right edge. Only the right rectangle is kept for scrolling
                        // into view.
                        var selectedLeftRectangle = new Rectangle((int)lineX - selectSize, lineHeight,
                            selectSize, selectSize);

                        var selectedRightRectangle = new Rectangle(areaRectangle.Right - selectSize, lineHeight,
                            selectSize, selectSize);

                        if (calculateOnly == false)
                        {
                            scrollBatch.Draw(contentLoader.ComplexBlockImages[0],
                                selectedLeftRectangle, Color.White);
                            scrollBatch.Draw(contentLoader.ComplexBlockImages[0],
                                selectedRightRectangle, Color.White);
                            
                            contentLoader.Text.ButtonText.Position = iconPoint;
                            contentLoader.Text.ButtonText.mText = entry.MenuItem.MenuIcon;
                            contentLoader.Text.ButtonText.Draw(scrollBatch);
                        }

                        selectedItemLocation = selectedRightRectangle;
                        currentMenuItem = entry.MenuItem;
                    }
                }
                // Returns the full content height so the scroll area knows how far it can scroll.
                return OptionHeight * menuEntries.Count;
            }, calculateOnly);
            return currentMenuItem;
        }

        private void DisplayDescription(IMenuItem currentItem)
        {
            descriptionScrollArea.Draw((batch, displayRectangle) =>
            {
                var description = currentItem.Description ?? string.Empty;
                var displayValue = currentItem.DisplayValue;

                SpriteFont font = contentLoader.Font;
                const int buffer = 20;

                var displayValueCoordinates = new Vector2(displayRectangle.X + buffer, displayRectangle.Y + buffer);

                batch.DrawString(font, displayValue, displayValueCoordinates, Color.White);

                var displayValueSize = font.MeasureString(displayValue);
                var textCoordinates = new Vector2(displayValueCoordinates.X,
                    displayValueCoordinates.Y + buffer + displayValueSize.Y);

                Rectangle wrappingRectangle = Math.
                    FromVectors(textCoordinates,
                    new Vector2(displayRectangle.Right - buffer - textCoordinates.X,
                    displayRectangle.Bottom - buffer - textCoordinates.Y));

                var wrapper = new TextWrapper(batch, contentLoader.Font);

                Rectangle drawn = wrapper.Draw(description, wrappingRectangle, new Color(92, 92, 205));
                
                // Reports the content height from the pane's top to the bottom of the wrapped
                // description, for scrolling.
                return drawn.Bottom - displayRectangle.Top;
            });

        }

        public void ParentMenu()
        {
            if (previousMenus.Count > 0)
            {
                var previousState = previousMenus.Pop();
                SetupNewMenu(previousState.Item1);
                SelectedIndex = previousState.Item2;
            }
        }

        public void ChangeValue(bool isPositive)
        {
            // Indexing the list by selectedIndex works because each entry's Index matches its
            // position.
            var selectedMenuItem = menuEntries[selectedIndex];
            // A non-null result is a submenu. The current menu and selection are saved first, so
            // ParentMenu can restore them.
            IMenu changeResult = selectedMenuItem.MenuItem.Change(isPositive);
            if (changeResult != null)
            {
                previousMenus.Push(Tuple.Create(currentMenu, SelectedIndex));
                SetupNewMenu(changeResult);
            }
        }

        /// <summary>
        /// Does nothing before the first Draw, because the menu scroll area does not exist yet.
        /// </summary>
        private void MakeSelectedVisible()
        {
            if (menuScrollArea != null)
            {
                DrawMenu(true);
                menuScrollArea.EnsureRectangleVisible(selectedItemLocation);
            }
        }

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                selectedIndex = value;
                if (descriptionScrollArea != null)
                {
                    descriptionScrollArea.Reset();
                }

                MakeSelectedVisible();
            }
        }

        public void ChangeSelected(int amount)
        {
            do
            {
                // Adding Size keeps the result non-negative when moving up. With Size 7, stepping
                // -1 from index 2 lands on the header at 1, then the spacer at 0, and then wraps
                // to 6.
                SelectedIndex = (SelectedIndex + amount + Size) % Size;

            } while (menuEntries[selectedIndex].IsCategory);
        }
    }
}
