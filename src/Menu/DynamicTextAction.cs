/*
 * A menu text entry whose shown value comes from a delegate called on every read of DisplayValue,
 * so it tracks changing state. Both constructors pass the action and description on to TextAction,
 * and the entry has no icon.
 */
using System;

namespace Quaronix.Flex.Menu
{
    public class DynamicTextAction : TextAction
    {
        public DynamicTextAction(string category, Func<string> displayValue, Action<bool> action, string description) : base(category, action, description)
        {
            this.displayValue = displayValue;
        }

        public DynamicTextAction(string category, Func<string> displayValue, Action action, string description) : base(category, action, description)
        {
            this.displayValue = displayValue;
        }

        Func<string> displayValue;

        public override string DisplayValue
        {
            get { return displayValue(); }
        }

        public override string MenuIcon
        {
            get { return string.Empty; }
        }
    }
}
