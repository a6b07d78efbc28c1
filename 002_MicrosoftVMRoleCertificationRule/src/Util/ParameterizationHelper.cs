/*
 * Finds and checks [Param.Name] placeholders in strings and counts how often each name is used
 * across a JSON document. ParseForParametersAndValidateSyntax scans one string left to right,
 * treats [[ as an escaped bracket and stops at the first syntax fault;
 * ValidateAndGetParameterNames wraps it to return just the names. The GetParameterUsageCount
 * overloads serialize a resource definition or extension to JSON and parse it back into generic
 * dictionaries and arrays. GetParameterCount walks that tree recursively, passing each string to
 * the parser and tallying names, and it skips a string's tally once the shared error list holds
 * any Error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.VMRoleCertificationRules.Util;
using Microsoft.VMRoleCertificationModel.Models;
using Microsoft.VMRoleCertificationModel.Interfaces;
using System.Web.Script.Serialization;
using System.Text.RegularExpressions;

namespace Microsoft.VMRoleCertificationRules.Util
{
    /// <summary>
    /// Result for one placeholder: for [Param.VMName] at the start of a string, ParameterName is
    /// VMName, ParameterBeginIndex is 0 (the position of '['), and ParameterLength is 12, the
    /// length of Param.VMName without the brackets.
    /// </summary>
    public class ParsedParameterDetails
    {
        public string ParameterName;
        public int ParameterBeginIndex;
        public int ParameterLength;
    }

    public class ParameterizationHelper
    {
        /// <summary>
        /// Required prefix inside the brackets, compared ordinally and so case-sensitively.
        /// </summary>
        public static string PARAMETER_SYNTAX = "Param.";
        /// <summary>
        /// Computed once during type initialization from the prefix above, 6 for Param.
        /// </summary>
        public static readonly int PARAMETER_SYNTAX_LENGTH = PARAMETER_SYNTAX.Length;
        private const char PARAMETER_DELIMITER_BEGIN = '[';
        private const char PARAMETER_DELIMITER_END = ']';
        /// <summary>
        /// A name is one ASCII letter followed by any ASCII letters or digits: VM1 matches, 1VM and
        /// VM_1 do not.
        /// </summary>
        private const string PARAMETER_NAME_PATTERN = "^[a-zA-Z][a-zA-Z0-9]*$";

        private static readonly Regex ParameterRegEx = new Regex(PARAMETER_NAME_PATTERN);

        /// <summary>
        /// State machine over one string. Outside a parameter only '[' matters and a stray ']' is
        /// ignored; inside one, characters accumulate until ']' closes it. Either result collection
        /// may be null, in which case that result is not recorded. Parsing stops at the first
        /// error, so each call adds at most one error.
        /// </summary>
        private static void ParseForParametersAndValidateSyntax(string inputString, ICollection<ParsedParameterDetails> parsedParams, ICollection<int> escapedDelimiterLocations, ICollection<IErrorInfo> validationErrors)
        {
            // Null or empty input has no parameters and adds no error.
            if (string.IsNullOrEmpty(inputString))
            {
                return;
            }

            StringBuilder paramNameStringBuilder = new StringBuilder();
            bool isInsideParam = false;
            int paramStartLocation = 0;

            for (int parseIndex = 0; parseIndex < inputString.Length; parseIndex++)
            {
                if (!isInsideParam)
                {
                    if (inputString[parseIndex] == PARAMETER_DELIMITER_BEGIN)
                    {
                        isInsideParam = true;
                        paramStartLocation = parseIndex;
                        // A fresh builder per placeholder, so text from an earlier name doesn't
                        // carry over.
                        paramNameStringBuilder = new StringBuilder();
                    }
                }
                //
                // We are inside a parameter now (WE HAVE NOT ENCOUNTERED A COMPLETE PARAMETER YET)
                //
                else
                {
                    //[[ represents doubly escaped '[' , escape them twice
                    if ((parseIndex == paramStartLocation + 1) && (inputString[parseIndex] == PARAMETER_DELIMITER_BEGIN))
                    {
                        if (escapedDelimiterLocations != null)
                        {
                            escapedDelimiterLocations.Add(paramStartLocation);
                        }
                        isInsideParam = false;
                        continue;
                    }


                    if (inputString[parseIndex] != PARAMETER_DELIMITER_END)
                    {
                        // Any character other than ']' joins the name, including spaces.
                        paramNameStringBuilder.Append(inputString[parseIndex]);
                    }
                    else
                    {
                        // Reset before validating so that, on success, scanning resumes outside a
                        // parameter.
                        isInsideParam = false;
                        //
                        // Validate parameterized for proper syntax
                        //
                        string parameterString = paramNameStringBuilder.ToString();

                        //[] (empty parameter declaration) is not supported
                        if (string.IsNullOrEmpty(parameterString))
                        {
                            var error = new Error
                                        {
                                            ErrorLevel = ErrorLevel.Error,
                                            Message= LocalizationUtil.GetString("EmptyParameterDeclarationErr"),
                                            Recommendation= LocalizationUtil.GetString("EmptyParameterDeclarationReco"),
                                            RuleName = LocalizationUtil.GetString("ParameterRule")
                                        };
                            validationErrors.Add(error);

                            //
                            // Cannot continue validating within this resource.json file, we have already encountered syntax problems
                            //
                            return;
                        }

                        // Ordinal comparison, so [param.X] and [ Param.X] both fail here.
                        if (!parameterString.StartsWith(PARAMETER_SYNTAX, System.StringComparison.Ordinal))
                        {
                            var error = new Error
                                        {
                                            ErrorLevel = ErrorLevel.Error,
                                            Message = string.Format(
                                                LocalizationUtil.GetString("ParameterStartSyntaxErr"),
                                                parameterString),
                                            Recommendation = LocalizationUtil.GetString("ParameterStartSyntaxMesg"),
                                            RuleName= LocalizationUtil.GetString("ParameterRule")
                                        };
                            validationErrors.Add(error);

                            //
                            // Cannot continue validating within this resource.json file, we have already encountered syntax problems
                            //
                            return;
                            
                        }

                        // Removes the prefix: Param.VMName -> VMName. Param. alone leaves an empty
                        // string, which the regex rejects and the branch below reports as an empty
                        // name.
                        string paramName = parameterString.Substring(PARAMETER_SYNTAX_LENGTH);

                        //Param names can not be empty or be non-letter strings
                        //Definition: variable name is a string consisting of letters{a-zA-Z} and 
                        //	numerals{0-9} and must start with a letter
                        //Regex Description:^(Letter)(Letter/Number)*  
                        if (!(ParameterRegEx.IsMatch(paramName)))
                        {
                            Error error;
                            if(string.IsNullOrEmpty(paramName))
                            {
                                error = new Error
                                        {
                                            ErrorLevel = ErrorLevel.Error,
                                            Message = string.Format(LocalizationUtil.GetString("ParameterEmptyErr"), paramName),
                                            Recommendation = string.Format(LocalizationUtil.GetString("ParameterEmptyReco"), paramName),
                                            RuleName = LocalizationUtil.GetString("ParameterRule")
                                        };    
                            }
                            else
                            {
                                error = new Error
                                        {
                                            ErrorLevel = ErrorLevel.Error,
                                            Message = string.Format(LocalizationUtil.GetString("ParameterFormatErr"), paramName),
                                            Recommendation =
                                                string.Format(LocalizationUtil.GetString("ParameterFormatReco"),paramName),
                                            RuleName = LocalizationUtil.GetString("ParameterRule")
                                        };                                
                            }
                           
                            validationErrors.Add(error);

                            //
                            // Cannot continue validating within this resource.json file, we have already encountered syntax problems
                            //
                            return;
                            
                        }

                        //
                        // We were succesfully able to extract a complete parameter. Lets record this fact
                        //
                        if (parsedParams != null)
                        {
                            parsedParams.Add(
                                new ParsedParameterDetails
                                {
                                    ParameterName = paramName,
                                    ParameterBeginIndex = paramStartLocation,
                                    ParameterLength = parameterString.Length
                                });
                        }
                    }
                }
            }

            //
            // We arent exiting with a status of reading a complete parameter inside
            //
            if (isInsideParam)
            {
                var error = new Error
                            {
                                ErrorLevel = ErrorLevel.Error,
                                Message = string.Format(LocalizationUtil.GetString("ParameterEndDelimNotFoundErr"), inputString),
                                Recommendation = string.Format(LocalizationUtil.GetString("ParameterEndDelimNotFoundReco"), inputString),
                                RuleName = LocalizationUtil.GetString("ParameterRule")
                            };
                validationErrors.Add(error);

                //
                // Cannot continue validating within this resource.json file, we have already encountered syntax problems
                //
                return;
            }
        }

        /// <summary>
        /// Passes null for escape positions because only names are needed. Names come out in order
        /// of appearance with duplicates kept, so [Param.A][Param.A] yields [A, A]; after a syntax
        /// error the list holds only the names parsed before it.
        /// </summary>
        public static void ValidateAndGetParameterNames(string inputString, out List<string> paramNames, ICollection<IErrorInfo> validationErrors)
        {
            List<ParsedParameterDetails> parsedParams = new List<ParsedParameterDetails>();
            ParseForParametersAndValidateSyntax(inputString, parsedParams, null, validationErrors);

            paramNames = parsedParams.Select(parsedParam => parsedParam.ParameterName).ToList();
        }

        /// <summary>
        /// Recursive walk over the output of JavaScriptSerializer.DeserializeObject, where JSON
        /// objects become Dictionary&lt;string, object&gt; and arrays become object[]. The checks
        /// use exact types, so any other collection type falls to the string branch and is ignored;
        /// numbers, booleans and nulls are skipped too.
        /// </summary>
        private static void GetParameterCount(object element, Dictionary<string, long> parameterCount, ICollection<IErrorInfo> validationErrors)
        {
            if (element == null)
            {
                return;
            }

            if (element.GetType() == typeof(Dictionary<string, object>))
            {
                //Recurse for each pair
                Dictionary<string, object> keyValuePairs = (Dictionary<string, object>)element;
                foreach (KeyValuePair<string, object> entry in keyValuePairs)
                {
                    GetParameterCount(entry.Value, parameterCount, validationErrors);
                }
            }
            //If it is an array, recurse for each element
            else if (element.GetType() == typeof(object[]))
            {
                object[] array = (object[])element;
                foreach (object item in array)
                {
                    GetParameterCount(item, parameterCount, validationErrors);
                }
            }
            //Base case (else), if it is a string, process
            //if the item is a string, check if it is a parameter
            else
            {
                //Ignore non-string elements
                string inputString = element as string;
                if (inputString == null)
                {
                    return;
                }

                List<string> paramNames;
                ValidateAndGetParameterNames(inputString, out paramNames, validationErrors);
                // Tests the whole error list, not just this string's result, so an Error already
                // present from any earlier check also stops the tally here; names from an invalid
                // string are never counted.
                if (validationErrors.Any(err => err.ErrorLevel == ErrorLevel.Error))
                {
                    return;
                }
                                    
                //
                // Loop through and collect all parameters used in this resource.json
                //
                foreach (var paramName in paramNames)
                {
                    if (parameterCount.ContainsKey(paramName))
                    {
                        parameterCount[paramName]++;
                    }
                    else
                    {
                        parameterCount[paramName] = 1;
                    }
                }
            }
        }

        public static Dictionary<string, long> GetParameterUsageCount(
            string jsonInput, ICollection<IErrorInfo> validationErrors)
        {
            Dictionary<string, long> countUsedParameters = new Dictionary<string, long>();

            JavaScriptSerializer jss = new JavaScriptSerializer();
            // A JSON root that is an array or scalar rather than an object becomes null here and
            // leaves the count empty.
            Dictionary<string, object> resDefJsonRepresentation = jss.DeserializeObject(jsonInput) as Dictionary<string, object>;
            if (resDefJsonRepresentation != null)
            {
                // Keys are never scanned at any level, only values.
                foreach (KeyValuePair<string, object> entry in resDefJsonRepresentation)
                {
                    GetParameterCount(entry.Value, countUsedParameters, validationErrors);
                }
            }
            return countUsedParameters;
        }
        
        public static Dictionary<string, long> GetParameterUsageCount(
            ResourceDefinition resourceDefinition, ICollection<IErrorInfo> validationErrors)
        {
            JavaScriptSerializer jss = new JavaScriptSerializer();
            // The JSON round trip turns the typed model into dictionaries, arrays and strings, so
            // the same recursive walk reaches every serialized string property.
            string jsonInput = jss.Serialize(resourceDefinition);

            return GetParameterUsageCount(jsonInput, validationErrors);
        }
        public static Dictionary<string, long> GetParameterUsageCount(
            VMRoleResourceExtensionDefinition resourceExtension, ICollection<IErrorInfo> validationErrors)
        {
            JavaScriptSerializer jss = new JavaScriptSerializer();
            // Same round trip as the ResourceDefinition overload.
            string jsonInput = jss.Serialize(resourceExtension);

            return GetParameterUsageCount(jsonInput, validationErrors);
        }


    }
}
