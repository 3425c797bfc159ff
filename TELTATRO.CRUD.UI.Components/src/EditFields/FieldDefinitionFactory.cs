/*
 * Turns a field specification string, a column name optionally followed by parenthesised key=value
 * options, into a field definition for that column. Create splits the string into a name and an
 * option string and looks the name up in the given column definitions. It then parses the options
 * and asks the injected input type provider to reconcile the requested type with the column's data
 * type. The resolved type picks a number, currency, rich text, text area or plain text definition.
 * Any failure inside Create is rethrown as an ArgumentException that carries the original
 * exception.
 */
using TELTATRO.CRUD.Core.Columns;
using System.Globalization;
using System.Text.RegularExpressions;
using TELTATRO.Common.OtherExtensions;

namespace TELTATRO.CRUD.UI.Components.EditFields;

public class FieldDefinitionFactory : IFieldDefinitionFactory
{
    private const string EscapedOpenParenthesis = "\\(";
    private readonly IHTMLInputTypeProvider _inputTypeProvider;

    public FieldDefinitionFactory(IHTMLInputTypeProvider inputTypeProvider)
    {
        _inputTypeProvider = inputTypeProvider;
    }

    public FieldDefinition Create(string visibleField, IColumnDefinition[] columnDefinitions)
    {
        try
        {
            // These are the defaults used when the specification has no options or leaves a key
            // out; pattern starts as an empty string rather than null.
            decimal? min = null;
            decimal? max = null;
            decimal? step = null;
            var pattern = "";
            string? regexvalidationmessage = null;
            var isReadonly = false;
            string? placeholderText = null;
            string? displayNameText = null;

            string[] splits;
            
            // For checking if value visibleField contains '=' then use [A-Za-z0-9?:/\[\].]\w*|= else
            // Matches all alphanumeric characters, periods, forward slashes, square brackets, '=' character and '_' not inside square brackets
            // split string with commas and which are not inside square brackets and parentheses stored in list
            // ex: result : [DL(Roles,dn=Name,v=GUID)]=[DL(Roles,dn=Name,v=GUID)],[DLCSV(Roles,dn=Name,v=GUID)]

            if (visibleField.Contains("[DL(") || visibleField.Contains("[DL_CSV("))
            {
                // If regex pattern for below comment element is not included in matches then '=' will not be included in matches
                Match[] bracketStartMatches = visibleField.Contains("=")
                    ? Regex.Matches(visibleField, @"[A-Za-z0-9 /\[\]\=\.\(\)\\-_]+(?=\([^)]*\))|\b[A-Za-z0-9\-\=\. ]+\b|=", RegexOptions.Compiled).ToArray()
                    : Regex.Matches(visibleField, @"[A-Za-z0-9 /\[\]\=.()_]+\w*", RegexOptions.Compiled).ToArray();

                var optionParts = new List<string>();
                var nameAndOptions = new List<string>();
                // The first regex match becomes the field name, and every later match is joined
                // with '|' into one option string. So whenever at least one match is found, splits
                // ends up with exactly two entries; a single match gives the name plus an empty
                // option string.
                for (int i = 0; i < bracketStartMatches.Length; i++)
                {
                    if (i == 0)
                    {
                        nameAndOptions.Add(bracketStartMatches[i].Value);
                    }
                    else
                    {
                        optionParts.Add(bracketStartMatches[i].Value);
                    }
                }

                nameAndOptions.Add(string.Join("|", optionParts.ToArray()));
                splits = nameAndOptions.ToArray();
            }
            else
            {
                // Without list options, "Price(t=Currency|min=0)" splits on "(" into "Price" and
                // "t=Currency|min=0)", and every ")" is then removed. Backslash-escaped
                // parentheses take the other path, so they survive into values such as regex
                // patterns.
                splits = visibleField.Contains(EscapedOpenParenthesis)
                    ? SplitWithEscapedParentheses(visibleField)
                    : visibleField.Split("(").Select(x => x.Replace(")", "")).ToArray();
            }

            var fieldName = splits[0];
            // Names are compared with exact, case-sensitive equality, and the first column wins if
            // two share a name.
            var columnDefinition = columnDefinitions.FirstOrDefault(x => x.Name == fieldName);

            // This is thrown inside the try, so callers see it as the inner exception of the
            // ArgumentException below.
            if (columnDefinition == null)
            {
                throw new NullReferenceException($"Column not found for name '{fieldName}'. Could not Create() FieldDefinition.  Known columnDefinitions are: {string.Join(',', columnDefinitions.Select(x => x.Name))}");
            }

            // This is the starting type when no options are given: columns whose type display name
            // starts with "TimeSpan" get Time, all others get Text. The option path replaces it.
            DataInputType fieldType = columnDefinition.Type.GetDisplayName().StartsWith("TimeSpan") ? DataInputType.Time : DataInputType.Text;
            // Only a name plus exactly one option string reaches option parsing. A bare name, or a
            // string that splits into three or more parts, skips it.
            if (splits.Length == 2)
            {
                string? type = null;
                var height = 0;

                var keysAndVals = splits[1].Split('|');

                foreach (var kv in keysAndVals)
                {
                    // Splitting at the first '=' only keeps later '=' characters in the value, so
                    // "r=a=b" sets the pattern to "a=b". Unknown keys are ignored, and a known key
                    // without '=' makes split[1] throw, which ends up wrapped by the catch.
                    var split = kv.Split('=', 2);                    

                    switch (split[0])
                    {
                        case "t":
                            type = split[1];
                            continue;
                        case "h":
                            height = int.Parse(split[1]);
                            continue;
                        case "r":
                            pattern = split[1];
                            continue;
                        case "v":
                            regexvalidationmessage = split[1];
                            continue;
                        case "min":
                            // decimal.Parse uses the invariant culture, so min, max and step
                            // always take a dot as the decimal separator.
                            min = decimal.Parse(split[1], CultureInfo.InvariantCulture);
                            continue;
                        case "max":
                            max = decimal.Parse(split[1], CultureInfo.InvariantCulture);
                            continue;
                        case "ro":
                            // Only the exact value "1" makes the field read-only; any other value,
                            // including "true", leaves it editable.
                            isReadonly = split[1] == "1"; 
                            continue;
                        case "step":
                            step = decimal.Parse(split[1], CultureInfo.InvariantCulture);
                            continue;
                        case "ph":
                            placeholderText = split[1]; 
                            continue;
                        case "dn":
                            displayNameText = split[1]; 
                            continue;

                    }
                }

                // Overwrites the starting type with whatever the provider allows for the requested
                // "t" value and the column's type.
                EnsureFieldTypeIsValid(fieldName, columnDefinition, type, out fieldType);

                // Text or multi-email with a positive height becomes a text area. With height 0 it
                // falls through to the column-kind check and the plain text field below.
                if (fieldType == DataInputType.Text || fieldType == DataInputType.MultiEmail)
                {
                    if (height > 0)
                    {
                        return new TextAreaFieldDefinition(fieldName, fieldType, 3, columnDefinition.MaxLengthAtDataSource, isReadonly, placeholderText, displayNameText, height);
                    }
                }
                else if (fieldType == DataInputType.Number)
                {
                    return new NumberFieldDefinition(fieldName, min, max, step, isReadonly, placeholderText, displayNameText);
                }
                else if (fieldType == DataInputType.Currency)
                {
                    return new CurrencyFieldDefinition(fieldName, min, max, step, isReadonly, placeholderText, displayNameText);
                }
                else if (fieldType == DataInputType.Wysiwyg)
                {
                    return new WysiwygFieldDefinition(fieldName, isReadonly, placeholderText, displayNameText);
                }
            }
            else if (columnDefinition.Type.IsNumber())
            {
                // A bare name on a numeric column yields a number field with no limits.
                return new NumberFieldDefinition(fieldName);
            }

            // Text-area columns always get three rows. The input type is narrowed to MultiEmail or
            // Text, so a Time starting type becomes Text here.
            switch (columnDefinition)
            {
                case TextAreaColumnDefinition:
                    var inputType = fieldType == DataInputType.MultiEmail ? DataInputType.MultiEmail : DataInputType.Text;
                    return new TextAreaFieldDefinition(fieldName, inputType, 3, columnDefinition.MaxLengthAtDataSource, isReadonly, placeholderText, displayNameText);
            }
            
            // Without a "v" option the message is built from the name and pattern; for example,
            // field Code with pattern ^\d+$ gives "Code not matches pattern ^\d+$".
            regexvalidationmessage = string.IsNullOrWhiteSpace(regexvalidationmessage) ? $"{fieldName} not matches pattern {pattern}" : regexvalidationmessage;
            // For text fields, min and max act as length bounds. Convert.ToInt32 rounds a decimal
            // to the nearest integer with ties to even, so min=2.5 gives 2, and a value beyond the
            // int range throws and is wrapped.
            return new TextFieldDefinition(fieldName, fieldType, min == null ? null : Convert.ToInt32(min), max == null ? null : Convert.ToInt32(max), pattern, regexvalidationmessage, isReadonly, placeholderText, displayNameText);

        }
        catch (Exception ex)
        {
            // Every failure, including a missing column or a bad number, reaches callers as this
            // ArgumentException with the original as its inner exception.
            throw new ArgumentException(
                $"The value '{visibleField}' is not valid for field {nameof(visibleField)}. Please validate input.  Inner exception message is: {ex.Message}",
                nameof(visibleField), ex);
        }
    }

    private static string[] SplitWithEscapedParentheses(string visibleField)
    {
        // Splits only at "(" not preceded by a backslash, strips one trailing unescaped ")", then
        // unescapes both parentheses. For example, "Code(r=^\(\d+\)$)" becomes "Code" and
        // "r=^(\d+)$".
        return Regex
            .Split(visibleField, @"(?<!\\)\(")                                
            .Select(x => x.EndsWith(')') && !x.EndsWith(@"\)") ? x[..^1] : x)
            .Select(x => x.Replace(EscapedOpenParenthesis, "(").Replace(@"\)", ")")).ToArray();
    }

    /// <summary>
    /// Checks its inputs, then maps the "t" text to a DataInputType ignoring case. If the text does
    /// not parse, including null, the enum's default value is passed on and the provider makes the
    /// final choice.
    /// </summary>
    private void EnsureFieldTypeIsValid(string fieldName, IColumnDefinition columnDefinition, string? dataInputType, out DataInputType fieldType)
    {
        if (columnDefinition == null)
            throw new NullReferenceException($"EnsureFieldTypeIsValid() {nameof(columnDefinition)} was NULL for fieldName '{fieldName}', dataInputType '{dataInputType}'");

        if (_inputTypeProvider == null)
            throw new NullReferenceException($"EnsureFieldTypeIsValid() _inputTypeProvider was NULL");

        Enum.TryParse(dataInputType, true, out DataInputType requestedInputType);
        fieldType = _inputTypeProvider.GetValidHTMLInputType(
            fieldName, requestedInputType, columnDefinition.Type);
    }

    /// <summary>
    /// Builds a definition straight from a column with no specification. Numeric types get an
    /// unbounded number field and everything else a plain text field, with no TimeSpan or text-area
    /// handling.
    /// </summary>
    public FieldDefinition Create(IColumnDefinition columnDefinition)
    {
        if (columnDefinition.Type.IsNumber())
        {
            return new NumberFieldDefinition(columnDefinition.Name);
        }

        return new TextFieldDefinition(columnDefinition.Name, DataInputType.Text);
    }
}
