using System.Globalization;

namespace GALMEZA.Extensions
{
    public static class ParsingExtensions
    {
        /// <summary>Converts a stored parameter string to <typeparamref name="T"/> (numbers, booleans, enums by name or number).</summary>
        public static T Parse<T>(this string value)
        {
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type.IsEnum)
                return (T)Enum.Parse(type, value.Trim(), ignoreCase: true);
            return (T)Convert.ChangeType(value.Trim(), type, CultureInfo.InvariantCulture);
        }
    }
}
