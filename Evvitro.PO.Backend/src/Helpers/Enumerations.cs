/*
 * Returns the text of the first DescriptionAttribute on the enum value's field; a value with no
 * matching field (an undefined number, for example) or no attribute returns "Desconocido".
 */
using System;
using System.ComponentModel;

namespace Evvitro.PO.Backend.Helpers
{
    public class Enumerations
    {
        public static string GetEnumDescription(Enum value)
        {
            System.Reflection.FieldInfo field = value.GetType().GetField(value.ToString());

            if (field != null)
            {
                DescriptionAttribute[] attributes = (DescriptionAttribute[])field.GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (attributes != null && attributes.Length > 0)
                    return attributes[0].Description;
            }

            return "Desconocido";
        }
    }
}
