namespace TELTATRO.CRUD.Auth.Configuration
{
    /// <summary>Settings of the CRUD clients' authentication; in debug mode the clients log every response.</summary>
    public interface ICRUDAuthConfiguration
    {
        bool DebugMode { get; }
    }

    public class CRUDAuthConfiguration : ICRUDAuthConfiguration
    {
        public bool DebugMode { get; set; }
    }
}
