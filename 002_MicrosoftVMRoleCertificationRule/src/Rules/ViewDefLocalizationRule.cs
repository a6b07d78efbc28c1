/*
 * Checks that every localizable text field of a view definition resolves to a key in each locale's
 * resource file. ValidateGalleryItem first validates the default language code. It then maps each
 * locale subfolder of the extracted package to that locale's key/text strings and stores the map
 * in the static resourcesByLocaleMap, which the property inspectors read, so the map must be built
 * before InspectViewDef runs. An Error-level result at the locale or map stage, or a default
 * locale without resources, stops the run before the view definition walk. Values wrapped as
 * {{key}} are checked for spaces and for presence in every locale; any other value yields a
 * warning.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using Microsoft.VMRoleCertificationModel.Interfaces;
using Microsoft.VMRoleCertificationModel.Models;
using Microsoft.VMRoleCertificationRules.Util;

namespace Microsoft.VMRoleCertificationRules.Rules
{
	class ViewDefLocalizationRule: IInspector
	{
		/// <summary>
		/// Returns the errors and warnings found; an Error-level entry at either checkpoint returns
		/// early, and only a run that reaches the end gets the passing group message from
		/// RuleHelper.
		/// </summary>
		public IEnumerable<IErrorInfo> ValidateGalleryItem(ValidationContext context)
		{
			ICollection<IErrorInfo> validationErrors = new List<IErrorInfo>();

			//If no default locale defined, send an error Message
			if (context.ViewDefinition != null && string.IsNullOrEmpty(context.ViewDefinition.DefaultLanguageCode))
			{
				Error error = new Error
				              {
					              ErrorLevel = ErrorLevel.Error,
					              Message = string.Format(LocalizationUtil.GetString("DefaultLocaleNotSpecifiedErr")),
					              Recommendation = string.Format(LocalizationUtil.GetString("DefaultLocaleNotSpecifiedReco")),
					              RuleName = string.Format(LocalizationUtil.GetString("DefaultLocaleNotSpecifiedRuleName"))
				              };
				validationErrors.Add(error);
			}
			else if (context.ViewDefinition != null)
			{
				//Check if default locale itself is valid
				CheckIfValidLocale(context.ViewDefinition.DefaultLanguageCode, validationErrors);
			}

			// Built even without a view definition; it replaces the static map from any earlier
			// call, and errors for invalid folder names, extra resource files or malformed JSON go
			// into this same list.
			resourcesByLocaleMap = GetLocalizedResourcesMap(context.ExtractedResDefPkgLocation, validationErrors);

			//If there are any errors while validating default locale or locales@langage.resource file path, return from here itself.
			if (validationErrors.Any(error => error.ErrorLevel == ErrorLevel.Error))
			{
				return validationErrors;
			}


			//If no default locale resource exist, log an error. We can skip default locale list checks after this, since all checks will fail 
			//in default locale check itself
			if (context.ViewDefinition != null &&
				!IsDefaultLocaleExist(context.ViewDefinition.DefaultLanguageCode))
			{
				var error = new Error
				{
					ErrorLevel = ErrorLevel.Error,
					Message = string.Format(LocalizationUtil.GetString("DefaultLocaleResourceNotExistErr"),
											context.ViewDefinition.DefaultLanguageCode),
					Recommendation = string.Format(LocalizationUtil.GetString("DefaultLocaleResourceNotExistReco"),
												   context.ViewDefinition.DefaultLanguageCode),
					RuleName = string.Format(LocalizationUtil.GetString("ViewDefLocalizationRule"))
				};
				validationErrors.Add(error);
			}

			//Localization rule test for ViewDefinition and localization resource files
			if (validationErrors.Any(err => err.ErrorLevel == ErrorLevel.Error))
			{
				return validationErrors;
			}


			if (context.ViewDefinition != null)
			{
				// Walks label and description, then sections, categories and parameters, checking
				// each value against the map built above.
				InspectViewDef(context.ViewDefinition, validationErrors);
			}

			RuleHelper.AddPassingRuleGroupMessage(context, validationErrors, LocalizationUtil.GetString("ValidViewDefLocalizationRuleGroup"));
			return validationErrors;

		}

		public bool RunValidation(ValidationContext context)
		{
			// Only the presence of a resource definition decides whether this rule runs;
			// ViewDefinition can still be null inside ValidateGalleryItem, which tests it before
			// each use.
			if (context.ResourceDefinition != null)
			{
				return true;
			}
			return false;
		}

		private void InspectViewDef(ViewDefinition viewDef, ICollection<IErrorInfo> validationErrors)
		{
			//
			//Check all localizable fields in ViewDefinition
			//
			//Inspect label
			InspectProperty("Label", viewDef.Label, validationErrors);


			//Inspect description
			InspectProperty("Description", viewDef.Description, validationErrors);


			//Inspect sections
			foreach (ViewDefSection viewDefSection in viewDef.Sections ?? new List<ViewDefSection>())
			{
				InspectViewDefSection(viewDefSection, validationErrors);
			}
		}

		private void InspectViewDefSection(ViewDefSection viewDefSection, ICollection<IErrorInfo> validationErrors)
		{
			//Inspect section title
			InspectProperty("Title", viewDefSection.Title, validationErrors);

			foreach (ViewDefCategory viewDefCategory in viewDefSection.Categories ?? new List<ViewDefCategory>())
			{
				InspectViewDefCategory(viewDefCategory, validationErrors);

			}

		}
		private void InspectViewDefCategory(ViewDefCategory viewDefCategory, ICollection<IErrorInfo> validationErrors)
		{
			//Inspect category name
			InspectProperty("CategoryName", viewDefCategory.CategoryName, validationErrors);

			foreach (ViewDefParameter viewDefParameter in viewDefCategory.Parameters ?? new List<ViewDefParameter>())
			{
				InspectViewDefParameter(viewDefParameter, validationErrors);

			}

		}

		private void InspectViewDefParameter(ViewDefParameter viewDefParameter, ICollection<IErrorInfo> validationErrors)
		{
			//Inspect label
			InspectProperty("Label", viewDefParameter.Label, validationErrors);

			//Inspect description
			InspectProperty("Description", viewDefParameter.Description, validationErrors);

			if (viewDefParameter.Validation != null)
			{
				InspectViewDefParameterValidation(viewDefParameter.Validation, validationErrors);
			}

		}

		private void InspectViewDefParameterValidation(ViewDefParameterValidation parameterValidation, ICollection<IErrorInfo> validationErrors)
		{
			if (parameterValidation.Messages == null)
			{
				return;
			}

			// This would keep the code cleaner
			var messages = parameterValidation.Messages;

			// Unlike labels, empty validation messages are skipped, so an absent message produces
			// neither a warning nor a missing-key error.
			if (!string.IsNullOrEmpty(messages.Required))
			{
				//Inspect required message
				InspectProperty("Required", messages.Required, validationErrors);
			}

			if (!string.IsNullOrEmpty(messages.Length))
			{
				//Inspect length message
				InspectProperty("Length", messages.Length, validationErrors);
			}

			if (!string.IsNullOrEmpty(messages.Range))
			{
				//Inspect range messaeg
				InspectProperty("Range", messages.Range, validationErrors);
			}

			if (!string.IsNullOrEmpty(messages.RegEx))
			{
				//Inspect regex message
				InspectProperty("RegEx", messages.RegEx, validationErrors);
			}

		}




		/// <summary>
		/// Routes one value: a {{key}} value can add a space error plus one error per locale
		/// missing the key, while any other value adds a single Warning, which does not trip the
		/// Error-level checks in ValidateGalleryItem.
		/// </summary>
		private static void InspectProperty(string propertyName, string propertyValue, ICollection<IErrorInfo> validationErrors)
		{

			//
			//If property is localized, all localized strings should be present in the localized strings file as well
			//
			if (ViewDefLocalizationUtil.IsPropertyLocalized(propertyValue))
			{
				//Check if the localized property contains any white spaces
				IErrorInfo error = CheckLocalizedPropertyForSpaces(propertyName, propertyValue);
				if (error != null)
				{
					validationErrors.Add(error);
				}

				// Check if property is localized in all localized strings files
				var localesWithMissingProperty = GetLocalesWithMissingProperties(propertyValue);
				AddMissingLocaleErrors(propertyValue, localesWithMissingProperty, validationErrors);
			}
			else
			{
				//
				//Warn about non-localized strings
				//
				validationErrors.Add(GetPropertyNotLocalizedWarning(propertyName, propertyValue));
			}
		}

		private static IErrorInfo CheckLocalizedPropertyForSpaces(string propertyName, string propertyValue)
		{
			Error error = null;
			// Tests the whole raw value, braces included, so {{My Title}} is rejected; the
			// missing-locale check still runs for the same value afterwards.
			if (propertyValue.Contains(" "))
			{
				error = new Error
				        {
					        ErrorLevel = ErrorLevel.Error,
					        Message = string.Format(LocalizationUtil.GetString("LocalizedPropertyContainsSpaceErr"),
					                                propertyName, propertyValue),
					        Recommendation = string.Format(LocalizationUtil.GetString("LocalizedPropertyContainsSpaceReco")),
					        RuleName =
						        string.Format(
							        LocalizationUtil.GetString("LocalizedPropertyContainsSpaceRuleName")
							)
				        };
			}
			return error;
		}

		/// <summary>
		/// Builds locale name -&gt; (resource key -&gt; text). Each immediate subfolder name must
		/// be a culture name known to CultureInfo, and the first invalid one ends the scan with an
		/// empty map. A folder with no .resources file gets no map entry, which makes
		/// IsDefaultLocaleExist false if that folder is the default.
		/// </summary>
		public static Dictionary<string, Dictionary<string, string>> GetLocalizedResourcesMap(string resdefPkgDir, ICollection<IErrorInfo> validationErrors)
		{
			var localizedResourcesMap = new Dictionary<string, Dictionary<string, string>>();

			var localeFolders = Directory.EnumerateDirectories(resdefPkgDir);

			//
			//Create a dictionary for each language
			//
			foreach (string localeFolder in localeFolders)
			{
				//Get locale string
				var localeDir = new DirectoryInfo(localeFolder);
				string locale = localeDir.Name;

				//Check if this locale is valid. Bail out if locale string is wrong (and report that as an error)
				if (!CheckIfValidLocale(locale, validationErrors))
				{
					// Folders already processed are discarded; the error from CheckIfValidLocale
					// is already in the list, so the caller returns at its first Error check.
					return new Dictionary<string, Dictionary<string, string>>();
				}

				var localizedResFiles = Directory.EnumerateFiles(localeFolder);
				//This should not happen. There should be only one locales@langage.Resources file
				var localizedResfilesFiltered =
					localizedResFiles.Where(file => file.EndsWith(".resources"));
				// Where returns a lazy sequence, so this materializes it once for both the count
				// check and the loop below.
				IList<string> localizedResFileList = localizedResfilesFiltered as IList<string> ?? localizedResfilesFiltered.ToList();
				if (localizedResFileList.Count() > 1)
				{
					var error = new Error
					{
						ErrorLevel = ErrorLevel.Error,
						Message = string.Format(LocalizationUtil.GetString("ExtraneousResourcesFileErr"), locale),
						Recommendation =
							string.Format(
								LocalizationUtil.GetString("ExtraneousResourcesFileReco"), locale),
						RuleName = string.Format(LocalizationUtil.GetString("ExtraneousResourcesFileRule"))
					};
					validationErrors.Add(error);
					// The error added above makes ValidateGalleryItem return at its first Error
					// check, right after storing this result.
					return null;
				}

				foreach (var localeResdefFile in localizedResFileList)
				{
					var locJsonDictionary = new Dictionary<string, string>();
					// At most one file passes the count check and folder names are unique, so each
					// locale key is added at most once below.
					var localizedResStr = File.ReadAllText(localeResdefFile);
					var jss = new JavaScriptSerializer();
					try
					{
						// The file is expected to hold one JSON object of string keys to string
						// values, e.g. {"Title":"Name"}.
						locJsonDictionary = jss.Deserialize<Dictionary<string, string>>(localizedResStr);
					}
					catch (Exception exception)
					{
						// These three exception types turn into a malformed-file error for the
						// locale.
						if (exception is ArgumentNullException ||
							exception is ArgumentException ||
							exception is InvalidOperationException)
						{
							var error = new Error
										{
											ErrorLevel = ErrorLevel.Error,
											Message = string.Format(LocalizationUtil.GetString("MalformedResourcesFileErr"), locale),
											Recommendation = string.Format(LocalizationUtil.GetString("MalformedResourcesFileReco"), locale),
											RuleName = string.Format(LocalizationUtil.GetString("MalformedResourcesFileRuleName"))
										};
							validationErrors.Add(error);
							// Skipping the Add leaves the locale out of the map, and the added
							// error stops ValidateGalleryItem at its first Error check.
							continue;
						}
					}

					localizedResourcesMap.Add(locale, locJsonDictionary);
				}
			}
			return localizedResourcesMap;
		}

		//
		//Return languages not containing this localized property
		//
		private static IEnumerable<string> GetLocalesWithMissingProperties(string property)
		{
			// Strips {{ and }} so the bare key is looked up, e.g. {{Title}} -> Title.
			var localizedProperty = GetLocalizedProperty(property);
			var localesWithMissingProperty = new List<string>();
			// Every locale in the map is checked, default or not; e.g. with en-US and de-DE loaded
			// and Title present only in en-US, the result is [de-DE].
			var localesWithMissingPropFilteredList = resourcesByLocaleMap.Where(localeResources => !localeResources.Value.ContainsKey(localizedProperty));

			//
			//Get list of all languages that do not have this property
			//
			foreach (KeyValuePair<string, Dictionary<string, string>> localeWithMissingProperty in localesWithMissingPropFilteredList)
			{
				localesWithMissingProperty.Add(localeWithMissingProperty.Key);
			}
			return localesWithMissingProperty;
		}
		private static string GetLocalizedProperty(string inputString)
		{
			// Called only after IsPropertyLocalized returned true, so the length is at least 5:
			// {{Title}} has length 9, giving Substring(2, 5) = Title.
			return inputString.Substring(2, inputString.Length - 4);
		}

		private static void AddMissingLocaleErrors(string missingProperty, IEnumerable<string> locales, ICollection<IErrorInfo> validationErrors)
		{
			// One Error per locale lacking the key, with the raw {{key}} value and the locale name
			// filled into the message.
			Error[] errorArray = locales.Select(locale => new Error
																		  {
																			  ErrorLevel = ErrorLevel.Error,
																			  Message = string.Format(
																				LocalizationUtil.GetString(
																					"PropertyMissingInLocaleErr"),
																				missingProperty, locale),
																			  Recommendation = string.Format(LocalizationUtil.GetString("PropertyMissingInLocaleReco"),
																  missingProperty, locale),
																			  RuleName =
																				LocalizationUtil.GetString(
																					"PropertyMissingInLocaleRuleName")
																		  }).ToArray();
			foreach (var error in errorArray)
			{
				validationErrors.Add(error);
			}
		}

		private static IErrorInfo GetPropertyNotLocalizedWarning(string propertyName, string nonLocalizedPropertyValue)
		{
			// Warning level, so these never trigger the early returns that test for
			// ErrorLevel.Error.
			var warningMessage = new Error
			{
				ErrorLevel = ErrorLevel.Warning,
				Message = string.Format(LocalizationUtil.GetString("PropertyNotLocalizedErr"), propertyName, nonLocalizedPropertyValue),
				Recommendation =
					string.Format(
						LocalizationUtil.GetString("PropertyNotLocalizedReco"),
						propertyName, nonLocalizedPropertyValue),
				RuleName = string.Format(LocalizationUtil.GetString("PropertyNotLocalizedRule"), propertyName)
			};
			return warningMessage;
		}
		private static bool IsDefaultLocaleExist(string defaultLocale)
		{
			return resourcesByLocaleMap.ContainsKey(defaultLocale);
		}
		private static bool CheckIfValidLocale(string localeString, ICollection<IErrorInfo> validationErrors)
		{
			bool isValidLocale = true;
			try
			{
				// Only the exception matters and the returned culture is discarded; a name unknown
				// to the runtime's culture data throws CultureNotFoundException.
				CultureInfo.GetCultureInfo(localeString);
			}
			catch (CultureNotFoundException)
			{
				var error = new Error
				{
					ErrorLevel = ErrorLevel.Error,
					Message =
						string.Format(LocalizationUtil.GetString("InvalidCultureErr"), localeString),
					Recommendation = string.Format(LocalizationUtil.GetString("InvalidCultureReco")),
					RuleName = string.Format(LocalizationUtil.GetString("InvalidCultureRuleName"))
				};
				isValidLocale = false;
				validationErrors.Add(error);
			}
			return isValidLocale;

		}

		//
		//Map from language string to locale resources map
		//
		private static Dictionary<string, Dictionary<string, string>> resourcesByLocaleMap;


	}
}
