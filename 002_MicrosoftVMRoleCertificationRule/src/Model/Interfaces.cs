namespace Microsoft.VMRoleCertificationModel.Interfaces
{
    using System.Collections.Generic;
    using Microsoft.VMRoleCertificationModel.Models;

    /// <summary>
    /// A rule over a gallery item.
    /// </summary>
    public interface IInspector
    {
        IEnumerable<IErrorInfo> ValidateGalleryItem(ValidationContext context);

        bool RunValidation(ValidationContext context);
    }

    /// <summary>
    /// One finding of a rule.
    /// </summary>
    public interface IErrorInfo
    {
        ErrorLevel ErrorLevel { get; }

        string Message { get; }

        string Recommendation { get; }

        string RuleName { get; }
    }
}
