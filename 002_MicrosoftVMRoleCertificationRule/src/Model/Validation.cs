/*
 * Defines the severity scale, the concrete finding that rules return, and the context every rule
 * reads. The loader fills the context once. The localized names of rule groups that passed are
 * added to PassingRuleGroups, and the start prints them after the findings.
 */
namespace Microsoft.VMRoleCertificationModel.Models
{
    using System.Collections.Generic;
    using Microsoft.VMRoleCertificationModel.Interfaces;

    public enum ErrorLevel
    {
        Error,
        Warning,
        Info
    }

    public class Error : IErrorInfo
    {
        public ErrorLevel ErrorLevel { get; set; }

        public string Message { get; set; }

        public string Recommendation { get; set; }

        public string RuleName { get; set; }
    }

    /// <summary>
    /// The documents of one gallery item, where their packages were extracted, and the rule groups
    /// that passed.
    /// </summary>
    public class ValidationContext
    {
        public ResourceDefinition ResourceDefinition { get; set; }

        public VMRoleResourceExtensionDefinition ResourceExtensionDefinition { get; set; }

        public ViewDefinition ViewDefinition { get; set; }

        public string ExtractedResDefPkgLocation { get; set; }

        /// <summary>
        /// Null when no extension folder was given; ResourceExtensionDefinition and
        /// ResourceExtensionDocName then stay null as well.
        /// </summary>
        public string ExtractedResExtPkgLocation { get; set; }

        public string ResourceDefinitionDocName { get; set; }

        public string ResourceExtensionDocName { get; set; }

        public List<string> PassingRuleGroups { get; } = new List<string>();
    }
}
