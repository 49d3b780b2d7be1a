/*
 * Lists the values of an enum type by reading its public static fields and boxing each as Enum.
 * Any type whose base type isn't Enum throws instead.
 */
using System;
using System.Reflection;

namespace Quaronix.Flex.Helpers
{
    public class EnumHelpers
    {
        public static Enum[] GetEnumValues(Type enumType)
        {
            if (enumType.BaseType == typeof(Enum))
            {
                FieldInfo[] fields = enumType.GetFields(BindingFlags.Static | BindingFlags.Public);
                Enum[] enums = new Enum[fields.Length];
                for (int i = 0; i < enums.Length; i++)
                {
                    enums[i] = (Enum)fields[i].GetValue(null);
                }
                return enums;
            }
            else
            {
                throw new Exception("Given type is not an Enum type");
            }
        }
    }
}
