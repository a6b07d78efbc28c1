using System;
using Microsoft.VMRoleCertificationModel.Util;

namespace Microsoft.VMRoleCertificationRules.Util
{
    /// <summary>
    /// Forwards resource-string lookup to ValidationUtil.GetString.
    /// </summary>
    public static class LocalizationUtil
    {
        //
        // Return a localized string of the input string
        //
        public static String GetString(String resourceString) 
        {
            return ValidationUtil.GetString(resourceString);
        }
    }
}
