/*
 * Presents several menus as one by listing each sub-menu's entries in the order given, requesting
 * a sub-menu's entries only when enumeration reaches it.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Quaronix.Flex.Menu
{
	public class MenuCombiner : IMenu
	{
		private IMenu[] subMenus;

		public MenuCombiner(params IMenu[] subMenus)
		{
			this.subMenus = subMenus;
		}
		#region IMenu Members

		public IEnumerable<IMenuItem> GetMenuEntries()
		{
			foreach (IMenu menu in subMenus)
			{
				foreach (IMenuItem item in menu.GetMenuEntries())
				{
					yield return item;
				}
			}
		}

		#endregion
	}
}
