namespace Microsoft.VMRoleCertificationRules.Util
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Resources;
    using System.Text;
    using System.Threading;

    /// <summary>
    /// Utility class for getting localized strings.
    /// </summary>
    public class LocalizationUtil
    {
        private static ResourceManager resourceManager;

        private static ResourceManager GetResourceManager()
        {
            // Lazily created on first use; the check and assignment are not synchronized, so
            // concurrent first calls may each build a manager, which only wastes work.
            if (resourceManager == null)
            {
                // The base name differs from the one the generated Resources class uses; only the
                // assembly is taken from that class.
                resourceManager = new ResourceManager("Microsoft.VMRoleCertificationRules.Resources", typeof(Properties.Resources).Assembly);
                return resourceManager;
            }

            return resourceManager;
        }

        /// <summary>
        /// Gets a string from the current resource manager.
        /// </summary>
        /// <param name="key">String to retrieve.</param>
        /// <returns>A localized string.</returns>
        public static string GetString(string key)
        {
            // Uses the thread's UI culture to choose the language; a missing key returns null.
            CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
            string message = GetResourceManager().GetString(key, culture);

            return message;
        }
    }
}
