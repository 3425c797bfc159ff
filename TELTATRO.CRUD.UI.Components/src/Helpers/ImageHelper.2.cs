using TELTATRO.Common.OtherExtensions;

namespace TELTATRO.CRUD.UI.Components.Helpers
{
    internal static class ImageHelper
    {
        /// <summary>
        /// If the image content is a url, return that url.  Otherwise this is base64 image data and will return the data source format
        /// </summary>
        /// <param name="imageContent"></param>
        /// <returns></returns>
        public static string ConvertToImageSource(string imageContent)
        {
            if (imageContent.IsValidUri()) return imageContent;

            //process base64 data and return html data source string.
            return "data:image/png;base64," + imageContent;
        }
    }
}
