/*
 * Models a view definition as sections that hold categories, which in turn hold parameters with a
 * display type, a label, a description and validation messages. Label-like texts in the form
 * "{{Key}}" are expected to be found in every locale's resources file.
 */
namespace Microsoft.VMRoleCertificationModel.Models
{
    using System.Collections.Generic;

    /// <summary>
    /// The kinds of view parameter. Names are matched without regard to case; the lower-case ones
    /// name the recommended order of parameters.
    /// </summary>
    public enum ViewDefParameterType
    {
        endpoint,
        instancecount,
        vmsize,
        storageaccount,
        network,
        Checkbox,
        Text,
        Number,
        Dropdown
    }

    public class ViewDefinition
    {
        public string DefaultLanguageCode { get; set; }

        public string Label { get; set; }

        public string Description { get; set; }

        public List<ViewDefSection> Sections { get; set; }
    }

    public class ViewDefSection
    {
        public string Title { get; set; }

        public List<ViewDefCategory> Categories { get; set; }
    }

    public class ViewDefCategory
    {
        public string CategoryName { get; set; }

        public List<ViewDefParameter> Parameters { get; set; }
    }

    public class ViewDefParameter
    {
        /// <summary>
        /// The tests expect a parameter with no Name or no Type to be reported once for each
        /// property that is missing.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Matched to a ViewDefParameterType name; the tests expect it to agree with the resource
        /// parameter's type, so a String parameter shown as Number is a mismatch.
        /// </summary>
        public string Type { get; set; }

        public string Label { get; set; }

        public string Description { get; set; }

        public ViewDefParameterValidation Validation { get; set; }
    }

    public class ViewDefParameterValidation
    {
        public ViewDefValidationMessages Messages { get; set; }
    }

    public class ViewDefValidationMessages
    {
        public string Required { get; set; }

        public string Length { get; set; }

        public string Range { get; set; }

        public string RegEx { get; set; }
    }
}
