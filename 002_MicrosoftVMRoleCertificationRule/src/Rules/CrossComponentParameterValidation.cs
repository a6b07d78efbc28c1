namespace Microsoft.VMRoleCertificationRules.Rules
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using Microsoft.VMRoleCertificationModel.Interfaces;
    using Microsoft.VMRoleCertificationModel.Models;
    using Microsoft.VMRoleCertificationRules.Util;

    /// <summary>
    /// This class represents a rule that validates that the 
    /// resource extension parameters have a match in resource definition
    /// Currently it does validation across ResourceExtensionDefinition and ResourceDefinition, if we need to extend 
    /// the scope of this rule to have validations across other item definitions 
    /// it will be a simple extension of this rule
    /// </summary>
    internal class CrossComponentParameterValidation : IInspector
    {
        #region IInspector members

        /// <summary>
        /// Runs the tests on the resource extension defintion xml
        /// </summary>
        /// <param name="context">Validation context object</param>
        /// <returns>List of errors and warnings</returns>
        public IEnumerable<IErrorInfo> ValidateGalleryItem(ValidationContext context)
        {
            ICollection<IErrorInfo> errors = new List<IErrorInfo>();
            VMRoleResourceExtensionDefinition resourceExtensionDefinition = context.ResourceExtensionDefinition;

            if (resourceExtensionDefinition != null)
            {
                // Only declared extension parameters are checked here; parameters that are used
                // but not declared are handled by ResExtParameterRule.
                List<Parameter> declaredResourceExtensionParameters = resourceExtensionDefinition.ResourceExtensionParameters;

                if (declaredResourceExtensionParameters != null && declaredResourceExtensionParameters.Any())
                {
                    // The holders of every extension reference count; with no references, or none
                    // with holders, every declared parameter is reported.
                    List<ResourceExtensionParameterHolder> declaredRexHolders = (context.ResourceDefinition.ResourceExtensionReferences ?? new List<ResourceExtensionReference>())
                        .Where(rex => rex != null && rex.ResourceExtensionParameterHolders != null).SelectMany(rex => rex.ResourceExtensionParameterHolders).ToList();

                    foreach (Parameter param in declaredResourceExtensionParameters)
                    {
                        // Every declared extension parameter needs a holder with exactly the same
                        // name in the resource definition; a null parameter never matches.
                        IEnumerable<ResourceExtensionParameterHolder> matchingRexHolderParameters = declaredRexHolders.Where(holder => param != null && holder.ParameterName == param.Name);

                        if (!matchingRexHolderParameters.Any())
                        {
                            // Yield validation error as the rexparameter is not declared in resourcedef
                            // this validation can be moved to resextparameter rule as well, but for CT, leaving it it xcomponent category
                            Error error = new Error()
                            {
                                ErrorLevel = ErrorLevel.Error,
                                Message = string.Format(CultureInfo.InvariantCulture, LocalizationUtil.GetString("ResextParamNotUsedInResdefErr"), param.Name),
                                Recommendation = string.Format(CultureInfo.InvariantCulture, LocalizationUtil.GetString("ResextParamNotUsedInResdefReco"), param.Name),
                                RuleName = LocalizationUtil.GetString("CrossComponentParameterRule")
                            };

                            errors.Add(error);
                        }
                    }
                }
            }

            // Runs even when the extension definition is null, so an item with no extension
            // parameters still counts as passing.
            RuleHelper.AddPassingRuleGroupMessage(context, errors, LocalizationUtil.GetString("ValidCrossComponentParameterRuleGroup"));

            return errors;
        }

        /// <summary>
        /// Decides whether this validation has to be done 
        /// </summary>
        /// <param name="context">validation context</param>
        /// <returns>whether the rule has to run on given gallery item</returns>
        public bool RunValidation(ValidationContext context)
        {
            if (context.ResourceDefinition != null && context.ResourceExtensionDefinition != null)
            {
                return true;
            }

            return false;
        }

        #endregion
    }
}
