using System;

namespace Quaronix.Flex.GameModes
{
    /// <summary>
    /// Marks a settings property to appear in the auto-built menu, with its range and step.
    /// </summary>
    public class ModeAttribute
        : Attribute
    {
        public ModeAttribute(string category)
        {
            Category = category;
            // Interval starts at 1 so a zero step never occurs unless set explicitly.
            Interval = 1;
        }
        
        public ModeType Type { get; set; }
        
        public string Name { get; set; }

        /// <summary>
        /// Lowest to show (inclusive)
        /// </summary>
        public int Minimum { get; set; }

        /// <summary>
        /// Highest to show (inclusive)
        /// </summary>
        public int Maximum { get; set; }

        /// <summary>
        /// The amount to increment the value by, defaults to 1
        /// </summary>
        public int Interval { get; set; }

        public string Description { get; set; }

        public string Category { get; private set; }

        public bool Unimportant { get; set; }

        public int SpecialValue { get; set; }

        public string SpecialText { get; set; }
    }
}
