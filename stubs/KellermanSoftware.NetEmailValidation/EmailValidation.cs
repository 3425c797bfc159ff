// Stand-in for KellermanSoftware.NetEmailValidation (not served), written from 006's caller
// (Validators/BasicEmailValidator.cs): a format check only; it connects to nothing.
using System.Net.Mail;

namespace KellermanSoftware.NetEmailValidation;

/// <summary>The checks ValidEmail can run. The stand-in has only the format check.</summary>
public enum ValidationOptions
{
    /// <summary>The address is a bare address (no display name) with a local part and a dotted domain.</summary>
    SyntaxCheck
}

/// <summary>The outcome of one check: IsValid, and a message for the user ("" when valid).</summary>
public class Result
{
    public bool IsValid { get; set; }
    public string UserMessage { get; set; } = "";
}

public class EmailValidation
{
    /// <summary>
    /// The stand-in checks no licence: the user name and key are neither stored nor checked, and no
    /// key is made.
    /// </summary>
    public EmailValidation(string userName, string licenseKey)
    {
    }

    /// <summary>The checks that need no connection (no DNS, MX or SMTP look-up).</summary>
    public List<ValidationOptions> NoConnectOptions => new() { ValidationOptions.SyntaxCheck };

    /// <summary>Runs the asked-for checks on email; with no checks asked for, it is valid.</summary>
    public Result ValidEmail(string email, List<ValidationOptions> options)
    {
        if (options != null && options.Contains(ValidationOptions.SyntaxCheck))
        {
            var problem = FindFormatProblem(email);
            if (problem != null)
            {
                return new Result { IsValid = false, UserMessage = $"'{email}' is not a valid email address: {problem}." };
            }
        }
        return new Result { IsValid = true };
    }

    private static string? FindFormatProblem(string? email)
    {
        if (string.IsNullOrWhiteSpace(email))
        {
            return "it is empty";
        }
        if (!MailAddress.TryCreate(email, out var address) || address.Address != email.Trim() || !string.IsNullOrEmpty(address.DisplayName))
        {
            return "it is not in the form name@domain";
        }
        var at = address.Address.LastIndexOf('@');
        var local = address.Address[..at];
        var domain = address.Address[(at + 1)..];
        if (local.Length == 0)
        {
            return "the part before @ is empty";
        }
        if (domain.Any(char.IsWhiteSpace) || domain.StartsWith('[')
            || domain.Split('.') is not { Length: >= 2 } labels || labels.Any(l => l.Length == 0 || l.StartsWith('-') || l.EndsWith('-')))
        {
            return "the domain must be a name with a dot, such as example.com";
        }
        return null;
    }
}
