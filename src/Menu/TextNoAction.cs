/*
 * Text menu item whose action is an empty delegate, so choosing it does nothing; shown with "→".
 */
namespace Quaronix.Flex.Menu
{
    public class TextNoAction : TextAction
    {
        public TextNoAction(string category, string displayValue, string description)
            : base(category, displayValue, () => { }, description)
        {
        }

        public override string MenuIcon
        {
            get { return "→"; }
        }
    }
}
