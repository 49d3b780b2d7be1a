/*
 * Builds a settings menu by reflection from any object. Each public property that carries a
 * ModeAttribute becomes an AutoSettingMenuItem bound to that object. A property may also get a
 * callback, looked up in the events dictionary by the property's name.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Quaronix.Flex.Menu;
using System.Reflection;

namespace Quaronix.Flex.GameModes
{
    public class AutoSettingsMenu
        : IMenu
    {
        private Object settings;
        private Type settingsType;
        private Dictionary<string, Action<Object>> events;

        public AutoSettingsMenu(Object settings, Dictionary<string, Action<Object>> events)
        {
            this.settings = settings;
            this.settingsType = settings.GetType();
            this.events = events;
        }

        /// <summary>
        /// A lazy iterator, so reflection runs again on each enumeration. Items follow
        /// GetProperties order, which .NET does not guarantee.
        /// </summary>
        public IEnumerable<IMenuItem> GetMenuEntries()
        {
            foreach (var property in settingsType.GetProperties())
            {
                object[] customAttributes = property.GetCustomAttributes(typeof(ModeAttribute), false);
                // Only the first ModeAttribute is used, and inherit is false, so attributes on an
                // overridden base property are not found.
                if (customAttributes.Length > 0 && customAttributes[0] as ModeAttribute != null)
                {
                    var attrib = (ModeAttribute)customAttributes[0];
                    yield return new AutoSettingMenuItem(property, attrib, settings, PossiblyGetEvent(property));
                }
            }
        }

        /// <summary>
        /// Gives null when there is no events dictionary or it has no entry with the property's
        /// name.
        /// </summary>
        private Action<object> PossiblyGetEvent(PropertyInfo property)
        {
            if (events != null && events.ContainsKey(property.Name))
            {
                return events[property.Name];
            }

            return null;
        }
    }
}
