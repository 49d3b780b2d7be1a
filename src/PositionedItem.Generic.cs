/*
 * Pairs any item with a grid Point and formats the pair as text.
 */
using Microsoft.Xna.Framework;

namespace Quaronix.Flex
{
    public class PositionedItem<ItemType>
        : PositionedItem, IBlockingItem
    {
        public PositionedItem(Point location, ItemType item)
        {
            Item = item;
            Location = location;
        }

        public ItemType Item { get; set; }

        public override string ToString()
        {
            return Item.ToString() + " at " + Location.ToString();
        }

        /// <summary>
        /// MemberwiseClone copies Location and the Item reference, so the clone and the original
        /// share one item.
        /// </summary>
        public PositionedItem<ItemType> ShallowClone() { return (PositionedItem<ItemType>)this.MemberwiseClone(); }
    }
}
