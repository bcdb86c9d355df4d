// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): the conversions XAML attribute text and bound values go through
// to reach a property's type (the type converters of the real library).
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
    internal static class ValueConverter
    {
        /// <summary>
        /// Converts a value to type; false when it cannot be done.
        /// </summary>
        public static bool TryConvert(object value, Type type, out object result)
        {
            result = value;
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null)
            {
                result = type.IsValueType && target == type ? Activator.CreateInstance(type) : null;
                return true;
            }
            if (target.IsInstanceOfType(value))
            {
                return true;
            }
            try
            {
                if (value is string text)
                {
                    result = FromString(text, target);
                    return true;
                }
                if (target == typeof(string))
                {
                    result = value.ToString();
                    return true;
                }
                if (target.IsEnum)
                {
                    result = Enum.ToObject(target, value);
                    return true;
                }
                var implicitOperator = FindImplicit(target, value.GetType());
                if (implicitOperator != null)
                {
                    result = implicitOperator.Invoke(null, new[] { value });
                    return true;
                }
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
                {
                    result = System.Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
                    return true;
                }
                implicitOperator = value is IConvertible ? FindImplicit(target, typeof(double)) : null;
                if (implicitOperator != null)
                {
                    result = implicitOperator.Invoke(null, new object[] { System.Convert.ToDouble(value, CultureInfo.InvariantCulture) });
                    return true;
                }
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException)
            {
            }
            return false;
        }

        /// <summary>
        /// Converts XAML attribute text (or a bound string) to type.
        /// </summary>
        public static object FromString(string text, Type type)
        {
            var value = text.Trim();
            var numbers = value.Split(',').Select(p => double.TryParse(p, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : double.NaN).ToArray();
            if (type == typeof(string) || type == typeof(object))
            {
                return text;
            }
            if (type == typeof(Thickness) && !numbers.Any(double.IsNaN))
            {
                // Three numbers fall to the last branch and give a uniform Thickness from the
                // first one. The Xamarin.Forms ThicknessTypeConverter takes only one, two or four
                // values and throws otherwise.
                return numbers.Length == 4 ? new Thickness(numbers[0], numbers[1], numbers[2], numbers[3])
                    : numbers.Length == 2 ? new Thickness(numbers[0], numbers[1]) : new Thickness(numbers[0]);
            }
            if (type == typeof(Point) && numbers.Length == 2)
            {
                return new Point(numbers[0], numbers[1]);
            }
            if (type == typeof(GridLength))
            {
                if (value.Equals("auto", StringComparison.OrdinalIgnoreCase))
                {
                    return GridLength.Auto;
                }
                if (value.EndsWith("*"))
                {
                    return new GridLength(value.Length == 1 ? 1 : double.Parse(value.TrimEnd('*'), CultureInfo.InvariantCulture), GridUnitType.Star);
                }
            }
            if (type == typeof(Color) && value.StartsWith("#"))
            {
                return Color.FromHex(value);
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, value, true);
            }
            // For Color this finds only the few static fields the stub defines. The Xamarin.Forms
            // ColorTypeConverter also knows its full list of named colours and the rgb(), rgba(),
            // hsl() and hsla() forms.
            var named = type.GetFields(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(f => f.FieldType == type && f.Name.Equals(value, StringComparison.OrdinalIgnoreCase));
            if (named != null)
            {
                return named.GetValue(null);
            }
            if (typeof(IConvertible).IsAssignableFrom(type))
            {
                return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            var implicitOperator = FindImplicit(type, typeof(string));
            if (implicitOperator != null)
            {
                return implicitOperator.Invoke(null, new object[] { text });
            }
            implicitOperator = numbers.Length == 1 && !double.IsNaN(numbers[0]) ? FindImplicit(type, typeof(double)) : null;
            if (implicitOperator != null)
            {
                return implicitOperator.Invoke(null, new object[] { numbers[0] });
            }
            var converter = TypeDescriptor.GetConverter(type);
            if (converter.CanConvertFrom(typeof(string)))
            {
                return converter.ConvertFromInvariantString(value);
            }
            throw new FormatException($"Cannot convert \"{text}\" into {type}");
        }

        private static MethodInfo FindImplicit(Type target, Type from) =>
            target.GetMethods(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == target
                && m.GetParameters()[0].ParameterType.IsAssignableFrom(from));
    }
}
