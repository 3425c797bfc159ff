using KellermanSoftware.NetEmailValidation;

namespace TELTATRO.CRUD.UI.Components.Validators;

public class BasicEmailValidator : IEmailValidator
{
    private readonly EmailValidation _emailValidation;
    private readonly List<ValidationOptions> _validationOptions;
    
    public BasicEmailValidator()
    {
        // Initialize the NetEmailValidator instance.
        _emailValidation = new EmailValidation( "YOUR-LICENSE-USER" , "YOUR-LICENSE-KEY" );
        
        // For a basic validator, we don't need to check MX records or connect to the domain.  Just do a format check.
        _validationOptions = _emailValidation.NoConnectOptions;
    }
    
    public (bool IsValid, string ValidationMessage) IsValid(string email)
    {
        Result result = _emailValidation.ValidEmail(email, _validationOptions);
        return (result.IsValid, result.UserMessage);
    }
}
