/*
 * A menu item holding a category, display text, description and optional icon, plus a callback
 * that Change runs with the direction flag before returning null. Callbacks are stored as
 * Action<bool>, so parameterless actions are wrapped.
 */
using System;

namespace Quaronix.Flex.Menu
{
	public class TextAction : IMenuItem
	{
        protected Action<bool> action;
		public TextAction(string category, string displayValue, Action action, string description, string menuIcon)
			: this(category, displayValue, action, description)
		{
            this.MenuIcon = menuIcon;
        }

		public TextAction(string category, string displayValue, Action action, string description)
		{
			this.DisplayValue = displayValue;
			this.Category = category;
			// The wrapper discards the bool, so a plain action fires the same way for both
			// directions.
			this.action = i => action();
			this.Description = description;
		}

		protected TextAction(string category, Action action, string description)
		{
			this.Category = category;
			this.action = i => action();
			this.Description = description;
		}

        protected TextAction(string category, Action<bool> action, string description)
        {
            this.Category = category;
            this.action = action;
            this.Description = description;
        }

        /// <summary>
        /// No action is stored, so a subclass built through this overload must override Change,
        /// since the base Change invokes it.
        /// </summary>
        protected TextAction(string category, string displayValue, string description)
        {
            this.Category = category;
            this.DisplayValue = displayValue;
            this.Description = description;
        }

		public virtual string MenuIcon { get; private set; }
		public string Category { get; private set; }
		public virtual string DisplayValue { get; private set; }
		public virtual string Description { get; private set; }

        public virtual IMenu Change(bool isPositive)
        {
            action(isPositive);
            return null;
        }
		
	}
}
