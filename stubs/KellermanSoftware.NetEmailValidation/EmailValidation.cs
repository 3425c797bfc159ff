// Stand-in for KellermanSoftware.NetEmailValidation (not served), written from 006's caller
// (Validators/BasicEmailValidator.cs). Its licence check stays in force: no licence can be had here
// and none is made, so it takes no user name and key as valid, and ValidEmail answers not valid,
// saying that the email validation is not licensed. It connects to nothing.
namespace KellermanSoftware.NetEmailValidation;

/// <summary>The checks ValidEmail can run.</summary>
public enum ValidationOptions
{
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
    private readonly string _userName;
    private readonly string _licenseKey;

    /// <summary>Holds the user name and key it is given; the stand-in takes none of them as a valid licence.</summary>
    public EmailValidation(string userName, string licenseKey)
    {
        _userName = userName;
        _licenseKey = licenseKey;
    }

    /// <summary>The checks that need no connection (no DNS, MX or SMTP look-up).</summary>
    public List<ValidationOptions> NoConnectOptions => new() { ValidationOptions.SyntaxCheck };

    /// <summary>Without a valid licence no check runs, so the email is not valid.</summary>
    public Result ValidEmail(string email, List<ValidationOptions> options) =>
        new() { IsValid = false, UserMessage = "The email validation is not licensed, so the email address could not be checked." };
}
