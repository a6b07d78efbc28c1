/*
 * Runs the rules end to end. Each test builds the valid Package, applies one change, writes it to
 * disk, runs every rule through the start's loader and runner, and asserts the exact findings by
 * rule name, level and message. Rule names and messages are expected as localized texts from
 * LocalizationUtil, formatted with the same arguments the rules use. Where a test expects one
 * finding, it uses Single, which fails on none and on duplicates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.VMRoleCertificationModel.Interfaces;
using Microsoft.VMRoleCertificationModel.Models;
using Microsoft.VMRoleCertificationRules;
using Microsoft.VMRoleCertificationRules.Util;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The rules, run on packages written to disk and loaded the way the start loads them. One
    /// class, so that no two tests run the rules at once.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// Resource keys of the eleven groups that a valid package passes; the good-package test
        /// expects exactly these groups.
        /// </summary>
        private static readonly string[] RuleGroups =
        {
            "ValidOSAndAPTypesRuleGroup", "AppPayloadRuleGroup", "ValidCrossComponentParameterRuleGroup", "ValidIconsRuleGroup",
            "ValidIdentityRuleGroup", "ValidReferenceRuleGroup", "ValidResDefParameterRuleGroup", "ValidResExtParameterRuleGroup",
            "ValidViewDefFormatRuleGroup", "ValidViewDefLocalizationRuleGroup", "ValidViewDefParametersRuleGroup",
        };

        private static string Text(string key, params object[] args)
        {
            // Looks up a resource text and fills in its placeholders; for example,
            // Text("IconDimensionMessage", "LargeLogo.png") gives the message expected for that
            // icon.
            return string.Format(LocalizationUtil.GetString(key), args);
        }

        /// <summary>
        /// The one finding of the named rule, which must have the given level.
        /// </summary>
        private static IErrorInfo Single(IEnumerable<IErrorInfo> findings, string ruleKey, ErrorLevel level, params object[] ruleArgs)
        {
            // Some rule names take placeholders themselves, so ruleArgs format the name as well;
            // ResDocNameFormatRuleName with "'Name'" is one rule for each property.
            IErrorInfo finding = Assert.Single(findings, f => f.RuleName == Text(ruleKey, ruleArgs));
            Assert.Equal(level, finding.ErrorLevel);
            return finding;
        }

        private static List<IErrorInfo> Run(Action<Package> change, out ValidationContext context)
        {
            // The package is disposed before the caller checks the findings, so assertions must
            // not read files from its folder.
            using (var package = new Package())
            {
                change(package);
                return package.Run(out context);
            }
        }

        private static List<IErrorInfo> Run(Action<Package> change)
        {
            return Run(change, out ValidationContext context);
        }

        [Fact]
        public void StartPrintsFindingsAndPassingGroupsAndExitsOneOnAnError()
        {
            TextWriter console = Console.Out;
            var output = new StringWriter();
            // Captures console output so that Main's lines can be searched; the finally block
            // restores the real writer even when an assertion fails.
            Console.SetOut(output);
            try
            {
                using (var package = new Package())
                {
                    package.Write();
                    // With both folders, every group passes and no finding is an error, so Main
                    // returns 0.
                    Assert.Equal(0, Program.Main(new[] { package.ResDefDir, package.ResExtDir }));
                    foreach (string group in RuleGroups)
                    {
                        // Each passed group is printed as its own line, hence the trailing newline
                        // in the expected text.
                        Assert.Contains("Passed: " + LocalizationUtil.GetString(group) + Environment.NewLine, output.ToString());
                    }

                    package.Icon("LargeLogo.png", 100);
                    // A large icon of 100 pixels is an error, which makes the exit code 1; the
                    // buffer still holds the first run's lines, so only Contains can be checked.
                    Assert.Equal(1, Program.Main(new[] { package.ResDefDir, package.ResExtDir }));
                    // Level, rule name and message are joined by ": " just as Main writes them.
                    Assert.Contains("Error: " + Text("IconDimensionRule") + ": " + Text("IconDimensionMessage", "LargeLogo.png"), output.ToString());
                }

                // With no arguments, Main fails the argument check before it reads any folder.
                Assert.Equal(2, Program.Main(new string[0]));
            }
            finally
            {
                Console.SetOut(console);
            }
        }

        [Fact]
        public void GoodPackageLoadsEveryDocumentAndPassesEveryRuleGroup()
        {
            // An empty change runs the package exactly as it was built.
            List<IErrorInfo> findings = Run(p => { }, out ValidationContext context);

            Assert.DoesNotContain(findings, f => f.ErrorLevel == ErrorLevel.Error);
            // Both lists are sorted first, since the order in which groups pass need not follow
            // this table.
            Assert.Equal(RuleGroups.Select(LocalizationUtil.GetString).OrderBy(g => g), context.PassingRuleGroups.OrderBy(g => g));
            Assert.Equal("WebServer.resdef", context.ResourceDefinitionDocName);
            Assert.Equal("WebSite.resext", context.ResourceExtensionDocName);
        }

        [Fact]
        public void AppProfileRuleWantsOneProfileOfEachKindAndTheirKindsToAgree()
        {
            ValidationContext context;
            // Having both OS profiles is an OS profile error, and the OS and app types group then
            // fails.
            List<IErrorInfo> findings = Run(p => p.ResDef.IntrinsicSettings.OperatingSystemProfile.LinuxOperatingSystemProfile = new LinuxOperatingSystemProfile(), out context);
            Assert.Equal(Text("OSProfileMessage"), Single(findings, "OSProfileRule", ErrorLevel.Error).Message);
            Assert.DoesNotContain(Text("ValidOSAndAPTypesRuleGroup"), context.PassingRuleGroups);

            // Having both application profiles is an app profile error.
            findings = Run(p => p.ResExt.ExtensionSettings.ApplicationProfile.LinuxApplicationProfile = new LinuxApplicationProfile());
            Single(findings, "AppProfileRule", ErrorLevel.Error);

            findings = Run(p =>
            {
                // Replacing the Windows app profile with a Linux one leaves a single app profile,
                // so only its mismatch with the Windows OS profile is reported.
                p.ResExt.ExtensionSettings.ApplicationProfile.WindowsApplicationProfile = null;
                p.ResExt.ExtensionSettings.ApplicationProfile.LinuxApplicationProfile = new LinuxApplicationProfile();
            });
            Assert.Equal(Text("OSAppProfileMismatchMessage"), Single(findings, "OSAppProfileMismatchRule", ErrorLevel.Error).Message);
            Assert.DoesNotContain(findings, f => f.RuleName == Text("AppProfileRule"));
        }

        [Fact]
        public void AppProfilePayloadRuleFindsMissingUnusedAndUnknownPayloads()
        {
            // A script application refers to Orphan, but no payload declares it; Unused is
            // declared, but nothing refers to it.
            const string Orphan = "11111111-2222-3333-4444-555555555555";
            const string Unused = "99999999-8888-7777-6666-555555555555";
            List<IErrorInfo> findings = Run(p =>
            {
                ApplicationProfile profile = p.ResExt.ExtensionSettings.ApplicationProfile;
                // The first payload's folder no longer exists, while Unused points at the site
                // folder, which does exist.
                profile.ApplicationPayload[0].RelativePath = "missing";
                profile.ApplicationPayload.Add(new ApplicationPayload { ID = Unused, RelativePath = "site" });
                profile.WindowsApplicationProfile.ScriptApplications = new List<ScriptApplication> { new ScriptApplication { ApplicationPayloadId = Orphan } };
            });

            // Each of the three faults gives exactly one error, naming the payload ID and the path
            // it concerns.
            Assert.Equal(Text("AppPayloadDoesNotExistMessage", Package.PayloadId, "missing"), Single(findings, "AppPayloadDoesNotExistRule", ErrorLevel.Error).Message);
            Assert.Equal(Text("AppPayloadExtraneousMessage", Unused, "site"), Single(findings, "AppPayloadExtraneousRule", ErrorLevel.Error).Message);
            Assert.Equal(Text("AppPayloadMissingMessage", Orphan), Single(findings, "AppPayloadMissingRule", ErrorLevel.Error).Message);

            // Moving the external payload out of tools gives a warning for the external path and
            // also leaves the tools payload without a folder, so its error appears too.
            findings = Run(p => p.ResExt.DataPackage.ExternalPayload[0].RelativePath = "other/[Param.SiteName].zip");
            Assert.Equal(Text("AppPayloadExternalMessage", "other/[Param.SiteName].zip"), Single(findings, "AppPayloadExternalRule", ErrorLevel.Warning).Message);
            Single(findings, "AppPayloadDoesNotExistRule", ErrorLevel.Error);
        }

        [Fact]
        public void CrossComponentRuleWantsAHolderForEachExtensionParameter()
        {
            // The extension declares Port, but no holder in the definition passes it a value.
            List<IErrorInfo> findings = Run(p => p.ResExt.ResourceExtensionParameters.Add(new Parameter { Name = "Port", Type = "Int" }));

            Assert.Equal(Text("ResextParamNotUsedInResdefErr", "Port"), Single(findings, "CrossComponentParameterRule", ErrorLevel.Error).Message);

            // Without any references, SiteName has no holder either.
            findings = Run(p => p.ResDef.ResourceExtensionReferences = null);
            Assert.Equal(Text("ResextParamNotUsedInResdefErr", "SiteName"), Single(findings, "CrossComponentParameterRule", ErrorLevel.Error).Message);

            // A holder counts in any reference, not only in the first.
            findings = Run(p => p.ResDef.ResourceExtensionReferences.Insert(0, new ResourceExtensionReference { Name = "Tools", Publisher = "Contoso", Version = "1.0.0.0" }));
            Assert.DoesNotContain(findings, f => f.RuleName == Text("CrossComponentParameterRule"));
        }

        [Fact]
        public void IconRuleChecksEachIconsSizeAndWarnsOfAMissingOne()
        {
            // A large icon redrawn at 100 pixels gives one dimension error whose recommendation
            // names 120 by 120.
            List<IErrorInfo> findings = Run(p => p.Icon("LargeLogo.png", 100));
            IErrorInfo finding = Single(findings, "IconDimensionRule", ErrorLevel.Error);
            Assert.Equal(Text("IconDimensionMessage", "LargeLogo.png"), finding.Message);
            Assert.Equal(Text("IconDimensionRecommendation", "LargeLogo.png", 120, 120), finding.Recommendation);

            ValidationContext context;
            // A missing icon is only a warning, so the icons group still passes.
            findings = Run(p => File.Delete(Path.Combine(p.ResDefDir, "SmallLogo.png")), out context);
            Assert.Equal(Text("IconMissingMessage", "SmallLogo.png"), Single(findings, "IconMissingRule", ErrorLevel.Warning).Message);
            Assert.Contains(Text("ValidIconsRuleGroup"), context.PassingRuleGroups);
        }

        [Fact]
        public void IdentityFormatRuleChecksNamesPublishersAndVersionsOfDocumentsAndReferences()
        {
            List<IErrorInfo> findings = Run(p =>
            {
                // A space in the name, a three-part version, a space in a reference's publisher
                // and a two-part reference version each give exactly one warning.
                p.ResDef.Name = "Web Server";
                p.ResExt.Version = "1.0.0";
                p.ResDef.ResourceExtensionReferences[0].Publisher = "Con toso";
                p.ResDef.ResourceExtensionReferences[0].Version = "1.0";
            });

            // The name-format rule's name carries the property in quotes, so the same key yields a
            // distinct rule name for each property.
            Assert.Equal(Text("ResDocNameFormatErr", "'Name'", "WebServer.resdef"), Single(findings, "ResDocNameFormatRuleName", ErrorLevel.Warning, "'Name'").Message);
            Assert.Equal(Text("ResDocVersionFormatErr", "WebSite.resext"), Single(findings, "ResDocVersionFormatRuleName", ErrorLevel.Warning).Message);
            Assert.Equal(Text("ResExtReferenceNameFormatErr", "'Publisher'", "WebServer.resdef"), Single(findings, "ResExtReferenceNameFormatRule", ErrorLevel.Warning, "'Publisher'").Message);
            Single(findings, "ResExtReferenceVersionFormatRule", ErrorLevel.Warning, "WebServer.resdef");
            // The document's own publisher is unchanged, so no publisher-format finding is made
            // for it.
            Assert.DoesNotContain(findings, f => f.RuleName == Text("ResDocNameFormatRuleName", "'Publisher'"));
        }

        [Fact]
        public void ReferenceRuleWarnsWhenTheFirstReferenceDoesNotNameTheExtension()
        {
            ValidationContext context;
            // An extension version that differs from the reference's version triggers the
            // reference warning; as a warning, it leaves the group passing.
            List<IErrorInfo> findings = Run(p => p.ResExt.Version = "2.0.0.0", out context);

            Assert.Equal(Text("ReferenceMessage"), Single(findings, "ReferenceRule", ErrorLevel.Warning).Message);
            Assert.Contains(Text("ValidReferenceRuleGroup"), context.PassingRuleGroups);

            // The reference's own alias may differ from the extension's name.
            findings = Run(p => p.ResDef.ResourceExtensionReferences[0].ReferenceName = "Site");
            Assert.DoesNotContain(findings, f => f.RuleName == Text("ReferenceRule"));
        }

        [Fact]
        public void ResDefParameterRuleFindsUnusedAndUndeclaredParameters()
        {
            ValidationContext context;
            List<IErrorInfo> findings = Run(
                p =>
                {
                    // Unused is declared but never referenced, while [Param.Undeclared] is
                    // referenced but never declared.
                    p.ResDef.ResourceParameters.Add(new Parameter { Name = "Unused", Type = "String" });
                    p.ResDef.IntrinsicSettings.OperatingSystemProfile.ComputerNamePattern = "[Param.VMRoleComputerName]-[Param.Undeclared]";
                },
                out context);

            var messages = findings.Where(f => f.RuleName == Text("ParameterRule") && f.ErrorLevel == ErrorLevel.Error).Select(f => f.Message);
            // The order is asserted too: the unused parameter comes before the undeclared one.
            Assert.Equal(new[] { Text("UnusedParameterErr", "Unused", "WebServer.resdef"), Text("NonDefinedParameterUsedErr", "Undeclared", "WebServer.resdef") }, messages);
            Assert.DoesNotContain(Text("ValidResDefParameterRuleGroup"), context.PassingRuleGroups);
        }

        [Fact]
        public void ResDefParameterRuleWantsEachKeySettingToBeOneVMRoleParameter()
        {
            List<IErrorInfo> findings = Run(p =>
            {
                // The computer name becomes a literal, the size parameter loses its VMRole prefix,
                // and the time zone uses two references, which makes three key-setting faults.
                p.ResDef.ResourceParameters.RemoveAll(param => param.Name == "VMRoleComputerName");
                p.ResDef.ResourceParameters.Single(param => param.Name == "VMRoleVMSize").Name = "Size";
                p.ResDef.IntrinsicSettings.HardwareProfile.VMSize = "[Param.Size]";
                p.ResDef.IntrinsicSettings.OperatingSystemProfile.ComputerNamePattern = "web###";
                p.ResDef.IntrinsicSettings.OperatingSystemProfile.TimeZone = "[Param.VMRoleTimeZone] [Param.VMRoleTimeZone]";
            });

            // Level and message are joined so that both, and their order, are checked in one
            // comparison.
            var parameterFindings = findings.Where(f => f.RuleName == Text("ParameterRule")).Select(f => f.ErrorLevel + " " + f.Message);
            // The missing prefix and the unparameterized property are warnings; a second reference
            // in one key setting is an error.
            Assert.Equal(
                new[]
                {
                    "Warning " + Text("VMRolePrefixNotUsedErr", "VMSize", "Size"),
                    "Warning " + Text("PropertyNotParameterizedErr", "ComputerNamePattern"),
                    "Error " + Text("MoreThanTwoParametersErr", "TimeZone"),
                },
                parameterFindings);
        }

        /// <summary>
        /// Each malformed time zone is one syntax error; the argument is the text the message
        /// quotes, which is empty for [] and [Param.], and the whole unclosed text when the closing
        /// bracket is missing.
        /// </summary>
        [Theory]
        [InlineData("[]", "EmptyParameterDeclarationErr", "")]
        [InlineData("[TimeZone]", "ParameterStartSyntaxErr", "TimeZone")]
        [InlineData("[Param.1Zone]", "ParameterFormatErr", "1Zone")]
        [InlineData("[Param.]", "ParameterEmptyErr", "")]
        [InlineData("[Param.VMRoleTimeZone", "ParameterEndDelimNotFoundErr", "[Param.VMRoleTimeZone")]
        public void ParameterSyntaxErrorIsTheOnlyFindingOfTheParameterRules(string timeZone, string messageKey, string argument)
        {
            // TimeZone no longer uses VMRoleTimeZone, yet Single still finds only one
            // parameter-rule finding, so a syntax error stops the unused-parameter check.
            List<IErrorInfo> findings = Run(p => p.ResDef.IntrinsicSettings.OperatingSystemProfile.TimeZone = timeZone);

            Assert.Equal(Text(messageKey, argument), Single(findings, "ParameterRule", ErrorLevel.Error).Message);
        }

        [Fact]
        public void DoubledBracketEscapesAndIsNoParameter()
        {
            ValidationContext context;
            // [[ is an escaped bracket, so [[UTC] is literal text and only [Param.VMRoleTimeZone]
            // counts, leaving one reference in the key setting.
            List<IErrorInfo> findings = Run(p => p.ResDef.IntrinsicSettings.OperatingSystemProfile.TimeZone = "[[UTC] [Param.VMRoleTimeZone]", out context);

            Assert.DoesNotContain(findings, f => f.RuleName == Text("ParameterRule"));
            Assert.Contains(Text("ValidResDefParameterRuleGroup"), context.PassingRuleGroups);
        }

        [Fact]
        public void ResExtParameterRuleChecksDeclarationsUseAndTypes()
        {
            // SiteName is replaced by Other in its only use, which gives an unused finding
            // followed by an undeclared one.
            List<IErrorInfo> findings = Run(p => p.ResExt.DataPackage.ExternalPayload[0].RelativePath = "tools/[Param.Other].zip");
            var messages = findings.Where(f => f.RuleName == Text("ParameterRule")).Select(f => f.Message);
            Assert.Equal(new[] { Text("UnusedParameterErr", "SiteName", "WebSite.resext"), Text("NonDefinedParameterUsedErr", "Other", "WebSite.resext") }, messages);

            // The definition passes a String parameter into SiteName, so declaring SiteName as
            // Integer is a type mismatch.
            findings = Run(p => p.ResExt.ResourceExtensionParameters[0].Type = "Integer");
            Assert.Equal(Text("ResExtParamTypeMismatchMessage", "SiteName", "Integer"), Single(findings, "ResExtParamTypeMismatchRule", ErrorLevel.Error).Message);

            // A second holder passes VMRoleImage, which is also a String, so there is no mismatch.
            findings = Run(p => p.ResDef.ResourceExtensionReferences[0].ResourceExtensionParameterHolders.Add(new ResourceExtensionParameterHolder { ParameterName = "SiteName", ParameterValue = "[Param.VMRoleImage]" }));
            Assert.DoesNotContain(findings, f => f.RuleName == Text("ResExtParamTypeMismatchRule"));

            // An empty type makes the declaration malformed, and the parameter rule reports it.
            findings = Run(p => p.ResExt.ResourceExtensionParameters[0].Type = "");
            Assert.Equal(Text("MalformedResExtParamDeclarationErr"), Single(findings, "ParameterRule", ErrorLevel.Error).Message);
        }

        [Fact]
        public void ViewDefFormatRuleHintsAtSectionsOrderNetworkAndRepeatedNames()
        {
            List<IErrorInfo> findings = Run(p =>
            {
                // Showing the network parameter as Text, adding an empty second {{Settings}}
                // section and adding a section that repeats SiteName give the five info hints
                // asserted below.
                p.Category.Parameters.Single(v => v.Name == "VMRoleNetwork").Type = "Text";
                p.ViewDef.Sections.Add(Package.Section("{{Settings}}"));
                p.ViewDef.Sections.Add(Package.Section("{{More}}", Package.ViewParameter("SiteName", "Text")));
            });

            Assert.Equal(Text("SectionRepeatedMessage", "{{Settings}}"), Single(findings, "SectionRepeatedRule", ErrorLevel.Info).Message);
            Single(findings, "ViewDefParamSectionCountRule", ErrorLevel.Info);
            Single(findings, "ViewDefParamRepeatedRule", ErrorLevel.Info);
            Single(findings, "ViewDefParamNetworkRule", ErrorLevel.Info);
            Single(findings, "ViewDefParamOrderingRule", ErrorLevel.Info);

            string[] order = { "endpoint", "instancecount", "vmsize", "storageaccount", "network" };
            // Giving the first five parameters the five ordered types in sequence satisfies both
            // the ordering hint and the network hint.
            findings = Run(p => { for (int i = 0; i < order.Length; i++) p.Category.Parameters[i].Type = order[i]; });
            Assert.DoesNotContain(findings, f => f.RuleName == Text("ViewDefParamOrderingRule") || f.RuleName == Text("ViewDefParamNetworkRule"));

            // An empty parameter list is a warning.
            findings = Run(p => p.ViewDef.Sections[0].Categories[0].Parameters.Clear());
            Single(findings, "ViewDefParamCountRule", ErrorLevel.Warning);

            findings = Run(p => p.ViewDef.Sections.Clear());
            string orderText = string.Join(", ", order);
            // With no sections at all, the warning lists the recommended types joined by ", ".
            Assert.Equal(Text("ViewDefParamSectionsMissingMessage", orderText), Single(findings, "ViewDefParamSectionsMissingRule", ErrorLevel.Warning).Message);
        }

        [Fact]
        public void ViewDefLocalizationRuleWantsEveryKeyInEveryLocaleAndWarnsOfPlainTexts()
        {
            List<IErrorInfo> findings = Run(p =>
            {
                // Removing Label from de-DE is an error naming the {{Label}} key and that locale;
                // a Description without braces is a not-localized warning.
                p.Locales["de-DE"].Remove("Label");
                p.ViewDef.Description = "A web server";
            });

            IErrorInfo missing = Single(findings, "PropertyMissingInLocaleRuleName", ErrorLevel.Error);
            Assert.Equal(Text("PropertyMissingInLocaleErr", "{{Label}}", "de-DE"), missing.Message);
            Assert.Equal(Text("PropertyNotLocalizedErr", "Description", "A web server"), Single(findings, "PropertyNotLocalizedRule", ErrorLevel.Warning, "Description").Message);

            // A package with no view definition, or one without sections, categories or
            // parameters, still passes this rule.
            foreach (Action<Package> change in new Action<Package>[] { p => p.ViewDef = null, p => p.ViewDef.Sections = null, p => p.ViewDef.Sections[0].Categories = null, p => p.Category.Parameters = null })
            {
                ValidationContext context;
                // Each change runs in its own package, and only the group result is checked.
                Run(change, out context);
                Assert.Contains(Text("ValidViewDefLocalizationRuleGroup"), context.PassingRuleGroups);
            }
        }

        /// <summary>
        /// Each case prepares one locale fault. The argument is both the folder created first and
        /// the value the message quotes, so the invalid-locale case needs nothing beyond creating
        /// the notalocale folder.
        /// </summary>
        [Theory]
        [InlineData("no default language", "DefaultLocaleNotSpecifiedRuleName", "DefaultLocaleNotSpecifiedErr", "")]
        [InlineData("default language without resources", "ViewDefLocalizationRule", "DefaultLocaleResourceNotExistErr", "fr-FR")]
        [InlineData("invalid locale folder", "InvalidCultureRuleName", "InvalidCultureErr", "notalocale")]
        [InlineData("two resources files", "ExtraneousResourcesFileRule", "ExtraneousResourcesFileErr", "en-US")]
        [InlineData("malformed resources file", "MalformedResourcesFileRuleName", "MalformedResourcesFileErr", "fr-FR")]
        public void ViewDefLocalizationRuleReportsBadLocalesAndResourcesFiles(string fault, string ruleKey, string messageKey, string argument)
        {
            ValidationContext context;
            List<IErrorInfo> findings = Run(
                p =>
                {
                    // For an empty argument this is the definition folder, which already exists.
                    Directory.CreateDirectory(Path.Combine(p.ResDefDir, argument));
                    switch (fault)
                    {
                        case "no default language": p.ViewDef.DefaultLanguageCode = null; break;
                        // fr-FR becomes the default, but Locales has no fr-FR entry, so Write
                        // creates no resources file for it.
                        case "default language without resources": p.ViewDef.DefaultLanguageCode = argument; break;
                        case "two resources files": File.WriteAllText(Path.Combine(p.ResDefDir, argument, "Extra.resources"), "{}"); break;
                        // fr-FR is not in Locales, so Write leaves this truncated JSON in place.
                        case "malformed resources file": File.WriteAllText(Path.Combine(p.ResDefDir, argument, "WebServer.resources"), "[1, 2"); break;
                    }
                },
                out context);

            Assert.Equal(Text(messageKey, argument), Single(findings, ruleKey, ErrorLevel.Error).Message);
            // In every case the localization group fails.
            Assert.DoesNotContain(Text("ValidViewDefLocalizationRuleGroup"), context.PassingRuleGroups);
        }

        [Fact]
        public void ViewDefParameterRuleMatchesViewParametersToResourceParameters()
        {
            List<IErrorInfo> findings = Run(p =>
            {
                // SiteName, a String resource parameter, is shown as Number; VMRoleTimeZone loses
                // its view parameter; Extra gets a view parameter with no resource parameter; and
                // the last view parameter has neither a name nor a type.
                p.Category.Parameters.Single(v => v.Name == "SiteName").Type = "Number";
                p.Category.Parameters.RemoveAll(v => v.Name == "VMRoleTimeZone");
                p.Category.Parameters.Add(Package.ViewParameter("Extra", "Text"));
                p.Category.Parameters.Add(new ViewDefParameter { Label = "{{Extra}}", Description = "{{ExtraHelp}}" });
            });

            Assert.Equal(Text("ResDefParamTypeMismatchMessage", "SiteName", "String", "Number"), Single(findings, "ResDefParamTypeMismatchRule", ErrorLevel.Error).Message);
            Assert.Equal(Text("ResDefParamMissingMessage", "Extra"), Single(findings, "ResDefParamMissingRule", ErrorLevel.Error).Message);
            Assert.Equal(Text("ViewDefParamMissingMessage", "VMRoleTimeZone"), Single(findings, "ViewDefParamMissingRule", ErrorLevel.Error).Message);
            var incomplete = findings.Where(f => f.RuleName == Text("ViewDefParamRule")).Select(f => f.Message);
            // The incomplete parameter is reported once for each missing property, Name before
            // Type.
            Assert.Equal(new[] { Text("ViewDefParamMessage", "Name"), Text("ViewDefParamMessage", "Type") }, incomplete);
        }
    }
}
