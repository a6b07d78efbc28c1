/*
 * Cross-checks view-definition parameters against resource-definition parameters in both
 * directions. ProcessViewDefSections copies the non-empty resource parameter names into a working
 * list, then passes that same list to ProcessViewDefCategory for every category of every section.
 * Each matched name is removed from the list, so names still left at the end never appear in the
 * view and are reported together in one error. Each view parameter must also have a name and a
 * type, must name a resource parameter still in the list, and must have a type that
 * CheckParameterType maps to the resource parameter's type. Every finding is Error-level, so the
 * rule group passes only when nothing is reported.
 */
namespace Microsoft.VMRoleCertificationRules.Rules
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using Microsoft.VMRoleCertificationModel.Interfaces;
    using Microsoft.VMRoleCertificationModel.Models;
    using Microsoft.VMRoleCertificationRules.Util;

    /// <summary>
    /// This rule validates that the 
    /// view definition parameter declarations are complete and match with resource definition parameters if there's any
    /// </summary>
    public class ViewDefParameterRule : IInspector
    {
        #region IInspector members

        /// <summary>
        /// Runs the tests on the resource definition xml
        /// </summary>
        /// <param name="context">Validation context object</param>
        /// <returns>List of errors and warnings</returns>
        public IEnumerable<IErrorInfo> ValidateGalleryItem(ValidationContext context)
        {
            // Filled by the helper methods through the shared collection, then inspected for the
            // passing check.
            List<IErrorInfo> errors = new List<IErrorInfo>();

            ProcessViewDefSections(context, errors);

            RuleHelper.AddPassingRuleGroupMessage(context, errors, LocalizationUtil.GetString("ValidViewDefParametersRuleGroup"));

            return errors;
        }

        /// <summary>
        /// Decides whether this validation has to be done 
        /// </summary>
        /// <param name="context">validation context</param>
        /// <returns>whether the rule has to run on given gallery item</returns>
        public bool RunValidation(ValidationContext context)
        {
            // ResourceParameters must be non-null, because ProcessViewDefSections iterates over it
            // without checking.
            if (context.ViewDefinition != null && context.ResourceDefinition != null && context.ResourceDefinition.ResourceParameters != null)
            {
                return true;
            }

            return false;
        }

        #endregion

        /// <summary>
        /// Parse and validate view definition sections.
        /// </summary>
        /// <param name="context">Validation context</param>
        /// <param name="errors">Validation errors</param>
        private void ProcessViewDefSections(ValidationContext context, ICollection<IErrorInfo> errors)
        {
            // Working list of names not yet matched. A name declared twice in the resource
            // definition appears twice here, and each Remove below takes out only one copy, so the
            // view must use it twice to clear it. Empty names are skipped and are therefore never
            // reported as missing.
            List<string> names = new List<string>();
            foreach (Parameter param in context.ResourceDefinition.ResourceParameters)
            {
                if (!String.IsNullOrEmpty(param.Name))
                {
                    names.Add(param.Name);
                }
            }

            // With no sections at all, the unmatched-name error below is never raised, even if
            // resource parameters exist.
            if (context.ViewDefinition.Sections != null)
            {
                foreach (ViewDefSection section in context.ViewDefinition.Sections)
                {
                    if (section.Categories != null)
                    {
                        foreach (ViewDefCategory category in section.Categories)
                        {
                            this.ProcessViewDefCategory(context, category, names, errors);
                        }
                    }
                }

                // For example, resource parameters A, B and C with a view that uses only A and C
                // leave "B", which is reported alone. Leftover A and B would be joined as "A, B".
                if (names.Count != 0)
                {
                    errors.Add(
                            new Error()
                            {
                                Message = string.Format(
                                    CultureInfo.InvariantCulture,
                                    LocalizationUtil.GetString("ViewDefParamMissingMessage"),
                                    string.Join(", ", names.ToArray())),
                                Recommendation = LocalizationUtil.GetString(
                                    "ViewDefParamMissingRecommendation"),
                                ErrorLevel = ErrorLevel.Error,
                                RuleName = LocalizationUtil.GetString(
                                    "ViewDefParamMissingRule"),
                            });
                }
            }
        }

        /// <summary>
        /// Parse and validate view definition category.
        /// </summary>
        /// <param name="context">Validation context</param>
        /// <param name="cat">View def category</param>
        /// <param name="resDefParameters">Resdef parameter colleciton</param>
        /// <param name="errors">Validation errors</param>
        private void ProcessViewDefCategory(ValidationContext context, ViewDefCategory cat, ICollection<string> resDefParameters, ICollection<IErrorInfo> errors)
        {
            // A category with no parameter list contributes nothing and removes no names.
            if (cat.Parameters != null)
            {
                foreach (ViewDefParameter param in cat.Parameters)
                {
                    if (!String.IsNullOrEmpty(param.Name))
                    {
                        // This tests the shrinking working list, not the full resource list. A
                        // view parameter whose name was already matched in an earlier category or
                        // section is therefore reported as missing from the resource definition.
                        if (!resDefParameters.Contains(param.Name))
                        {
                            errors.Add(
                                new Error()
                                {
                                    Message = string.Format(
                                        CultureInfo.InvariantCulture,
                                        LocalizationUtil.GetString("ResDefParamMissingMessage"),
                                        param.Name),
                                    Recommendation = LocalizationUtil.GetString(
                                        "ResDefParamMissingRecommendation"),
                                    ErrorLevel = ErrorLevel.Error,
                                    RuleName = LocalizationUtil.GetString(
                                        "ResDefParamMissingRule"),
                                });
                        }
                        else
                        {
                            // The query is evaluated lazily each time First is called. The name
                            // was found in the working list, so at least one resource parameter
                            // matches and First does not throw. With duplicates, the first
                            // declared type is used.
                            IEnumerable<string> resDefParamTypes = from resParam in context.ResourceDefinition.ResourceParameters
                                                              where resParam.Name == param.Name
                                                              select resParam.Type;

                            // An empty view type skips this comparison. That case gets its own
                            // error further down.
                            if (!string.IsNullOrEmpty(param.Type) && resDefParamTypes != null && !this.CheckParameterType(resDefParamTypes.First<string>(), param.Type))
                            {
                                errors.Add(
                                    new Error()
                                    {
                                        Message = string.Format(
                                            CultureInfo.InvariantCulture,
                                            LocalizationUtil.GetString("ResDefParamTypeMismatchMessage"),
                                            param.Name,
                                            resDefParamTypes.First<string>(),
                                            param.Type),
                                        Recommendation = LocalizationUtil.GetString(
                                            "ResDefParamTypeMismatchRecommendation"),
                                        ErrorLevel = ErrorLevel.Error,
                                        RuleName = LocalizationUtil.GetString(
                                            "ResDefParamTypeMismatchRule"),
                                    });
                            }

                            // Removing the name marks it as used, so the caller's leftover check
                            // skips it and a repeated view use of it is flagged.
                            resDefParameters.Remove(param.Name);
                        }
                    }
                    else
                    {
                        // An unnamed parameter is reported here, and its type is still checked
                        // below.
                        errors.Add(
                            new Error()
                            {
                                Message = string.Format(
                                    CultureInfo.InvariantCulture,
                                    LocalizationUtil.GetString("ViewDefParamMessage"),
                                    "Name"),
                                Recommendation = LocalizationUtil.GetString(
                                    "ViewDefParamRecommendation"),
                                ErrorLevel = ErrorLevel.Error,
                                RuleName = LocalizationUtil.GetString(
                                    "ViewDefParamRule"),
                            });
                    }

                    // This check does not depend on the name checks, so a parameter lacking both
                    // name and type gets two errors.
                    if (string.IsNullOrEmpty(param.Type))
                    {
                        errors.Add(
                            new Error()
                            {
                                Message = string.Format(
                                    CultureInfo.InvariantCulture,
                                    LocalizationUtil.GetString("ViewDefParamMessage"),
                                    "Type"),
                                Recommendation = LocalizationUtil.GetString(
                                    "ViewDefParamRecommendation"),
                                ErrorLevel = ErrorLevel.Error,
                                RuleName = LocalizationUtil.GetString(
                                    "ViewDefParamRule"),
                            });
                    }
                }
            }
        }

        /// <summary>
        /// Validates whether the resource definition parameter and view definition parameter has matching types. 
        /// </summary>
        /// <param name="resDefParamType">resource definition parameter type</param>
        /// <param name="viewDefParamType">view definition parameter type</param>
        /// <returns>true or false</returns>
        private bool CheckParameterType(string resDefParamType, string viewDefParamType)
        {
            // Both parses ignore case. When a parse fails, the out value is the enum's zero value.
            Enum.TryParse(viewDefParamType, true, out ViewDefParameterType vdType);
            Enum.TryParse(resDefParamType, true, out ParameterType rdType);
            // Checkbox needs Boolean, Text needs String, Number accepts Integer or Double, and
            // Dropdown needs DropDown. For example, view "number" with resource "Double" matches,
            // but view "Text" with resource "Integer" does not.
            switch (vdType)
            {
                case ViewDefParameterType.Checkbox: return rdType == ParameterType.Boolean;
                case ViewDefParameterType.Text: return rdType == ParameterType.String;
                case ViewDefParameterType.Number:
                    return rdType == ParameterType.Integer || rdType == ParameterType.Double;
                case ViewDefParameterType.Dropdown: return rdType == ParameterType.DropDown;
                // Any other view type matches only a resource type that parses to Undefined.
                default: return rdType == ParameterType.Undefined;
            }
        }
    }
}
