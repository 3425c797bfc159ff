/*
 * Settings for the write and query service base addresses, the request timeout and the API access
 * key.
 */
namespace TELTATRO.CRUD.UI.DataAccess.Infrastructure;

public class CRUDComponentsOptions
{
    public string WriteServiceBaseUrl { get; set; }
    public string QueryServiceBaseUrl { get; set; }
    public TimeSpan OperationTimeout { get; set; }
    public string APIAccessKey { get; set; }
}
