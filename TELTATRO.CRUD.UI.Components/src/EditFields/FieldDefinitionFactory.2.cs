/*
 * Turns a column spec string such as "Price(t=currency|min=0|step=0.5)" into a typed
 * FieldDefinition. The spec is split into a column name and a '|'-separated argument list, and the
 * name is looked up among the given column definitions. The input type provider checks the
 * requested type against the column's CLR type. The arguments then choose and fill a text, text
 * area, number, currency or WYSIWYG definition. Any failure is rethrown as an ArgumentException
 * that carries the spec.
 */
using TELTATRO.CRUD.Core.Columns;
using TELTATRO.Common.Logging;
using TELTATRO.Common.OtherExtensions;
using System.Globalization;
using System.Text.RegularExpressions;

namespace TELTATRO.CRUD.UI.Components.EditFields;

public class FieldDefinitionFactory : IFieldDefinitionFactory
{
    private readonly IHTMLInputTypeProvider _inputTypeProvider;

    public FieldDefinitionFactory(IHTMLInputTypeProvider inputTypeProvider) =>
        _inputTypeProvider = inputTypeProvider;

    public FieldDefinition Create(string visibleField, IColumnDefinition[] columnDefinitions)
    {
        FieldDefinition? result = null;

        try
        {
            string[] captures;
            decimal? min = null, max = null;
            string regexStr = string.Empty, errMessage = null;
            bool isReadonly = false;
            string? placeholderText = null, displayNameText = null;


            // Specs with a [DL( or [DL_CSV( list are tokenized by regex instead of split on '('.
            // The first match becomes the column name, and all later matches are joined with '|'
            // into one argument string.
            if (visibleField.Contains("[DL(") || visibleField.Contains("[DL_CSV("))
            {

                Match[] matches = visibleField.Contains('=') ? [.. Regex.Matches(visibleField, @"[A-Za-z0-9 /\[\]\=\.\(\)\\-_]+(?=\([^)]*\))|\b[A-Za-z0-9\-\=\. ]+\b|=", RegexOptions.Compiled).Cast<Match>()] : [.. Regex.Matches(visibleField, @"[A-Za-z0-9 /\[\]\=.()_]+\w*", RegexOptions.Compiled).Cast<Match>()];

                var umList = new List<string>();
                var rm = new List<string>();

                for (int i = 0; i < matches.Length; i++)
                {
                    if (i == 0)
                    {
                        umList.Add(matches[i].Value);
                    }
                    else
                    {
                        rm.Add(matches[i].Value);
                    }
                }

                // The joined string is always added, even when empty, so captures has exactly two
                // entries on this path.
                umList.Add(string.Join("|", rm.ToArray()));

                //1st value is the column name, 2nd value all arguments

                captures = umList.ToArray();
            }
            else
            {
                // On the plain path, "Age(min=0|max=120)" gives ["Age", "min=0|max=120"]. A spec
                // without '(' gives a single entry and so no arguments.
                captures = visibleField.Split("(").Select(x => x.Replace(")", string.Empty)).ToArray();
            }

            DataInputType defFType;
            var fieldName = captures[0];

            // Exact, case-sensitive name match. The thrown message lists the known names and is
            // wrapped by the catch below.
            var columnDefinition = columnDefinitions.FirstOrDefault(x => x.Name == fieldName)
                                ?? throw new NullReferenceException($"Column not found for name '{fieldName}'. Could not Create() FieldDefinition.  Known columnDefinitions are: " + string.Join(',', columnDefinitions.Select(x => x.Name)));

            // This default survives only when there is no argument list; with arguments,
            // EnsureFieldTypeIsValid replaces it.
            defFType = columnDefinition.Type.GetDisplayName().StartsWith("TimeSpan") ? DataInputType.Time : DataInputType.Text;

            if (captures.Length == 2)
            {
                string defaultFieldType = null;
                int evalRowsCount = 0;

                //analyze arguments
                decimal? step = null;

                var ms = captures[1].Split('|');
                foreach (var m in ms)
                {
                    // Each argument splits on its first '=' only, so a value such as a regex may
                    // itself contain '='. Unknown keys are ignored, and a known key without '='
                    // throws on ps[1].
                    var ps = m.Split('=', 2);
                    switch (ps[0])
                    {
                        case "t":
                            defaultFieldType = ps[1];
                            break;

                        case "h":
                            evalRowsCount = int.Parse(ps[1]);
                            break;

                        case "r":
                            regexStr = ps[1];
                            break;

                        case "v":
                            errMessage = ps[1];
                            break;

                        case "min":
                            // min, max and step parse under the current culture, and a bad number
                            // surfaces as an ArgumentException.
                            min = decimal.Parse(ps[1], CultureInfo.InvariantCulture);
                            break;

                        case "max":
                            max = decimal.Parse(ps[1], CultureInfo.InvariantCulture);
                            break;

                        case "ro":
                            isReadonly = ps[1] == "1";
                            break;

                        case "step":
                            step = decimal.Parse(ps[1], CultureInfo.InvariantCulture);
                            break;

                        case "ph":
                            placeholderText = ps[1];
                            break;


                        case "dn":
                            displayNameText = ps[1];
                            break;
                    }
                }

                EnsureFieldTypeIsValid(fieldName, columnDefinition, defaultFieldType, out defFType);

                // For a string column, a text field with h above zero becomes a text area with 3
                // rows and h as its Height; "Notes(h=200)" gives Height 200.
                if (defFType == DataInputType.Text && evalRowsCount > 0)
                {
                    result = new TextAreaFieldDefinition(fieldName, DataInputType.Text, 3, columnDefinition.MaxLengthAtDataSource, isReadonly, placeholderText, displayNameText, evalRowsCount);
                }
                else if (defFType == DataInputType.Number)
                {
                    result = new NumberFieldDefinition(fieldName, min, max, step, isReadonly, placeholderText, displayNameText);
                }
                else if (defFType == DataInputType.Currency)
                {
                    result = new CurrencyFieldDefinition(fieldName, min, max, step, isReadonly, placeholderText, displayNameText);
                }
                else if (defFType == DataInputType.Wysiwyg)
                {
                    result = new WysiwygFieldDefinition(fieldName, isReadonly, placeholderText, displayNameText);
                }
            }
            else if (columnDefinition.Type.IsNumber())
            {
                result = new NumberFieldDefinition(fieldName); // type="number" & No min and/or max validation
            }

            // Result is still null when the checked type has no dedicated class above, such as
            // Email, Tel or Url, or when a non-numeric column had no arguments.
            if (result is null)
            {
                if (columnDefinition is TextAreaColumnDefinition)
                {
                    result = new TextAreaFieldDefinition(fieldName, DataInputType.Text, 3, columnDefinition.MaxLengthAtDataSource, isReadonly, placeholderText, displayNameText, 0);
                }
                else
                {
                    // Without a v value, the message is the field name plus the pattern, e.g. "Zip
                    // not matches pattern \d{5}".
                    errMessage = string.IsNullOrWhiteSpace(errMessage) ? fieldName + " not matches pattern " + regexStr : errMessage;

                    // For text-like fields, min and max become int length limits rather than value
                    // bounds.
                    result = new TextFieldDefinition(
                                            fieldName,
                                            defFType,
                                            min == null ? null : Convert.ToInt32(min),
                                            max == null ? null : Convert.ToInt32(max),
                                            regexStr, errMessage,
                                            isReadonly, placeholderText, displayNameText);
                }
            }
        }
        catch (Exception ex)
        {
            throw new ArgumentException(
                $"The value '{visibleField}' is not valid for field {nameof(visibleField)}. Please validate input.  Inner exception message is: {ex.Message}",
                nameof(visibleField), ex);
        }
        return result;
    }

    /// <summary>
    /// A t value that is missing or is not a DataInputType name leaves the enum at its default
    /// value. The provider then checks that value like any other choice and decides the final type.
    /// </summary>
    private void EnsureFieldTypeIsValid(string fieldName, IColumnDefinition? columnDefinition, string? dataInputType, out DataInputType fieldType)
    {
        if (columnDefinition == null)
        {
            throw new NullReferenceException($"EnsureFieldTypeIsValid() {nameof(columnDefinition)} was NULL for fieldName '{fieldName}', dataInputType '{dataInputType}'");
        }
        if (_inputTypeProvider == null)
        {
            throw new NullReferenceException($"EnsureFieldTypeIsValid() _inputTypeProvider was NULL");
        }
        _ = Enum.TryParse(dataInputType, true, out DataInputType selectedFieldType);  // case insensitive

        fieldType = _inputTypeProvider.GetValidHTMLInputType(fieldName, selectedFieldType, columnDefinition.Type);
    }

    /// <summary>
    /// Builds a definition straight from a column without a spec. Numeric columns get an unbounded
    /// number field, and every other column, including text area and TimeSpan columns, gets a plain
    /// text field.
    /// </summary>
    public FieldDefinition Create(IColumnDefinition columnDefinition)
    {
        var fieldName = columnDefinition.Name;
        FieldDefinition result;

        if (columnDefinition.Type.IsNumber())
        {
            result = new NumberFieldDefinition(fieldName);
        }
        else
        {
            result = new TextFieldDefinition(fieldName, DataInputType.Text);
        }

        return result;
    }
}
