/*
 * A menu yields entries, and each entry shows text and an icon, and Change steps it up or down,
 * returning a menu.
 */
using System.Collections.Generic;
using Quaronix.Flex.GameModes;

namespace Quaronix.Flex.Menu
{
	public interface IMenu
	{
		IEnumerable<IMenuItem> GetMenuEntries();
	}

	public interface IMenuItem
	{
		string  Category     { get; }
		string  DisplayValue { get; }
		IMenu   Change(bool isPositive);
		string  MenuIcon     { get; }
		string  Description  { get; }
	}
}
