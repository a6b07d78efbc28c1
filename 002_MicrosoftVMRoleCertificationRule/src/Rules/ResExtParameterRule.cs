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
    /// This class represents a rule that validates that the 
    /// resource extension parameters have correct values and are used properly 
    /// i.e correct parameter syntax like $rex(p1)
    /// Currently it does validation across ResourceExtensionDefinition and ResourceDefinition, if we need to extend 
    /// the scope of this rule to have validations across other item definitions 
    /// it will be a simple extension of this rule
    /// </summary>
    internal class ResExtParameterRule : IInspector
    {
        #region IInspector members

        /// <summary>
        /// Runs the tests on the resource extension defintion xml
        /// </summary>
        /// <param name="context">Validation context object</param>
        /// <returns>List of errors and warnings</returns>
        public IEnumerable<IErrorInfo> ValidateGalleryItem(ValidationContext context)
        {
            // Collects both parse errors from the usage count and the rule's own findings; it is
            // replaced by a new list below when used parameters have no declarations.
            ICollection<IErrorInfo> errors = new List<IErrorInfo>();

            if (context.ResourceExtensionDefinition != null)
            {
                // Counts every parameter reference in the extension definition, keyed by name;
                // malformed references are reported into errors.
                Dictionary<string, long> usedParamsCount = ParameterizationHelper.GetParameterUsageCount(context.ResourceExtensionDefinition, errors);
                // Stops early on any syntax error, since the usage counts would not be reliable;
                // warnings alone do not stop the checks.
                if (errors.Any(err => err.ErrorLevel == ErrorLevel.Error))
                {
                    return errors;
                }

                List<Parameter> declaredResourceExtensionParameters = context.ResourceExtensionDefinition.ResourceExtensionParameters;
                // ResourceDefinition is not null-checked here; RunValidation only lets this rule
                // run when both definitions are present.
                List<Parameter> resourceParameters = context.ResourceDefinition.ResourceParameters;
                List<ResourceExtensionReference> rexRef = context.ResourceDefinition.ResourceExtensionReferences;

                // Maps each holder's parameter name to the first parameter name referenced in its
                // value, linking an extension parameter to the resource definition parameter that
                // feeds it.
                Dictionary<string, string> declaredRexHolders = new Dictionary<string, string>();

                if (rexRef != null)
                {
                    foreach (ResourceExtensionReference rex in rexRef)
                    {
                        foreach (ResourceExtensionParameterHolder holder in rex.ResourceExtensionParameterHolders ?? new List<ResourceExtensionParameterHolder>())
                        {
                            List<string> parameterNames;
                            // Parse errors are written to a throwaway list, so a malformed holder
                            // value is skipped silently rather than reported by this rule.
                            ParameterizationHelper.ValidateAndGetParameterNames(holder.ParameterValue, out parameterNames, new List<IErrorInfo>());
                            if (parameterNames.Any() && !declaredRexHolders.ContainsKey(holder.ParameterName))
                            {
                                // Of two holders with the same ParameterName, even across
                                // different extension references, the first one counts.
                                declaredRexHolders.Add(holder.ParameterName, parameterNames.First());
                            }
                        }
                    }
                }

                // Validate that all the declared parameters are actually used and used correctly
                if (declaredResourceExtensionParameters != null && declaredResourceExtensionParameters.Any())
                {
                    foreach (Parameter declaredParam in declaredResourceExtensionParameters)
                    {
                        // A declaration missing its name or type is reported once and is not
                        // checked for type matching or usage.
                        if (String.IsNullOrEmpty(declaredParam.Name) || String.IsNullOrEmpty(declaredParam.Type))
                        {
                            // Yield validation error as the parameter has empty name or type
                            Error error = new Error()
                            {
                                ErrorLevel = ErrorLevel.Error,
                                Message = LocalizationUtil.GetString("MalformedResExtParamDeclarationErr"),
                                Recommendation = LocalizationUtil.GetString("MalformedResExtParamDeclarationReco"),
                                RuleName = LocalizationUtil.GetString("ParameterRule")
                            };

                            errors.Add(error);
                        }
                        else
                        {
                            // If resource parameter declarations are available then validate tht the rex parameter declaration exists in ResourceDefinition and if so 
                            // then it has same type in both resExt and ResDef refs
                            if (resourceParameters != null && resourceParameters.Any() && declaredRexHolders != null)
                            {
                                // Passes only if the holder for this parameter points at a
                                // resource parameter with the same type; for example, a holder
                                // mapping "p1" to "$resdef(q)" needs a resource parameter "q"
                                // whose Type equals p1's Type. A missing holder also fails.
                                IEnumerable<Parameter> validResourceDefParameters = resourceParameters.Where(resParam => declaredRexHolders.ContainsKey(declaredParam.Name) && resParam.Name == declaredRexHolders[declaredParam.Name] && resParam.Type == declaredParam.Type);
                                // Where is never null, so only the Any check decides the result.
                                if (validResourceDefParameters == null || !validResourceDefParameters.Any())
                                {
                                    errors.Add(
                                        new Error()
                                        {
                                            Message = string.Format(CultureInfo.InvariantCulture, LocalizationUtil.GetString("ResExtParamTypeMismatchMessage"), declaredParam.Name, declaredParam.Type),
                                            Recommendation = LocalizationUtil.GetString("ResExtParamTypeMismatchRecommendation"),
                                            ErrorLevel = ErrorLevel.Error,
                                            RuleName = LocalizationUtil.GetString("ResExtParamTypeMismatchRule"),
                                        });
                                }
                            }

                            // Validate that each declared parameter is used 
                            if (!usedParamsCount.ContainsKey(declaredParam.Name))
                            {
                                // Yield validation error as this parameter is defined but not used anywhere
                                Error error = new Error()
                                {
                                    ErrorLevel = ErrorLevel.Error,
                                    Message = string.Format(LocalizationUtil.GetString("UnusedParameterErr"), declaredParam.Name, context.ResourceExtensionDocName),
                                    Recommendation = string.Format(LocalizationUtil.GetString("UnusedParameterReco"), declaredParam.Name),
                                    RuleName = LocalizationUtil.GetString("ParameterRule")
                                };

                                errors.Add(error);
                            }
                        }
                    }
                }

                // The reverse check: every referenced parameter must be declared.
                if (usedParamsCount != null && usedParamsCount.Any())
                {
                    // Validate that all the parameters being used are declared
                    if (declaredResourceExtensionParameters != null && declaredResourceExtensionParameters.Any())
                    {
                        foreach (string parameter in usedParamsCount.Keys)
                        {
                            // Name comparison is ordinal and case-sensitive.
                            if (!DoesDeclaredParametersContain(declaredResourceExtensionParameters, parameter))
                            {
                                // Yield validation error as this parameter is not declared but used
                                Error error = new Error()
                                {
                                    ErrorLevel = ErrorLevel.Error,
                                    Message = string.Format(LocalizationUtil.GetString("NonDefinedParameterUsedErr"), parameter, context.ResourceExtensionDocName),
                                    Recommendation = string.Format(LocalizationUtil.GetString("NonDefinedParameterUsedReco"), parameter, context.ResourceExtensionDocName),
                                    RuleName = LocalizationUtil.GetString("ParameterRule")
                                };

                                errors.Add(error);
                            }
                        }
                    }
                    else
                    {
                        // With no declarations at all, every used parameter is undeclared, so each
                        // one becomes an error without checking names.
                        errors = errors.Concat(usedParamsCount.Keys.Select(resextParameter => new Error()
                        {
                            ErrorLevel = ErrorLevel.Error,
                            Message = string.Format(LocalizationUtil.GetString("NonDefinedParameterUsedErr"), resextParameter, context.ResourceExtensionDocName),
                            Recommendation = string.Format(LocalizationUtil.GetString("NonDefinedParameterUsedReco"), resextParameter, context.ResourceExtensionDocName),
                            RuleName = LocalizationUtil.GetString("ParameterRule")
                        })).ToList();
                    }
                }

                // The group is marked passing only when no Error-level entry was found; warnings
                // do not block it.
                RuleHelper.AddPassingRuleGroupMessage(context, errors, LocalizationUtil.GetString("ValidResExtParameterRuleGroup"));
            }

            // When there is no extension definition the result is an empty list and no passing
            // group is recorded.
            return errors;
        }

      
        /// <summary>
        /// Decides whether this validation has to be done 
        /// </summary>
        /// <param name="context">validation context</param>
        /// <returns>
        /// true if this rule needs to be run on the specified arguments
        /// </returns>
        public bool RunValidation(ValidationContext context)
        {
            // Both definitions are needed, because the checks compare extension parameters against
            // the resource definition.
            if (context.ResourceDefinition != null && context.ResourceExtensionDefinition != null)
            {
                return true;
            }

            return false;
        }

        #endregion

        /// <summary>
        /// If the declaredParams contain the param with returns true else false
        /// </summary>
        /// <param name="declaredParams">collection of declared params</param>
        /// <param name="paramName">param name</param>
        /// <returns>true is params are found else false</returns>
        private static bool DoesDeclaredParametersContain(IEnumerable<Parameter> declaredParams, string paramName)
        {
            // Ordinal, case-sensitive match; declarations with a null name never match a non-null
            // name.
            return declaredParams.Any(param => string.Equals(param.Name, paramName));
        }
    }
}
