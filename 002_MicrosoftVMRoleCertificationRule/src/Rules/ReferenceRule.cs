namespace Microsoft.VMRoleCertificationRules.Rules
{
    using System;
    using System.Collections.Generic;
    using Microsoft.VMRoleCertificationModel.Interfaces;
    using Microsoft.VMRoleCertificationModel.Models;
    using Microsoft.VMRoleCertificationRules.Util;

    /// <summary>
    /// This class will validate whether the ResourceExtensionReference is valid
    /// </summary>
    public class ReferenceRule : IInspector
    {
        /// <summary>
        /// Validate that the ResourceExtensionReference 
        /// exists within the same project.  
        /// </summary>
        /// <param name="context">package validation context</param>
        /// <returns>no errors  either the ResourceExtensionReference is valid or not present</returns>
        public IEnumerable<IErrorInfo> ValidateGalleryItem(ValidationContext context)
        {
            List<IErrorInfo> validationErrors = new List<IErrorInfo>();

            // Only the first reference is checked; RunValidation guarantees the list has at least
            // one entry, so index 0 cannot go out of range here.
            ResourceExtensionReference resourceExtensionRef = context.ResourceDefinition.ResourceExtensionReferences[0];

            // A null first entry is reported with the same warning as a mismatch rather than
            // skipped.
            if (resourceExtensionRef == null)
            {
                validationErrors.Add(new Error
                {
                    Message = LocalizationUtil.GetString("ReferenceMessage"),
                    Recommendation = LocalizationUtil.GetString("ReferenceRecommendation"),
                    ErrorLevel = ErrorLevel.Warning,
                    RuleName = LocalizationUtil.GetString("ReferenceRule")
                });
            }
            else if (context.ResourceExtensionDefinition != null)
            {
                // All three identity fields must match the packaged extension, compared
                // case-insensitively; a difference in any one adds a single warning, not one per
                // field.
                if (!string.Equals(resourceExtensionRef.Name, context.ResourceExtensionDefinition.Name, StringComparison.InvariantCultureIgnoreCase)
                    || !string.Equals(resourceExtensionRef.Version, context.ResourceExtensionDefinition.Version, StringComparison.InvariantCultureIgnoreCase)
                    || !string.Equals(resourceExtensionRef.Publisher, context.ResourceExtensionDefinition.Publisher, StringComparison.InvariantCultureIgnoreCase))
                {
                    validationErrors.Add(new Error
                    {
                        Message = LocalizationUtil.GetString("ReferenceMessage"),
                        Recommendation = LocalizationUtil.GetString("ReferenceRecommendation"),
                        ErrorLevel = ErrorLevel.Warning,
                        RuleName = LocalizationUtil.GetString("ReferenceRule")
                    });
                }
            }

            // Called after every check so the helper can see whether this rule added anything
            // before any passing message for the group is recorded.
            RuleHelper.AddPassingRuleGroupMessage(context, validationErrors, LocalizationUtil.GetString("ValidReferenceRuleGroup"));

            return validationErrors;
        }

        /// <summary>
        /// RunValidation determines whether this rule should be evaluated.
        /// We want to run the rule if a Resource and Resource Extension definitions are present.
        /// </summary>
        /// <param name="context">package validation context</param>
        /// <returns>true, if ResourceExtentionReference is specified</returns>
        public bool RunValidation(ValidationContext context)
        {
            // ResourceDefinition and the reference list are both checked for null here, which is
            // what lets ValidateGalleryItem dereference them without checks.
            if (context.ResourceDefinition != null && context.ResourceDefinition.ResourceExtensionReferences != null && context.ResourceDefinition.ResourceExtensionReferences.Count > 0)
            {
                return true;
            }

            return false;
        }
    }
}
