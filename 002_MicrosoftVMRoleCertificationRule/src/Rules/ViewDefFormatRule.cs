/*
 * Inspects the sections of a view definition and collects findings about its structure: duplicate
 * section titles, no parameters, parameters not in the recommended order, no network parameter,
 * repeated parameter names and more than two sections. Parameters from every section and category
 * are flattened into one list in document order, and the order, network and name checks all read
 * that list. A missing or empty section list skips all of these and adds a single Warning. Only
 * missing sections and an empty parameter list are Warnings; every other finding is Info level.
 * RunValidation gates the rule on the view definition and the resource definition's parameters
 * both being present.
 */
namespace Microsoft.VMRoleCertificationRules.Rules
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.VMRoleCertificationModel.Interfaces;
    using Microsoft.VMRoleCertificationModel.Models;
    using Microsoft.VMRoleCertificationRules.Util;

    /// <summary>
    /// This class will inspect the View Definition file.
    /// </summary>
    public class ViewDefFormatRule : IInspector
    {
        /// <summary>
        /// Validate the format of the View Definition file.
        /// </summary>
        /// <param name="context">Validation context.</param>
        /// <returns>List of errors.</returns>
        public IEnumerable<IErrorInfo> ValidateGalleryItem(ValidationContext context)
        {
            var validationErrors = new List<IErrorInfo>();

            // Recommended leading parameter types, as enum member names. The ordering check
            // compares the first five collected parameters position by position against this
            // array, and parametersStr joins it as "endpoint, instancecount, vmsize,
            // storageaccount, network" for the messages.
            string[] parametersOrder = { ViewDefParameterType.endpoint.ToString(), ViewDefParameterType.instancecount.ToString(), ViewDefParameterType.vmsize.ToString(), ViewDefParameterType.storageaccount.ToString(), ViewDefParameterType.network.ToString() };
            string parametersStr = string.Join(", ", parametersOrder);

            // Titles seen so far; List.Contains compares them case-sensitively, so "General" and
            // "general" count as different sections.
            var viewDefSectionTitles = new List<string>();
            var viewDefParamList = new List<ViewDefParameter>();

            // Null and empty section lists both lead to the same missing-sections warning below,
            // and no other check runs in either case.
            if (context.ViewDefinition.Sections != null)
            {
                if (context.ViewDefinition.Sections.Count > 0)
                {
                    //repeated sections
                    for (int i = 0; i < context.ViewDefinition.Sections.Count; i++)
                    {
                        var viewDefSection = context.ViewDefinition.Sections[i];
                        // The first occurrence of a title is recorded and each later one adds an
                        // Info finding, so a title used three times produces two findings.
                        if (!viewDefSectionTitles.Contains(viewDefSection.Title))
                        {
                            viewDefSectionTitles.Add(viewDefSection.Title);
                        }
                        else
                        {
                            validationErrors.Add(new Error
                            {
                                Message = string.Format(LocalizationUtil.GetString("SectionRepeatedMessage"), viewDefSection.Title),
                                Recommendation = LocalizationUtil.GetString("SectionRepeatedRecommendation"),
                                ErrorLevel = ErrorLevel.Info,
                                RuleName = LocalizationUtil.GetString("SectionRepeatedRule")
                            });
                        }

                        // Sections without categories, and categories without parameters,
                        // contribute nothing to the list but raise no findings of their own.
                        if (viewDefSection.Categories != null)
                        {
                            for (int categoryNumber = 0; categoryNumber < viewDefSection.Categories.Count; categoryNumber++)
                            {
                                var viewDefCategory = viewDefSection.Categories[categoryNumber];
                                if (viewDefCategory.Parameters != null)
                                {
                                    for (var paramNumber = 0; paramNumber < viewDefCategory.Parameters.Count; paramNumber++)
                                    {
                                        ViewDefParameter viewDefParameter = viewDefCategory.Parameters[paramNumber];
                                        // Null parameter entries are skipped. Collection order
                                        // follows section, then category, then parameter position,
                                        // and the ordering check depends on that order.
                                        if (viewDefParameter != null)
                                        {
                                            viewDefParamList.Add(viewDefParameter);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // An empty list ends the parameter checks with a Warning; the ordering,
                    // network and duplicate-name checks run only when at least one parameter was
                    // found.
                    if (viewDefParamList.Count == 0)
                    {
                        validationErrors.Add(new Error
                        {
                            Message = LocalizationUtil.GetString("ViewDefParamCountMessage"),
                            Recommendation = LocalizationUtil.GetString("ViewDefParamCountRecommendation"),
                            ErrorLevel = ErrorLevel.Warning,
                            RuleName = LocalizationUtil.GetString("ViewDefParamCountRule")
                        });
                    }
                    else
                    {
                        //recommended order for parameters elements
                        if (viewDefParamList.Count >= 5)
                        {
                            // Only the first five parameters are compared, ignoring case, and
                            // anything after them is not checked. The loop breaks at the first
                            // mismatch, so at most one ordering finding is added. Example: types
                            // endpoint, vmsize, instancecount, storageaccount, network match at
                            // index 0 and fail at index 1, giving one Info finding.
                            for (var i = 0; i < parametersOrder.Length; i++)
                            {
                                if (!string.Equals(viewDefParamList[i].Type, parametersOrder[i], StringComparison.InvariantCultureIgnoreCase))
                                {
                                    validationErrors.Add(new Error
                                    {
                                        Message = LocalizationUtil.GetString("ViewDefParamOrderingMessage"),
                                        Recommendation = string.Format(LocalizationUtil.GetString("ViewDefParamOrderingRecommendation"), parametersStr),
                                        ErrorLevel = ErrorLevel.Info,
                                        RuleName = LocalizationUtil.GetString("ViewDefParamOrderingRule")
                                    });
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // With fewer than five parameters the full recommended order cannot be
                            // present, so the ordering finding is added unconditionally.
                            validationErrors.Add(new Error
                            {
                                Message = LocalizationUtil.GetString("ViewDefParamOrderingMessage"),
                                Recommendation = string.Format(LocalizationUtil.GetString("ViewDefParamOrderingRecommendation"), parametersStr),
                                ErrorLevel = ErrorLevel.Info,
                                RuleName = LocalizationUtil.GetString("ViewDefParamOrderingRule")
                            });
                        }

                        //network parameter missing in view definition file
                        IEnumerable<ViewDefParameter> networks = from network in viewDefParamList
                                                                 where string.Equals(network.Type, ViewDefParameterType.network.ToString(), StringComparison.InvariantCultureIgnoreCase)
                                                                 select network;

                        // The network type is compared ignoring case, as in the ordering check
                        // above.
                        if (!networks.Any())
                        {
                            // Added once when no collected parameter has the network type,
                            // regardless of where a network parameter would sit in the order.
                            validationErrors.Add(new Error
                            {
                                Message = LocalizationUtil.GetString("ViewDefParamNetworkMessage"),
                                Recommendation = LocalizationUtil.GetString("ViewDefParamNetworkRecommendation"),
                                ErrorLevel = ErrorLevel.Info,
                                RuleName = LocalizationUtil.GetString("ViewDefParamNetworkRule")
                            });
                        }

                        //params with the same name
                        List<string> names = viewDefParamList.ConvertAll(i => i.Name);
                        // Distinct uses default string equality, so names that differ only by case
                        // count as different. Example: names a, b, a give 2 distinct against 3
                        // total and one Info finding; any number of repeats still yields only one
                        // finding.
                        if (names.Distinct().Count() != names.Count())
                        {
                            validationErrors.Add(new Error
                            {
                                Message = LocalizationUtil.GetString("ViewDefParamRepeatedMessage"),
                                Recommendation = LocalizationUtil.GetString("ViewDefParamRepeatedRecommendation"),
                                ErrorLevel = ErrorLevel.Info,
                                RuleName = LocalizationUtil.GetString("ViewDefParamRepeatedRule")
                            });
                        }
                    }

                    // Counts every section, duplicates included, and runs even when no parameters
                    // were found.
                    if (context.ViewDefinition.Sections.Count > 2)
                    {
                        validationErrors.Add(new Error
                        {
                            Message = LocalizationUtil.GetString("ViewDefParamSectionCountMessage"),
                            Recommendation = LocalizationUtil.GetString("ViewDefParamSectionCountRecommendation"),
                            ErrorLevel = ErrorLevel.Info,
                            RuleName = LocalizationUtil.GetString("ViewDefParamSectionCountRule")
                        });
                    }
                }
                else
                {
                    validationErrors.Add(new Error
                    {
                        Message = string.Format(LocalizationUtil.GetString("ViewDefParamSectionsMissingMessage"), parametersStr),
                        Recommendation = LocalizationUtil.GetString("ViewDefParamSectionsMissingRecommendation"),
                        ErrorLevel = ErrorLevel.Warning,
                        RuleName = LocalizationUtil.GetString("ViewDefParamSectionsMissingRule")
                    });
                }
            }
            else
            {
                validationErrors.Add(new Error
                {
                    Message = string.Format(LocalizationUtil.GetString("ViewDefParamSectionsMissingMessage"), parametersStr),
                    Recommendation = LocalizationUtil.GetString("ViewDefParamSectionsMissingRecommendation"),
                    ErrorLevel = ErrorLevel.Warning,
                    RuleName = LocalizationUtil.GetString("ViewDefParamSectionsMissingRule")
                });
            }

            // Called after all checks so the helper receives the complete list of findings for
            // this rule group.
            RuleHelper.AddPassingRuleGroupMessage(context, validationErrors, LocalizationUtil.GetString("ValidViewDefFormatRuleGroup"));

            return validationErrors;
        }

        /// <summary>
        /// Determines whether this rule should be evaluated.
        /// The view definition must be present for this rule to run.
        /// </summary>
        /// <param name="context">Validation context</param>
        /// <returns>true if the view definition and resource parameters are both present.</returns>
        public bool RunValidation(ValidationContext context)
        {
            // ValidateGalleryItem reads context.ViewDefinition without a null check, so it relies
            // on this method having returned true for the same context first.
            if (context.ViewDefinition != null && context.ResourceDefinition != null && context.ResourceDefinition.ResourceParameters != null)
            {
                return true;
            }

            return false;
        }
    }
}
