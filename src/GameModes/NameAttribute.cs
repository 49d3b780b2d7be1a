/*
 * Attribute that stores one name string, set by its constructor and changeable later.
 */
using System;

namespace Quaronix.Flex.GameModes
{
    public class NameAttribute : Attribute
    {
        public NameAttribute(string name)
        {
            this.Name = name;
        }
        public string Name { get; set; }
    }
}
