/*
 * A location record whose identity is its Guid alone: Equals, GetHashCode and the == and !=
 * operators all compare only ID, so two instances with the same ID but different names count as
 * equal. The ID is left out of JSON, and the name serves as the friendly ID and the text form.
 */
using Newtonsoft.Json;
using TELTATRO.Data.Core;

namespace TELTATRO.CRUD.InfrastructureForTests.Model
{
  public class Location : PersistableEntity, IEquatable<Location>
  {
    /// <summary>
    /// ID is excluded from serialization.
    /// </summary>
    [JsonIgnore]
    public new Guid ID
    {
      get => _id;
      set => _id = value;
    }

    public string LocationName { get; set; }

    protected override Func<string> FriendlyIDFunc => () => this.LocationName;

    /// <summary>
    /// True only when the notification mode is ByLocation; any other mode gives false.
    /// </summary>
    public bool IsAutomatedVendorOrdersEnabled => VendorOrderNotificationMode == VendorOrderNotificationModes.ByLocation;


    public string TimeZone { get; set; }

    public VendorOrderNotificationModes VendorOrderNotificationMode { get; set; }

    #region Constructor

    public Location()
    {
    }

    public Location(Guid id, string name)
    {
      this.ID = id;
      this.LocationName = name;
    }

    public override string ToString()
    {
      // A location with a null name prints its Guid instead.
      return this.LocationName ?? this.ID.ToString();
    }

    #endregion

    #region Equality

    public bool Equals(Location other)
    {
      if (other is null)
        return false;

      if (ReferenceEquals(this, other))
        return true;

      return ID == other?.ID;
    }

    public override bool Equals(object obj)
    {
      if (obj is null)
        return false;

      if (ReferenceEquals(this, obj))
        return true;

      // An exact type match is required, so a derived type never equals a plain Location with the
      // same ID.
      if (obj.GetType() != this.GetType())
        return false;

      return Equals((Location)obj);
    }

    public override int GetHashCode()
    {
      return ID.GetHashCode();
    }

    public static bool operator ==(Location left, Location right)
    {
      // Two nulls are equal; a null left side against a non-null right side is not.
      if (left is null)
        return right is null;

      return left.Equals(right);
    }

    public static bool operator !=(Location left, Location right)
    {
      return !(left == right);
    }

    #endregion
  }
}
