using System.ComponentModel.DataAnnotations;

namespace TELTATRO.CRUD.DataAccess.MAUI.Configuration;

public class CRUDDataAccessConfiguration
{
    [Required]
    [Url]
    public string WriteServiceBaseURL { get; set; } = null!;

    [Required]
    [Url]
    public string QueryServiceBaseURL { get; set; } = null!;
    
    public string? APIKey { get; set; } = null!;
    /// <summary>
    /// Optional configuration for the timeout duration for HTTP calls, defaults to 5 minutes.
    /// </summary>
    public TimeSpan OperationTimeout { get; set; }
}
