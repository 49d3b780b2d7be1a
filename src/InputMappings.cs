/*
 * Holds the default keyboard bindings. The constructor fills KeyboardMappings with one BindingSet
 * for each listed GameAction. Each set names every key that triggers its action, so several keys
 * can share one action.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;

namespace Quaronix.Flex
{
    public class InputMappings
    {
        public InputMappings()
        {
            KeyboardMappings = new List<BindingSet>();
            // Enter triggers Clockwise together with both Control keys.
            KeyboardMappings.Add(new BindingSet(GameAction.Clockwise, new[] { Keys.LeftControl, Keys.RightControl, Keys.Enter }));
            // The Alt and Shift keys on both sides all rotate counterclockwise.
            KeyboardMappings.Add(new BindingSet(GameAction.CounterClockwise, new[] { Keys.LeftAlt, Keys.LeftShift, Keys.RightAlt, Keys.RightShift }));
            KeyboardMappings.Add(new BindingSet(GameAction.Down, new[] { Keys.Down }));
            KeyboardMappings.Add(new BindingSet(GameAction.Flip, new[] { Keys.OemTilde, Keys.OemPipe }));
            KeyboardMappings.Add(new BindingSet(GameAction.Left, new[] { Keys.Left }));
            KeyboardMappings.Add(new BindingSet(GameAction.Menu, new[] { Keys.Escape }));
            KeyboardMappings.Add(new BindingSet(GameAction.Pause, new[] { Keys.P }));
            KeyboardMappings.Add(new BindingSet(GameAction.QuickDrop, new[] { Keys.Space }));
            KeyboardMappings.Add(new BindingSet(GameAction.Right, new[] { Keys.Right }));
            // Both CapsLock and Backspace trigger Store.
            KeyboardMappings.Add(new BindingSet(GameAction.Store, new[] { Keys.CapsLock, Keys.Back }));
            KeyboardMappings.Add(new BindingSet(GameAction.Up, new[] { Keys.Up }));
            KeyboardMappings.Add(new BindingSet(GameAction.Help, new[] { Keys.F1, Keys.Help }));
            KeyboardMappings.Add(new BindingSet(GameAction.ScrollUp, new[] { Keys.PageUp }));
            KeyboardMappings.Add(new BindingSet(GameAction.ScrollDown, new[] { Keys.PageDown }));
        }

        /// <summary>
        /// Settable, so assigning a new list replaces every default binding above.
        /// </summary>
        public List<BindingSet> KeyboardMappings { get; set; }

        public class BindingSet
        {
            /// <summary>
            /// Lets a BindingSet be created empty and filled through its setters.
            /// </summary>
            public BindingSet()
            {
            }

            public BindingSet(GameAction action, Keys[] keys)
            {
                Action = action;
                // Stores the caller's array itself, so later changes to that array change this
                // binding.
                Keys = keys;
            }

            public GameAction Action { get; set; }

            public Keys[] Keys { get; set; }
        }
    }
}
