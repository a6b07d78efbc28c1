/*
 * Runs the certification rules from the command line. It loads a validation context from one or
 * two extracted package folders, then finds every concrete IInspector class in its own assembly by
 * reflection and runs each one that accepts the context. It prints every finding and every passing
 * rule group, and exits with 1 if any finding is an error. The tests call LoadContext and RunRules
 * directly, taking the same path as Main.
 */
namespace Microsoft.VMRoleCertificationRules
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Web.Script.Serialization;
    using Microsoft.VMRoleCertificationModel.Interfaces;
    using Microsoft.VMRoleCertificationModel.Models;

    /// <summary>
    /// Runs every rule over a gallery package's extracted folders and prints what they find.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1 || args.Length > 2)
            {
                Console.Error.WriteLine("usage: Microsoft.VMRoleCertificationRules.exe <resource definition package folder> [<resource extension package folder>]");
                return 2;
            }

            // The second folder is optional; without it, no extension document is read.
            ValidationContext context = LoadContext(args[0], args.Length > 1 ? args[1] : null);
            List<IErrorInfo> findings = RunRules(context);
            foreach (IErrorInfo finding in findings)
            {
                // A null recommendation prints as empty text.
                Console.WriteLine("{0}: {1}: {2} {3}", finding.ErrorLevel, finding.RuleName, finding.Message, finding.Recommendation);
            }

            foreach (string ruleGroup in context.PassingRuleGroups)
            {
                Console.WriteLine("Passed: {0}", ruleGroup);
            }

            // Warnings and info findings alone still give exit code 0.
            return findings.Any(finding => finding.ErrorLevel == ErrorLevel.Error) ? 1 : 0;
        }

        /// <summary>
        /// Reads the .resdef and .viewdef documents of the first folder and the .resext document of
        /// the second, each a JSON object whose keys are the model's property names.
        /// </summary>
        public static ValidationContext LoadContext(string resDefPkgLocation, string resExtPkgLocation)
        {
            var context = new ValidationContext { ExtractedResDefPkgLocation = resDefPkgLocation, ExtractedResExtPkgLocation = resExtPkgLocation };
            string resDefPath = FindDocument(resDefPkgLocation, "*.resdef");
            context.ResourceDefinition = Read<ResourceDefinition>(resDefPath);
            context.ResourceDefinitionDocName = Path.GetFileName(resDefPath);
            // A missing .viewdef leaves ViewDefinition null instead of failing.
            context.ViewDefinition = Read<ViewDefinition>(FindDocument(resDefPkgLocation, "*.viewdef"));
            if (resExtPkgLocation != null)
            {
                string resExtPath = FindDocument(resExtPkgLocation, "*.resext");
                context.ResourceExtensionDefinition = Read<VMRoleResourceExtensionDefinition>(resExtPath);
                context.ResourceExtensionDocName = Path.GetFileName(resExtPath);
            }

            return context;
        }

        /// <summary>
        /// Runs each rule of this assembly whose RunValidation accepts the context.
        /// </summary>
        public static List<IErrorInfo> RunRules(ValidationContext context)
        {
            // Rules are ordered by type name and evaluated one at a time, so each rule's
            // RunValidation runs after all earlier rules have returned their findings, and it can
            // see what they left in the context. Every rule type needs a public parameterless
            // constructor for Activator.CreateInstance.
            return typeof(Program).Assembly.GetTypes()
                .Where(type => typeof(IInspector).IsAssignableFrom(type) && type.IsClass && !type.IsAbstract)
                .OrderBy(type => type.Name)
                .Select(type => (IInspector)Activator.CreateInstance(type))
                .Where(rule => rule.RunValidation(context))
                .SelectMany(rule => rule.ValidateGalleryItem(context).ToList())
                .ToList();
        }

        private static string FindDocument(string folder, string pattern)
        {
            // Returns null when no file matches; more than one match throws
            // InvalidOperationException.
            return Directory.GetFiles(folder, pattern).SingleOrDefault();
        }

        private static T Read<T>(string path) where T : class
        {
            // JavaScriptSerializer matches JSON keys to property names; a null path gives null
            // rather than an exception.
            return path == null ? null : new JavaScriptSerializer().Deserialize<T>(File.ReadAllText(path));
        }
    }
}
