/*
 * Checks the parameters of a resource definition in three stages, each one gated on the earlier
 * stages producing no Error-level entries. First it scans the definition for parameter usage. Then
 * it compares the names it found with the declared ResourceParameters in both directions. Finally
 * it checks that key intrinsic settings are parameterized. All methods add to the single errors
 * field, which is also what gets returned. Problems with mandatory properties are mostly warnings,
 * so a definition can pass with warnings.
 */
namespace Microsoft.VMRoleCertificationRules.Rules
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Microsoft.VMRoleCertificationModel.Interfaces;
    using Microsoft.VMRoleCertificationModel.Models;
    using Microsoft.VMRoleCertificationRules.Util;

    public class ResDefParameterRule : IInspector
    {
        public IEnumerable<IErrorInfo> ValidateGalleryItem(ValidationContext context)
        {
            // The helper returns a map keyed by parameter name and can add its own entries to
            // errors. Any Error-level entry it adds stops the rule before the name comparison.
            var paramUsedInResDef = ParameterizationHelper.GetParameterUsageCount(context.ResourceDefinition, this.errors);
            if (this.errors.Any(err => err.ErrorLevel == ErrorLevel.Error))
            {
                return this.errors;
            }

            var declaredParams = context.ResourceDefinition.ResourceParameters;
            if (declaredParams != null && declaredParams.Any())
            {
                foreach (var declaredParam in declaredParams)
                {
                    // Reports each declared parameter that the usage scan never found in the
                    // definition.
                    if (!paramUsedInResDef.ContainsKey(declaredParam.Name))
                    {
                        var err = new Error
                        {
                            ErrorLevel = ErrorLevel.Error,
                            Message = string.Format(LocalizationUtil.GetString("UnusedParameterErr"), declaredParam.Name, context.ResourceDefinitionDocName),
                            Recommendation = string.Format(LocalizationUtil.GetString("UnusedParameterReco"), declaredParam.Name),
                            RuleName = LocalizationUtil.GetString("ParameterRule")
                        };
                        this.errors.Add(err);
                    }
                }
            }

            // Reports the reverse direction: names used in the definition that no declared
            // parameter carries. The comparison is an exact, case-sensitive string match.
            if (paramUsedInResDef != null && paramUsedInResDef.Any())
            {
                if (declaredParams != null && declaredParams.Any())
                {
                    foreach (var paramName in paramUsedInResDef.Keys)
                    {
                        if (!DoesDeclaredParametersContain(declaredParams, paramName))
                        {
                            var err = new Error
                            {
                                ErrorLevel = ErrorLevel.Error,
                                Message = string.Format(LocalizationUtil.GetString("NonDefinedParameterUsedErr"), paramName, context.ResourceDefinitionDocName),
                                Recommendation = string.Format(LocalizationUtil.GetString("NonDefinedParameterUsedReco"), paramName, context.ResourceDefinitionDocName),
                                RuleName = LocalizationUtil.GetString("ParameterRule")
                            };
                            this.errors.Add(err);
                        }
                    }
                }
                else
                {
                    // With no declared parameters at all, every used name becomes an error. For
                    // example, two used names give two errors.
                    foreach (var err in from resDefParameter in paramUsedInResDef.Keys select new Error { ErrorLevel = ErrorLevel.Error, Message = string.Format(LocalizationUtil.GetString("NonDefinedParameterUsedErr"), resDefParameter, context.ResourceDefinitionDocName), Recommendation = string.Format(LocalizationUtil.GetString("NonDefinedParameterUsedReco"), resDefParameter, context.ResourceDefinitionDocName), RuleName = LocalizationUtil.GetString("ParameterRule") })
                    {
                        this.errors.Add(err);
                    }
                }
            }

            // The mandatory-property checks run only when both name comparisons produced no
            // errors.
            if (this.errors.Any(err => err.ErrorLevel == ErrorLevel.Error))
            {
                return this.errors;
            }

            CheckForMandatoryParameterizableProperties(context.ResourceDefinition);

            RuleHelper.AddPassingRuleGroupMessage(context, this.errors, LocalizationUtil.GetString("ValidResDefParameterRuleGroup"));
            return this.errors;
        }

        public bool RunValidation(ValidationContext context)
        {
            if (context.ResourceDefinition != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks VMSize, the OS disk image, the NetworkRef of each network adapter, the admin
        /// credential, the computer name pattern and the time zone, in that order. The intrinsic
        /// settings and their sub-profiles are dereferenced without null checks.
        /// </summary>
        private void CheckForMandatoryParameterizableProperties(ResourceDefinition resdef)
        {
            var ins = resdef.IntrinsicSettings;
            CheckMandatoryParameterizableProperty("VMSize", ins.HardwareProfile.VMSize, this.errors);
            CheckMandatoryParameterizableProperty("OSVirtualHardDiskImage", ins.StorageProfile.OSVirtualHardDiskImage, this.errors);
            foreach (NetworkAdapter netAd in ins.NetworkProfile.NetworkAdapters)
            {
                CheckMandatoryParameterizableProperty("NetworkRef", netAd.NetworkRef, this.errors);
            }

            CheckMandatoryParameterizableProperty("AdminCredential", ins.OperatingSystemProfile.AdminCredential, this.errors);
            CheckMandatoryParameterizableProperty("ComputerNamePattern", ins.OperatingSystemProfile.ComputerNamePattern, this.errors);
            CheckMandatoryParameterizableProperty("TimeZone", ins.OperatingSystemProfile.TimeZone, this.errors);
        }

        /// <summary>
        /// Parses the parameter names out of one property value, then grades how many there are.
        /// Zero gives a warning, exactly one must start with "VMRole" or a warning is given, and
        /// more than one is an error.
        /// </summary>
        private static void CheckMandatoryParameterizableProperty(string propertyName, string propertyValue, ICollection<IErrorInfo> validationErrors)
        {
            List<string> foundParams;
            ParameterizationHelper.ValidateAndGetParameterNames(propertyValue, out foundParams, validationErrors);
            // This looks at the whole shared collection, not just this property. Once an earlier
            // property adds an Error, such as one with two parameters, every later property
            // returns here without being graded.
            if (validationErrors.Any(err => err.ErrorLevel == ErrorLevel.Error))
            {
                return;
            }

            switch (foundParams.Count)
            {
                case 0:
                    {
                        var err = new Error
                        {
                            ErrorLevel = ErrorLevel.Warning,
                            Message = string.Format(LocalizationUtil.GetString("PropertyNotParameterizedErr"), propertyName),
                            Recommendation = string.Format(LocalizationUtil.GetString("PropertyNotParameterizedErrReco"), propertyName),
                            RuleName = LocalizationUtil.GetString("ParameterRule")
                        };
                        validationErrors.Add(err);
                        break;
                    }

                case 1:
                    {
                        // For example, a value whose only parameter is named VMRoleTimeZone
                        // passes, while one named TimeZone gets a warning.
                        if (!foundParams[0].StartsWith("VMRole"))
                        {
                            var err = new Error
                            {
                                ErrorLevel = ErrorLevel.Warning,
                                Message = string.Format(LocalizationUtil.GetString("VMRolePrefixNotUsedErr"), propertyName, foundParams[0]),
                                Recommendation = string.Format(LocalizationUtil.GetString("VMRolePrefixNotUsedReco"), propertyName, foundParams[0]),
                                RuleName = LocalizationUtil.GetString("ParameterRule")
                            };
                            validationErrors.Add(err);
                        }

                        break;
                    }

                default:
                    {
                        // The count is neither 0 nor 1 here, so this test is true for every value
                        // that reaches it.
                        if (foundParams.Count > 1)
                        {
                            var err = new Error
                            {
                                ErrorLevel = ErrorLevel.Error,
                                Message = string.Format(LocalizationUtil.GetString("MoreThanTwoParametersErr"), propertyName),
                                Recommendation = string.Format(LocalizationUtil.GetString("MoreThanTwoParametersReco"), propertyName),
                                RuleName = LocalizationUtil.GetString("ParameterRule")
                            };
                            validationErrors.Add(err);
                        }

                        break;
                    }
            }
        }

        /// <summary>
        /// Uses string.Equals with no comparer, which is an ordinal, case-sensitive match, so
        /// "vmrolesize" does not match a declared "VMRoleSize".
        /// </summary>
        private static bool DoesDeclaredParametersContain(IEnumerable<Parameter> declaredParams, string paramName)
        {
            return declaredParams.Any(param => string.Equals(param.Name, paramName));
        }

        /// <summary>
        /// Shared by every method in this class and returned as the rule's result.
        /// </summary>
        private readonly ICollection<IErrorInfo> errors = new List<IErrorInfo>();
    }
}
