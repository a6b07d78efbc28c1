/*
 * Checks that the extracted resource-definition package folder holds three icons with fixed file
 * names at fixed square sizes. For each expected icon it builds a path under the extracted package
 * location. A missing file adds a warning. A present file is loaded so its width and height can be
 * compared, and a mismatch adds an error. If the location is empty or is not an existing
 * directory, no icon is checked and no message is added. RunValidation lets the rule run whenever
 * a resource definition is present.
 */
namespace Microsoft.VMRoleCertificationRules.Rules
{
    using Microsoft.VMRoleCertificationModel.Interfaces;
    using Microsoft.VMRoleCertificationModel.Models;
    using Microsoft.VMRoleCertificationRules.Util;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Globalization;
    using System.IO;

    /// <summary>
    /// This rule validates that the definition package has proper icons
    /// </summary>
    public class IconRule : IInspector
    {
        #region IInspector members

        /// <summary>
        /// Runs the tests on the resource definition xml
        /// </summary>
        /// <param name="context">Validation context object</param>
        /// <returns>List of errors and warnings</returns>
        public IEnumerable<IErrorInfo> ValidateGalleryItem(ValidationContext context)
        {
            List<IErrorInfo> errors = new List<IErrorInfo>();
            // Expected icons, each given as width, height and file name, checked in list order.
            List<IconFile> iconFiles = new List<IconFile>();

            // Icon file names are hardcoded here as there is non resdef.xml reference within resdef.xml
            iconFiles.Add(new IconFile(30, 30, "SmallLogo.png"));
            iconFiles.Add(new IconFile(60, 60, "MediumLogo.png"));
            iconFiles.Add(new IconFile(120, 120, "LargeLogo.png"));

            // When the package was not extracted, the whole check is skipped, so the rule group is
            // still recorded as passing below.
            if (!string.IsNullOrEmpty(context.ExtractedResDefPkgLocation) && Directory.Exists(context.ExtractedResDefPkgLocation))
            {
                foreach (IconFile iconFile in iconFiles)
                {
                    string iconFilePath = Path.Combine(context.ExtractedResDefPkgLocation, iconFile.IconFileName); 
                    // A missing file is only a warning, while a file with the wrong size is an
                    // error.
                    if (File.Exists(iconFilePath))
                    {  
                        // Disposing the Image releases the file, which Image.FromFile keeps open
                        // until then. A file that is not a readable image makes FromFile throw,
                        // and nothing here catches that.
                        using (Image img = Image.FromFile(iconFilePath))
                        {
                            int iconWidth = img.Width;
                            int iconHeight = img.Height;

                            // Both sides must match exactly. For example, a 60x60 SmallLogo.png
                            // fails against the expected 30x30, and the recommendation reports the
                            // expected 30 and 30.
                            if (iconHeight != iconFile.Height || iconWidth != iconFile.Width)
                            {
                                errors.Add(
                                    new Error()
                                    {
                                        Message = string.Format(
                                            CultureInfo.InvariantCulture,
                                            LocalizationUtil.GetString("IconDimensionMessage"),
                                            iconFile.IconFileName),
                                        Recommendation = string.Format(
                                            CultureInfo.InvariantCulture,
                                            LocalizationUtil.GetString("IconDimensionRecommendation"),
                                            iconFile.IconFileName,
                                            iconFile.Width,
                                            iconFile.Height),
                                        ErrorLevel = ErrorLevel.Error,
                                        RuleName = LocalizationUtil.GetString("IconDimensionRule")
                                    });
                            }
                        }
                    }
                    else
                    {
                        // Warning level, so a missing icon on its own does not stop the rule group
                        // from being recorded as passing.
                        errors.Add(
                            new Error()
                            {
                                Message = string.Format(
                                    CultureInfo.InvariantCulture,
                                    LocalizationUtil.GetString("IconMissingMessage"),
                                    iconFile.IconFileName),
                                Recommendation = string.Format(
                                    CultureInfo.InvariantCulture,
                                    LocalizationUtil.GetString("IconMissingRecommendation"),
                                    iconFile.IconFileName),
                                ErrorLevel = ErrorLevel.Warning,
                                RuleName = LocalizationUtil.GetString("IconMissingRule")
                            });
                    }
                }
            }

            // The group passes when no entry is Error-level, so warnings for missing icons are
            // allowed.
            RuleHelper.AddPassingRuleGroupMessage(context, errors, LocalizationUtil.GetString("ValidIconsRuleGroup"));

            return errors;
        }

        /// <summary>
        /// Decides whether this validation has to be done 
        /// </summary>
        /// <param name="context">validation context</param>
        /// <returns>whether the rule has to run on given gallery item</returns>
        public bool RunValidation(ValidationContext context)
        {
            if (context.ResourceDefinition != null)
            {
                return true;
            }

            return false;
        }

        #endregion


        /// <summary>
        /// Holds the expected dimensions and file name of one icon. It is used only by the fixed
        /// list built in ValidateGalleryItem.
        /// </summary>
        private class IconFile
        {
            internal IconFile(int width, int height, string iconFileName)
            {
                this.Width = width;
                this.Height = height;
                this.IconFileName = iconFileName;
            }

            internal int Width { get; set; }
            internal int Height { get; set; }
            internal string IconFileName { get; set; }
        }
    }
}
