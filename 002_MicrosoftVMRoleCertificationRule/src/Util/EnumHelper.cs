namespace Microsoft.VMRoleCertificationRules.Util
{
    /// <summary>
    /// Parses enum names.
    /// </summary>
    public static class EnumHelper
    {
        public static bool TryParse<T>(string value, bool ignoreCase, out T result) where T : struct
        {
            return System.Enum.TryParse(value, ignoreCase, out result);
        }
    }
}
