/*
 * Reads, compares, copies and randomizes GameSettings through reflection, driven by each
 * property's ModeAttribute. The static constructor runs once and caches every GameSettings
 * property with its ModeAttribute, or null when it has none. AreEqual and Random act only on
 * properties that carry the attribute. Update copies every property that has a public setter, with
 * or without the attribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Quaronix.Flex.Helpers;

namespace Quaronix.Flex.GameModes
{
    public static class SettingsReflector
    {
        static SettingsReflector()
        {
            allGameSettingsProperties = typeof(GameSettings).GetProperties();
            // Properties without a ModeAttribute are still stored, with a null value, so lookups
            // by any property never miss.
            propertyModes = new Dictionary<PropertyInfo, ModeAttribute>();
            foreach (PropertyInfo property in allGameSettingsProperties)
            {
                propertyModes[property] = (ModeAttribute)property.GetCustomAttributes(typeof(ModeAttribute), false).FirstOrDefault();
            }
        }

        private static PropertyInfo[] allGameSettingsProperties;
        private static Dictionary<PropertyInfo, ModeAttribute> propertyModes;

        public static bool AreEqual(GameSettings left, GameSettings right)
        {
            foreach (PropertyInfo property in allGameSettingsProperties)
            {
                ModeAttribute attribute = propertyModes[property];
                // Only attributed properties not marked Unimportant take part in the comparison;
                // the rest may differ and the settings still count as equal.
                if (attribute != null && attribute.Unimportant == false)
                {
                    object leftValue = property.GetValue(left, null);
                    object rightValue = property.GetValue(right, null);
                    // Values are boxed, so Equals compares by value for value types and enums
                    // rather than by reference.
                    if (!leftValue.Equals(rightValue))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public static void Update(GameSettings destination, GameSettings source)
        {
            foreach (PropertyInfo property in allGameSettingsProperties)
            {
                // Read-only properties are skipped because SetValue would fail on them.
                if (property.GetSetMethod() != null)
                {
                    object value = property.GetValue(source, null);
                    property.SetValue(destination, value, null);
                }
            }
        }

        public static GameSettings Random()
        {
            GameSettings result = new GameSettings();
            foreach (KeyValuePair<PropertyInfo, ModeAttribute> pair in propertyModes)
            {
                PropertyInfo property = pair.Key;
                ModeAttribute attribute = pair.Value;

                // Settable properties without a ModeAttribute keep the defaults of the new
                // GameSettings.
                if (property.GetSetMethod() != null && attribute != null)
                {
                    object randomness = null;
                    switch (attribute.Type)
                    {
                        case ModeType.CheckBox:
                            randomness = Randomizer.RandomBool();
                            break;
                        case ModeType.Enumeration:
                            Enum[] values = EnumHelpers.GetEnumValues(property.PropertyType);
                            randomness = Randomizer.Random(values);
                            break;
                        case ModeType.Int32:
                        case ModeType.Int32Special:
                            // The span is inclusive of both bounds: with Minimum 2 and Maximum 5,
                            // Randomizer.Random gets 4 and the result is shifted up by 2.
                            randomness = Randomizer.Random(attribute.Maximum - attribute.Minimum + 1) + attribute.Minimum;
                            break;
                        case ModeType.TimeSpanMilliseconds:
                            // Same range rule as the Int32 case, read as milliseconds.
                            randomness = TimeSpan.FromMilliseconds(Randomizer.Random(attribute.Maximum - attribute.Minimum + 1) + attribute.Minimum);
                            break;
                        default:
                            // Any ModeType not listed here stops the whole randomization with an
                            // exception instead of leaving the property unset.
                            throw new NotImplementedException("Random doesn't support the ModeType " + attribute.Type + ".");
                    }
                    if (randomness != null)
                    {
                        property.SetValue(result, randomness, null);
                    }
                }

            }
            return result;
        }
    }
}
