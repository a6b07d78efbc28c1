/*
 * Checks the identity fields of a resource definition, its optional resource extension definition
 * and each extension reference the resource definition lists, adding a Warning-level finding for
 * every field that fails. Name and publisher must be 1 to 100 characters drawn from letters,
 * digits, underscore and hyphen, and versions must parse as four-part System.Version values.
 * ValidateGalleryItem drives the private helpers, which all append to one shared list, then hands
 * that list to RuleHelper and returns it. RunValidation gates the rule on a resource definition
 * being present, which ValidateGalleryItem needs because it reads that definition without a check.
 */
namespace Microsoft.VMRoleCertificationRules.Rules
{
    using System.Collections.Generic;
    using System.Text.RegularExpressions;
    using System;
    using Microsoft.VMRoleCertificationModel.Interfaces;
    using Microsoft.VMRoleCertificationModel.Models;
    using Microsoft.VMRoleCertificationRules.Util;

    /// <summary>
    /// This class will inspect the Identity files (Resource Definition and Resource Extension Definition).
    /// </summary>
    public class IdentityFormatRule : IInspector
    {
        /// <summary>
        /// Regular expression pattern for the name field
        /// </summary>
        public const string NAME_PATTERN = @"^[a-zA-Z0-9_-]+$";

        /// <summary>
        /// Regular expression pattern for the publisher field
        /// </summary>
        public const string PUBLISHER_PATTERN = @"^[a-zA-Z0-9_-]+$";

        /// <summary>
        /// Static instance of Regex for Name pattern validation.
        /// </summary>
        public static readonly Regex NameRegex = new Regex(NAME_PATTERN);

        /// <summary>
        /// Static instance of Regex for Publisher pattern validation.
        /// </summary>
        public static readonly Regex PublisherRegex = new Regex(PUBLISHER_PATTERN);

        /// <summary>
        /// Validate the format of the identity files
        /// </summary>
        /// <param name="context">package validation context</param>
        /// <returns>List of 0 or more error or warnings</returns>
        public IEnumerable<IErrorInfo> ValidateGalleryItem(ValidationContext context)
        {
            // Shared by every helper below; each failed check appends one Warning and nothing
            // stops early, so a package gets all of its identity problems in one pass.
            ICollection<IErrorInfo> validationErrors = new List<IErrorInfo>();

            // Dereferenced without a null check, so this relies on RunValidation having returned
            // true for the same context first.
            ResourceDefinition resourceDef = context.ResourceDefinition;
            ValidateNameAndPublisher(resourceDef.Name, resourceDef.Publisher, context.ResourceDefinitionDocName, validationErrors);
            ValidateVersion(resourceDef.Version, context.ResourceDefinitionDocName, validationErrors);

            // The extension definition is optional; when it is absent, only the resource
            // definition and its references are checked.
            VMRoleResourceExtensionDefinition resExtensionDef = context.ResourceExtensionDefinition;
            if (resExtensionDef != null)
            {
                ValidateNameAndPublisher(resExtensionDef.Name, resExtensionDef.Publisher, context.ResourceExtensionDocName, validationErrors);
                ValidateVersion(resExtensionDef.Version, context.ResourceExtensionDocName, validationErrors);
            }

            // A null or empty reference list skips this loop; otherwise each reference is checked
            // on its own and can add up to three warnings, for version, name and publisher.
            if (resourceDef.ResourceExtensionReferences != null && resourceDef.ResourceExtensionReferences.Count > 0)
            {
                foreach (var resExtRef in resourceDef.ResourceExtensionReferences)
                {
                    this.ValidateResExtReferenceNameVersionPublisher(resExtRef.Version, resExtRef.Name, resExtRef.Publisher, context.ResourceDefinitionDocName, validationErrors);
                }
            }

            // Called after every check so the helper receives the complete list of findings for
            // this rule group.
            RuleHelper.AddPassingRuleGroupMessage(context, validationErrors, LocalizationUtil.GetString("ValidIdentityRuleGroup"));
            return validationErrors;
        }

        /// <summary>
        /// Reports name and publisher separately, so one document can yield zero, one or two
        /// warnings. Both strings must be non-null, since Regex.IsMatch throws
        /// ArgumentNullException on null. The regex rejects empty strings and any character outside
        /// letters, digits, underscore and hyphen, and the length test caps accepted values at 100
        /// characters. Example: "My-Role_01" passes, while "My Role" fails on the space.
        /// </summary>
        private static void ValidateNameAndPublisher(string name, string publisher, string docName, ICollection<IErrorInfo> validationErrors)
        {
            if (!NameRegex.IsMatch(name) || name.Length > 100)
            {
                Error error = new Error()
                {
                    ErrorLevel = ErrorLevel.Warning,
                    Message = string.Format(LocalizationUtil.GetString("ResDocNameFormatErr"), "'Name'", docName),
                    Recommendation = string.Format(LocalizationUtil.GetString("ResDocNameFormatReco"), "'Name'", docName),
                    RuleName = string.Format(LocalizationUtil.GetString("ResDocNameFormatRuleName"), "'Name'"),
                };

                validationErrors.Add(error);
            }

            if (!PublisherRegex.IsMatch(publisher) || publisher.Length > 100)
            {
                Error error = new Error()
                {
                    ErrorLevel = ErrorLevel.Warning,
                    Message = string.Format(LocalizationUtil.GetString("ResDocNameFormatErr"), "'Publisher'", docName),
                    Recommendation = string.Format(LocalizationUtil.GetString("ResDocNameFormatReco"), "'Publisher'", docName),
                    RuleName = string.Format(LocalizationUtil.GetString("ResDocNameFormatRuleName"), "'Publisher'"),
                };

                validationErrors.Add(error);
            }
        }

        private static void ValidateVersion(string versionString, string docName, ICollection<IErrorInfo> validationErrors)
        {
            Version version;
            if (string.IsNullOrEmpty(versionString) || !Version.TryParse(versionString, out version) || version.Build == -1 || version.Revision == -1)
            {
                Error error = new Error()
                {
                    ErrorLevel = ErrorLevel.Warning,
                    Message = string.Format(LocalizationUtil.GetString("ResDocVersionFormatErr"), docName),
                    Recommendation = string.Format(LocalizationUtil.GetString("ResDocVersionFormatReco"), docName),
                    RuleName = LocalizationUtil.GetString("ResDocVersionFormatRuleName"),
                };

                validationErrors.Add(error);
            }
        }

        /// <summary>
        /// Applies the same four-part version test and name and publisher patterns as the helpers
        /// above, but to one extension reference and with reference-specific message keys, so
        /// findings point at the reference rather than at a definition. Version is checked first,
        /// then name, then publisher.
        /// </summary>
        private void ValidateResExtReferenceNameVersionPublisher(string versionString, string name, string publisher, string docName, ICollection<IErrorInfo> validationErrors)
        {
            Version version;
            if (string.IsNullOrEmpty(versionString) || !Version.TryParse(versionString, out version) || version.Build == -1 || version.Revision == -1)
            {
                Error error = new Error()
                {
                    ErrorLevel = ErrorLevel.Warning,
                    Message = string.Format(LocalizationUtil.GetString("ResExtReferenceVersionFormatErr"), docName),
                    Recommendation = string.Format(LocalizationUtil.GetString("ResExtRefereceVersionFormatReco"), docName),
                    RuleName = string.Format(LocalizationUtil.GetString("ResExtReferenceVersionFormatRule"), docName),
                };

                validationErrors.Add(error);
            }

            // As with the definition checks, a null name or publisher here throws
            // ArgumentNullException from Regex.IsMatch rather than producing a warning.
            if (!NameRegex.IsMatch(name) || name.Length > 100)
            {
                Error error = new Error()
                {
                    ErrorLevel = ErrorLevel.Warning,
                    Message = string.Format(LocalizationUtil.GetString("ResExtReferenceNameFormatErr"), "'Name'", docName),
                    Recommendation = string.Format(LocalizationUtil.GetString("ResExtRefereceNameFormatReco"), "'Name'", docName),
                    RuleName = string.Format(LocalizationUtil.GetString("ResExtReferenceNameFormatRule"), "'Name'"),
                };

                validationErrors.Add(error);
            }

            if (!PublisherRegex.IsMatch(publisher) || publisher.Length > 100)
            {
                Error error = new Error()
                {
                    ErrorLevel = ErrorLevel.Warning,
                    Message = string.Format(LocalizationUtil.GetString("ResExtReferenceNameFormatErr"), "'Publisher'", docName),
                    Recommendation = string.Format(LocalizationUtil.GetString("ResExtRefereceNameFormatReco"), "'Publisher'", docName),
                    RuleName = string.Format(LocalizationUtil.GetString("ResExtReferenceNameFormatRule"), "'Publisher'"),
                };

                validationErrors.Add(error);
            }
        }

        /// <summary>
        /// This code determines if this rule to be evaluated.
        /// We want to run the rule if the Resource or Resource Extension definition is present.
        /// </summary>
        /// <param name="context">package validation context</param>
        /// <returns>true, if this rule should be evaluated</returns>
        public bool RunValidation(ValidationContext context)
        {
            // Only the resource definition is required; the extension definition and the reference
            // list are optional and are handled inside ValidateGalleryItem.
            if (context.ResourceDefinition != null)
            {
                return true;
            }

            return false;
        }
    }
}
