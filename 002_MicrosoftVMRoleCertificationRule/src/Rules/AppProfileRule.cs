/*
 * Checks that the operating system profile of the resource definition and the application profile
 * of the resource extension target the same platform. Each may hold a Linux or a Windows child,
 * and holding both is an error. When an application profile exists, its Linux and Windows presence
 * must equal the image's. All errors go into one list that is handed to RuleHelper with the rule
 * group name.
 */
namespace Microsoft.VMRoleCertificationRules.Rules
{
    using System.Collections.Generic;

    using Microsoft.VMRoleCertificationModel.Interfaces;
    using Microsoft.VMRoleCertificationModel.Models;
    using Microsoft.VMRoleCertificationRules.Util;

    public class AppProfileRule : IInspector
    {
        public IEnumerable<IErrorInfo> ValidateGalleryItem(ValidationContext context)
        {
            var errors = new List<IErrorInfo>();
            bool resourceDefinitionHasLinuxImageProfile = false;
            bool resourceDefinitionHasWindowsImageProfile = false;
            // If the OS profile chain is missing, both image flags stay false. Then any
            // application profile with a Linux or Windows child fails the mismatch check below.
            if (context.ResourceDefinition != null && context.ResourceDefinition.IntrinsicSettings != null && context.ResourceDefinition.IntrinsicSettings.OperatingSystemProfile != null)
            {
                resourceDefinitionHasLinuxImageProfile = context.ResourceDefinition.IntrinsicSettings.OperatingSystemProfile.LinuxOperatingSystemProfile != null;
                resourceDefinitionHasWindowsImageProfile = context.ResourceDefinition.IntrinsicSettings.OperatingSystemProfile.WindowsOperatingSystemProfile != null;
                // Both error checks can fire together. For example, an image with both children
                // and an application profile with both children produces two errors but no
                // mismatch, because both flags are equal.
                if (resourceDefinitionHasLinuxImageProfile && resourceDefinitionHasWindowsImageProfile)
                {
                    errors.Add(new Error { Message = LocalizationUtil.GetString("OSProfileMessage"), Recommendation = LocalizationUtil.GetString("OSProfileRecommendation"), ErrorLevel = ErrorLevel.Error, RuleName = LocalizationUtil.GetString("OSProfileRule") });
                }
            }
            bool resourceExtensionDefinitionHasAppProfile = false;
            bool resourceExtensionDefinitionHasLinuxAppProfile = false;
            bool resourceExtensionDefinitionHasWindowsAppProfile = false;
            // A missing resource extension or application profile skips every application-side
            // check, so only the OS profile rule can fail.
            if (context.ResourceExtensionDefinition != null && context.ResourceExtensionDefinition.ExtensionSettings != null && context.ResourceExtensionDefinition.ExtensionSettings.ApplicationProfile != null)
            {
                resourceExtensionDefinitionHasAppProfile = true;
                resourceExtensionDefinitionHasLinuxAppProfile = context.ResourceExtensionDefinition.ExtensionSettings.ApplicationProfile.LinuxApplicationProfile != null;
                resourceExtensionDefinitionHasWindowsAppProfile = context.ResourceExtensionDefinition.ExtensionSettings.ApplicationProfile.WindowsApplicationProfile != null;
                if (resourceExtensionDefinitionHasLinuxAppProfile && resourceExtensionDefinitionHasWindowsAppProfile)
                {
                    errors.Add(new Error { Message = LocalizationUtil.GetString("AppProfileMessage"), Recommendation = LocalizationUtil.GetString("AppProfileRecommendation"), ErrorLevel = ErrorLevel.Error, RuleName = LocalizationUtil.GetString("AppProfileRule") });
                }
            }

            if (resourceExtensionDefinitionHasAppProfile)
            {
                // Worked case: an image with only Windows (Linux false, Windows true) and an
                // application profile with only Linux (Linux true, Windows false). The Linux flags
                // differ, so this reports a mismatch. An application profile with neither child
                // fails only when the image has one.
                if ((resourceDefinitionHasLinuxImageProfile != resourceExtensionDefinitionHasLinuxAppProfile) || (resourceDefinitionHasWindowsImageProfile != resourceExtensionDefinitionHasWindowsAppProfile))
                {
                    errors.Add(new Error { Message = LocalizationUtil.GetString("OSAppProfileMismatchMessage"), Recommendation = LocalizationUtil.GetString("OSAppProfileMismatchRecommendation"), ErrorLevel = ErrorLevel.Error, RuleName = LocalizationUtil.GetString("OSAppProfileMismatchRule") });
                }
            }

            RuleHelper.AddPassingRuleGroupMessage(context, errors, LocalizationUtil.GetString("ValidOSAndAPTypesRuleGroup"));
            return errors;
        }

        /// <summary>
        /// Only the resource definition is required; the extension side is null-checked inside
        /// ValidateGalleryItem.
        /// </summary>
        public bool RunValidation(ValidationContext context)
        {
            if (context.ResourceDefinition != null)
            {
                return true;
            }

            return false;
        }
    }
}
