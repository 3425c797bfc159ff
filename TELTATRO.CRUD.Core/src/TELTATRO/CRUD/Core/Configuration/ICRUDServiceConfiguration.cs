using SimpleInjector;

namespace TELTATRO.CRUD.Core.Configuration
{
    /// <summary>
    /// Holds settings for exposing the service endpoints.
    /// </summary>
    public class ICRUDServiceConfiguration
    {
        /// <summary>
        /// Gets or sets the API base url where the endpoints will be exposed.
        /// </summary>
        public string APIEndpointBaseURL { get; set; }
    }
}
