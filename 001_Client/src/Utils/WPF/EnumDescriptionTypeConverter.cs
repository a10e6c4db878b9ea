/*
 * Converts enum values to display text, preferring a non-empty DescriptionAttribute on the enum
 * field and falling back to the value's name; other destination types go to the base
 * EnumConverter.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace CyviNor.Client.Utils.WPF
{
    public class EnumDescriptionTypeConverter : EnumConverter
    {
        public EnumDescriptionTypeConverter(Type type) : base(type) { }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                // The field is looked up by the value's ToString name; a null value, or a name
                // with no matching field, finds no field and produces an empty string.
                var fi = value?.GetType().GetField(value.ToString());
                if (fi != null)
                {
                    var attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
                    return attributes.Length > 0 && !string.IsNullOrEmpty(attributes[0].Description)
                               ? attributes[0].Description
                               : value.ToString();
                }

                return string.Empty;
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
