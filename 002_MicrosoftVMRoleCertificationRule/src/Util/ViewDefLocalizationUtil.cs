/*
 * Recognizes and checks localizable values of the form {{key}}. IsPropertyLocalized is a quick
 * yes/no test. ValidateAndGetLocalizableParameterName returns a message for the first problem it
 * finds, or null when the value is valid, and passes the bare key out through its out parameter.
 */
using System;
using Microsoft.VMRoleCertificationRules.Util;

namespace Microsoft.VMRoleCertificationRules.Util
{
    class ViewDefLocalizationUtil
    {
        //
        // Tells you if property is localized or not based off parity of {{ and }}
        //
        public static bool IsPropertyLocalized(string inputStr)
        {
            // Needs both delimiters and at least one character between them: {{}} (length 4) gives
            // false, {{x}} gives true.
            if (!inputStr.EndsWith(LocalizablePropertySyntaxEnd) || !inputStr.StartsWith(LocalizablePropertySyntaxBegin)
                || inputStr.Length <= 4)
            {
               return false;
            }

            return true;
        }

        public static string ValidateAndGetLocalizableParameterName(string inputString, out string parsedLocalizableParam)
        {
            parsedLocalizableParam = null;
            if (string.IsNullOrEmpty(inputString))
            {
                return "Cannot be empty";
            }

            if (!inputString.StartsWith(LocalizablePropertySyntaxBegin, System.StringComparison.Ordinal))
            {
                string message = "Invalid localizable property syntax. Localizable Property must start with " + LocalizablePropertySyntaxBegin;
                return message;
            }

            if (!inputString.EndsWith(LocalizablePropertySyntaxEnd, System.StringComparison.Ordinal))
            {
                string message = "Invalid localizable property syntax. Localizable Property must end with " + LocalizablePropertySyntaxEnd;
                return message;
            }

            // Length minus the two two-character delimiters; e.g. {{Title}} gives 5, and
            // Substring(2, 5) is Title.
            int paramNameLength = inputString.Length - 4;

            if (paramNameLength <= 0)
            {
                string message = "Invalid localizable property length. Localizable Property length cannot be 0.";
                return message;
            }

            // Set before the space check, so a key with spaces is still passed out along with the
            // error message.
            parsedLocalizableParam = inputString.Substring(2, paramNameLength);
            if (parsedLocalizableParam.Contains(" "))
            {
                string message = "Invalid localizable property. Cannot contain white spaces";
                return message;
            }

            return null;
        }

        public static string LocalizablePropertySyntaxBegin = "{{";
        public static string LocalizablePropertySyntaxEnd = "}}";
    }
}
