/*
 * Strings that are valid URIs pass through unchanged; anything else is treated as base64 PNG data.
 */
using TELTATRO.Common.OtherExtensions;

namespace TELTATRO.CRUD.UI.Components.Helpers;

internal static class ImageHelper
{
   public static string ConvertToImageSource(string imageContent)
   {
      if (imageContent.IsValidUri())
      {
         return imageContent;
      }

      return $"data:image/png;base64,{imageContent}";
   }
}
