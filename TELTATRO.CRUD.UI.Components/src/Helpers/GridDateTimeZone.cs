/*
 * Formats a UTC DateTime in a named IANA zone using NodaTime's TZDB data. When the zone ID is
 * blank or unknown, the value is formatted unchanged in UTC.
 */
using System;
using NodaTime;

namespace TELTATRO.CRUD.UI.Components.Helpers;
public static class GridDateTimeZone
{
  /// <summary>
  /// The DateTime's clock reading is taken as UTC whatever its Kind. The offset in the result is
  /// the zone's offset at that instant.
  /// </summary>
  public static DateTimeOffset ConvertFromUtc(DateTime utcValue, DateTimeZone zone) =>
    DateTimeZone.Utc.AtLeniently(LocalDateTime.FromDateTime(utcValue)).WithZone(zone).ToDateTimeOffset();

    public static string Format(DateTime utcValue, string ianaTimeZoneID, string format)
    {
        var zone = string.IsNullOrWhiteSpace(ianaTimeZoneID) ? null : DateTimeZoneProviders.Tzdb.GetZoneOrNull(ianaTimeZoneID);
        if (zone is not null)
        {
            var zonedDateTime = ConvertFromUtc(utcValue, zone);
            return zonedDateTime.ToString(format);
        }

        // This fallback also covers IDs that TZDB does not know, because GetZoneOrNull returns
        // null for them instead of throwing.
        return utcValue.ToString(format);
    }
}
