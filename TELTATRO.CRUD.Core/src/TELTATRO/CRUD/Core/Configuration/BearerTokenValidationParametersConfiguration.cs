/*
 * Holds two optional bearer-token settings, each null when not supplied.
 */
namespace TELTATRO.CRUD.Core.Configuration;

internal sealed class BearerTokenValidationParametersConfiguration
{
    public bool? ValidateIssuer { get; set; }
    public string? IssuerSymmetricSigningKey { get; set; }
}
