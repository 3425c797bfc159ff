using System.Globalization;
using Newtonsoft.Json;

namespace TELTATRO.CRUD.Core.Globalization;

public static class CultureSetter
{
    /// <summary>
    /// Sets the process-wide defaults for new threads and the calling thread's culture, so both
    /// existing and future threads parse and format alike.
    /// </summary>
    private static void SetCurrentCulture(string cultureName)
    {
        var ci = new CultureInfo(cultureName);

        // This sets the globalization values.
        CultureInfo.DefaultThreadCurrentCulture = ci;
        CultureInfo.DefaultThreadCurrentUICulture = ci;

        // These can be used as needed for the current thread.
        System.Threading.Thread.CurrentThread.CurrentCulture = ci;
        System.Threading.Thread.CurrentThread.CurrentUICulture = ci;
        
        
        // Configure default settings for all new instances of JsonSerializer
        //https://learn.microsoft.com/en-us/dotnet/api/newtonsoft.json.jsonconvert.defaultsettings
        JsonConvert.DefaultSettings = () =>    new JsonSerializerSettings   { Culture = ci    };

        
        
    }
    
    
    public static void ApplyEnUsCulture()
    {
        SetCurrentCulture("en-US");
    }
}
