namespace Microsoft.VMRoleCertificationRules.Rules
{
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.VMRoleCertificationModel.Interfaces;
    using Microsoft.VMRoleCertificationModel.Models;

    /// <summary>
    /// This class provides helper methods to other rule classes
    /// </summary>
    internal class RuleHelper
    {
        /// <summary>
        /// This method would add a category name to passing rule set if no errors have occured
        /// </summary>
        /// <param name="context">validation context</param>
        /// <param name="errors">Collection of validation errors</param>
        /// <param name="ruleGroup">Name of the rule group</param>
        public static void AddPassingRuleGroupMessage(ValidationContext context, IEnumerable<IErrorInfo> errors, string ruleGroup)
        {
            // Only Error-level entries block the pass; warnings, such as a missing icon, still let
            // the group pass.
            if (!errors.Any(validationError => validationError.ErrorLevel == ErrorLevel.Error))
            {
                // PassingRuleGroups receives no duplicate check, so running a rule twice adds its
                // group twice.
                context.PassingRuleGroups.Add(ruleGroup);
            }
        }
    }
}
