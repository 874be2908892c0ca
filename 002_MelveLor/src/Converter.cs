/*
 * Maps a string to the enum member whose DescriptionAttribute matches it, by reflection over every
 * value of T. It returns null when nothing matches, so callers can add a default with ??.
 */
using System;

namespace MelveLor
{
    public static class Converter
    {
        public static T? EnumFromDescription<T>(String s) where T : struct
        {
            foreach (T item in Enum.GetValues(typeof(T)))
            {
                var itemType = item.GetType();
                string name = Enum.GetName(itemType, item);

                if (!String.IsNullOrEmpty(name))
                {
                    var field = itemType.GetField(name);

                    // Members without a Description attribute are skipped. A T that is a struct
                    // but not an enum makes Enum.GetValues throw.
                    if (field != null)
                    {
                        var attr = Attribute.GetCustomAttribute(field, typeof(System.ComponentModel.DescriptionAttribute))
                            as System.ComponentModel.DescriptionAttribute;

                        if (attr != null)
                        {
                            // The true argument ignores case, so "credit" and "Credit" both match;
                            // on duplicate descriptions the first member in GetValues order wins.
                            if (String.Compare(attr.Description, s, true) == 0)
                            {
                                return item;
                            }
                        }
                    }
                }
            }

            return null;
        }
    }
}
