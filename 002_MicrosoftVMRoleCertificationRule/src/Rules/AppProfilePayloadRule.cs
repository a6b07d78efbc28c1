/*
 * Checks that the application payloads declared in a resource extension match the payload IDs its
 * application profile references, and that each one exists on disk or as an external payload.
 * ValidateGalleryItem first gathers every referenced payload GUID from the Windows application
 * profile into one list, using AppPayloadIdHelper for most application types. It then checks each
 * declared payload against that list, removing IDs as they are matched, so IDs left over are
 * reported as missing. External payload paths matched along the way are compared at the end to
 * warn about external payloads that no declared payload covers. RunValidation decides whether the
 * rule applies.
 */
namespace Microsoft.VMRoleCertificationRules.Rules
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Microsoft.VMRoleCertificationModel.Interfaces;
    using Microsoft.VMRoleCertificationModel.Models;
    using Microsoft.VMRoleCertificationRules.Util;

    public class AppProfilePayloadRule : IInspector
    {
        public IEnumerable<IErrorInfo> ValidateGalleryItem(ValidationContext context)
        {
            var errors = new List<IErrorInfo>();

            // Payload paths are resolved under the extracted package, or under its data package
            // subfolder when DataPackage.Location is set.
            string resExtPkgRoot = context.ExtractedResExtPkgLocation;
            if (context.ResourceExtensionDefinition.DataPackage != null && !string.IsNullOrEmpty(context.ResourceExtensionDefinition.DataPackage.Location))
            {
                resExtPkgRoot = Path.Combine(resExtPkgRoot, context.ResourceExtensionDefinition.DataPackage.Location);
            }

            var winAppProfile = context.ResourceExtensionDefinition.ExtensionSettings.ApplicationProfile.WindowsApplicationProfile;
            // This list may hold the same GUID more than once. Each entry goes through new
            // Guid(string), which throws FormatException on text that is not a GUID, so one
            // malformed ID aborts the whole rule.
            var appIdList = new List<Guid>();
            if (winAppProfile.ProvisioningScripts != null)
            {
                foreach (var script in winAppProfile.ProvisioningScripts)
                {
                    // Provisioning scripts have no nested script commands, so only their own
                    // payload ID is added.
                    AppPayloadIdHelper(ref appIdList, script.ApplicationPayloadId, null);
                }
            }

            if (winAppProfile.ScriptApplications != null)
            {
                foreach (var script in winAppProfile.ScriptApplications)
                {
                    AppPayloadIdHelper(ref appIdList, script.ApplicationPayloadId, script.ScriptCommands);
                }
            }

            if (winAppProfile.SQLDacApplications != null)
            {
                foreach (var dac in winAppProfile.SQLDacApplications)
                {
                    AppPayloadIdHelper(ref appIdList, dac.ApplicationPayloadId, dac.ScriptCommands);
                    // SQL script commands expose their payload ID under a different property, so
                    // they are added here directly instead of through the helper.
                    if (dac.SQLScriptCommands != null)
                    {
                        foreach (var scriptCommand in dac.SQLScriptCommands)
                        {
                            if (!string.IsNullOrEmpty(scriptCommand.SQLScriptApplicationPayloadId))
                            {
                                appIdList.Add(new Guid(scriptCommand.SQLScriptApplicationPayloadId));
                            }
                        }
                    }
                }
            }

            if (winAppProfile.SQLProfile != null && winAppProfile.SQLProfile.SQLDeployments != null)
            {
                foreach (var dep in winAppProfile.SQLProfile.SQLDeployments)
                {
                    AppPayloadIdHelper(ref appIdList, dep.SQLConfigurationFilePayloadId, null);
                }
            }

            if (winAppProfile.WebDeployApplications != null)
            {
                foreach (var dep in winAppProfile.WebDeployApplications)
                {
                    AppPayloadIdHelper(ref appIdList, dep.ApplicationPayloadId, dep.ScriptCommands);
                }
            }

            List<ApplicationPayload> appPayloadList = context.ResourceExtensionDefinition.ExtensionSettings.ApplicationProfile.ApplicationPayload;
            var existingFiles = new List<string>();
            foreach (ApplicationPayload payload in appPayloadList)
            {
                List<string> matchingPayloads = new List<string>();
                // A declared payload counts as present if some external payload path starts with
                // its RelativePath. In that case the package folder is not checked at all.
                if (ExternalPayloadStartingWithPrefixExists(context, payload.RelativePath, ref matchingPayloads))
                {
                    existingFiles.AddRange(matchingPayloads);
                }
                else
                {
                    // check the package for the file
                    bool foundInBinaries = Directory.Exists(Path.Combine(resExtPkgRoot, payload.RelativePath));
                    // A payload path inside the package may name either a directory or a single
                    // file; either one satisfies the existence check.
                    if (!foundInBinaries && File.Exists(Path.Combine(resExtPkgRoot, payload.RelativePath)))
                    {
                        foundInBinaries = true;
                    }

                    if (!foundInBinaries)
                    {
                        errors.Add(new Error { Message = string.Format(LocalizationUtil.GetString("AppPayloadDoesNotExistMessage"), payload.ID, payload.RelativePath), Recommendation = LocalizationUtil.GetString("AppPayloadDoesNotExistRecommendation"), ErrorLevel = ErrorLevel.Error, RuleName = LocalizationUtil.GetString("AppPayloadDoesNotExistRule") });
                    }
                }

                // check if the payload being used
                if (!appIdList.Contains(new Guid(payload.ID)))
                {
                    // A declared payload whose ID nothing references is reported even if its file
                    // exists.
                    errors.Add(new Error { Message = string.Format(LocalizationUtil.GetString("AppPayloadExtraneousMessage"), payload.ID, payload.RelativePath), Recommendation = LocalizationUtil.GetString("AppPayloadExtraneousRecommendation"), ErrorLevel = ErrorLevel.Error, RuleName = LocalizationUtil.GetString("AppPayloadExtraneousRule") });
                }
                else
                {
                    // All copies of the ID are removed at once. For example, if scripts reference
                    // ID A twice and two payloads both declare A, the first payload removes both
                    // entries, and the second is then reported as extraneous.
                    appIdList.RemoveAll((Guid entry) => { return entry == new Guid(payload.ID); });
                }
            }

            // remaining app ids dont exist, throw em back
            if (appIdList.Count != 0)
            {
                // Anything still in the list was referenced by an application but declared by no
                // payload.
                string missingIds = string.Join(", ", appIdList.ToArray());
                errors.Add(new Error { Message = string.Format(LocalizationUtil.GetString("AppPayloadMissingMessage"), missingIds), Recommendation = LocalizationUtil.GetString("AppPayloadMissingRecommendation"), ErrorLevel = ErrorLevel.Error, RuleName = LocalizationUtil.GetString("AppPayloadMissingRule") });
            }

            if (context.ResourceExtensionDefinition.DataPackage != null && context.ResourceExtensionDefinition.DataPackage.ExternalPayload != null)
            {
                foreach (ExternalPayload external in context.ResourceExtensionDefinition.DataPackage.ExternalPayload)
                {
                    // existingFiles holds lower-cased paths, so this lookup ignores case. An
                    // external payload with a null path can never match and always gets the
                    // warning.
                    if (external.RelativePath == null || !existingFiles.Contains(external.RelativePath.ToLowerInvariant()))
                    {
                        errors.Add(new Error { Message = string.Format(LocalizationUtil.GetString("AppPayloadExternalMessage"), external.RelativePath), Recommendation = LocalizationUtil.GetString("AppPayloadExternalRecommendation"), ErrorLevel = ErrorLevel.Warning, RuleName = LocalizationUtil.GetString("AppPayloadExternalRule") });
                    }
                }
            }

            RuleHelper.AddPassingRuleGroupMessage(context, errors, LocalizationUtil.GetString("AppPayloadRuleGroup"));
            return errors;
        }

        /// <summary>
        /// Collects into expPaths, lower-cased, every external payload path that starts with
        /// prefix, either bare or behind "./". For example, prefix "Bin" matches both "Bin/app.exe"
        /// and "./Bin/app.exe". Matching is ordinal, so it is case-sensitive, and the results are
        /// lower-cased only afterwards. An empty prefix or a missing external payload list returns
        /// false, which sends the caller on to the package check.
        /// </summary>
        private bool ExternalPayloadStartingWithPrefixExists(ValidationContext context, string prefix, ref List<string> expPaths)
        {
            if (string.IsNullOrEmpty(prefix) ||
                context.ResourceExtensionDefinition == null ||
                context.ResourceExtensionDefinition.DataPackage == null ||
                context.ResourceExtensionDefinition.DataPackage.ExternalPayload == null)
            {
                return false;
            }

            bool found = false;
            foreach (ExternalPayload external in context.ResourceExtensionDefinition.DataPackage.ExternalPayload)
            {
                if (!string.IsNullOrEmpty(external.RelativePath))
                {
                    if (external.RelativePath.StartsWith(prefix, StringComparison.Ordinal) ||
                        external.RelativePath.StartsWith("./" + prefix, StringComparison.Ordinal))
                    {
                        expPaths.Add(external.RelativePath.ToLowerInvariant());
                        found = true;
                    }
                }
            }

            return found;
        }

        /// <summary>
        /// ValidateGalleryItem dereferences this chain, ApplicationPayload and
        /// WindowsApplicationProfile without null checks, so it depends on every link here being
        /// non-null.
        /// </summary>
        public bool RunValidation(ValidationContext context)
        {
            if (context.ResourceExtensionDefinition != null &&
                context.ResourceExtensionDefinition.ExtensionSettings != null &&
                context.ResourceExtensionDefinition.ExtensionSettings.ApplicationProfile != null &&
                context.ResourceExtensionDefinition.ExtensionSettings.ApplicationProfile.ApplicationPayload != null &&
                context.ResourceExtensionDefinition.ExtensionSettings.ApplicationProfile.WindowsApplicationProfile != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds the application's own payload ID, if it has one, and then the ID of each of its
        /// script commands that has one. Empty or null IDs are skipped.
        /// </summary>
        private void AppPayloadIdHelper(ref List<Guid> allAppIds, string payLoadId, List<ProvisioningScript> scripts)
        {
            if (!string.IsNullOrEmpty(payLoadId))
            {
                allAppIds.Add(new Guid(payLoadId));
            }

            if (scripts != null)
            {
                foreach (var script in scripts)
                {
                    if (!string.IsNullOrEmpty(script.ApplicationPayloadId))
                    {
                        allAppIds.Add(new Guid(script.ApplicationPayloadId));
                    }
                }
            }
        }
    }
}
