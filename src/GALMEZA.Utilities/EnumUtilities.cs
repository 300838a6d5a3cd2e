namespace GALMEZA.Utilities
{
    public static class EnumUtilities
    {
        /// <summary>Parses an enum member from its name or number, ignoring case.</summary>
        public static T ParseEnum<T>(string value) where T : struct, Enum
        {
            return Enum.Parse<T>(value?.Trim() ?? string.Empty, ignoreCase: true);
        }
    }
}
