// Stand-in for the maker's TELTATRO.Data.Core (PersistableEntity and PersistableEntityMinimal),
// which is not available. Written from how the callers in this repo use them (007 Compliance,
// 001 table creators, 002 Model/Location); only the members they use.
using Newtonsoft.Json;

namespace TELTATRO.Data.Core
{
    /// <summary>
    /// An entity stored under a Guid ID, kept in the protected field _id. ID is left out of JSON,
    /// as 002's Location documents ("ID is excluded from serialization"); a [JsonIgnore] on a
    /// derived class's `new ID` alone would not do that, because Newtonsoft then falls back to the
    /// base property.
    /// </summary>
    public abstract class PersistableEntityMinimal
    {
        protected Guid _id;

        [JsonIgnore]
        public Guid ID
        {
            get => _id;
            set => _id = value;
        }
    }

    /// <summary>
    /// A persistable entity with a FriendlyID, a readable name for the record. FriendlyID is
    /// computed on each read by FriendlyIDFunc, which derived types override (e.g. to return a
    /// name column); by default it is the ID as text.
    /// </summary>
    public abstract class PersistableEntity : PersistableEntityMinimal
    {
        public string FriendlyID => FriendlyIDFunc?.Invoke();

        protected virtual Func<string> FriendlyIDFunc => () => _id.ToString();
    }
}
