/*
 * Splits a free-form list of e-mail addresses into trimmed tokens, one per address, in input
 * order. Commas and semicolons outside angle brackets and quotes always end a token. Whitespace
 * ends a token only when no quoted display name or '<' follows before the next comma or semicolon,
 * so text of the form Display Name <address> stays one token.
 */
namespace TELTATRO.CRUD.UI.Components.Helpers;

public static class MultiEmailParser
{
    public static string[] SplitIntoTokens(string input)
    {
        // Null or empty input yields an empty array, never null.
        if (string.IsNullOrEmpty(input))
        {
            return [];
        }

        var tokens = new List<string>();
        var currentToken = new System.Text.StringBuilder();
        var inQuotes = false;
        var inAngleBrackets = false;
        var completedBracket = false;

        // Emits the trimmed buffer only when it is non-empty, so doubled separators or stray
        // spaces never produce empty tokens, and resets completedBracket for the next token.
        void Flush()
        {
            var token = currentToken.ToString().Trim();

            if (token.Length > 0)
            {
                tokens.Add(token);
            }

            currentToken.Clear();
            completedBracket = false;
        }

        for (var i = 0; i < input.Length; i++)
        {
            var currentChar = input[i];

            // Inside quotes every character, including commas, semicolons and angle brackets, is
            // copied verbatim until the closing quote.
            if (inQuotes)
            {
                currentToken.Append(currentChar);

                if (currentChar == '"')
                {
                    inQuotes = false;
                }
                continue;
            }

            if (currentChar == '"')
            {
                inQuotes = true;
                currentToken.Append(currentChar);
            }
            else if (currentChar == '<')
            {
                inAngleBrackets = true;
                currentToken.Append(currentChar);
            }
            else if (currentChar == '>')
            {
                // Marks that the angle-bracketed address has closed, so the next whitespace ends
                // the token instead of extending a display name.
                inAngleBrackets = false;
                completedBracket = true;
                currentToken.Append(currentChar);
            }
            else if (!inAngleBrackets && (currentChar == ',' || currentChar == ';'))
            {
                Flush();
            }
            else if (!inAngleBrackets && char.IsWhiteSpace(currentChar))
            {
                // Whitespace before any token text is dropped. For Support Team <address>, at the
                // space after Support the rest of the run holds '<' before any separator, so one
                // space is kept; after '>' completedBracket is set and the next space flushes. Two
                // bare addresses separated by a space find no '"' or '<' ahead, so they become two
                // tokens.
                if (currentToken.Length > 0)
                {
                    if (!completedBracket && RestOfRunContainsDisplayNameStart(input, i + 1))
                    {
                        currentToken.Append(' ');
                    }
                    else
                    {
                        Flush();
                    }
                }
            }
            else
            {
                currentToken.Append(currentChar);
            }
        }

        // Emits the last token, which has no separator after it.
        Flush();

        return [.. tokens];
    }

    /// <summary>
    /// Scans from startIndex to the next comma or semicolon and reports whether a quote or '&lt;'
    /// comes first; reaching the end of the input returns false.
    /// </summary>
    private static bool RestOfRunContainsDisplayNameStart(string input, int startIndex)
    {
        for (var i = startIndex; i < input.Length; i++)
        {
            var currentChar = input[i];

            if (currentChar == '"' || currentChar == '<')
            {
                return true;
            }

            if (currentChar == ',' || currentChar == ';')
            {
                return false;
            }
        }

        return false;
    }
}
