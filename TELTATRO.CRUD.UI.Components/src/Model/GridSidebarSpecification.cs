/*
 * Holds an HTML template for a grid sidebar, together with the caption and icon of the button that
 * opens it, and turns the template into a RenderFragment for a given entity ID.
 */
namespace TELTATRO.CRUD.UI.Components.Model
{
    using Microsoft.AspNetCore.Components;
    using System;

    public class GridSidebarSpecification
    {
        private readonly string _htmlToRender;

        /// <summary>
        /// Creates a new sidebar instance with the given html to render.
        /// </summary>
        /// <param name="htmlToRender"></param>
        public GridSidebarSpecification(string htmlToRender)
        {
            _htmlToRender = htmlToRender;
        }

        ///<summary>
        ///
        ///<para>Text to display on the button that expands the sidebar/flyout container.</para>
        ///<para>A good example of such a button is the "Manage Notifications" button seen in Connect.</para>
        /// </summary>
        public string? CommandButtonText { get; set; }

        ///<summary>
        ///
        ///<para>A font-awesome icon to display next to the text on the button.</para>
        ///<para>Good examples of icon classes include "fa fa-map-marker" and "fa fa-user"</para>
        /// </summary>
        public string? CommandButtonIconCss { get; set; }

        /// <summary>
        /// Generates a fragment containing the specified markup.
        /// </summary>
        /// <param name="id">Valid ID for the entity to display</param>
        public RenderFragment GenerateSidebarRenderFragment(
            object id)
        {
            // Every "{id}" placeholder is replaced by the HTML-encoded text of id, so 42 gives
            // "42" and a<b gives "a&lt;b". The rest of the template is emitted as markup
            // unchanged, at sequence 0.
            return (builder) => { 
                builder.AddMarkupContent(0, _htmlToRender.Replace("{id}", System.Net.WebUtility.HtmlEncode(System.Convert.ToString(id)))); 
            };
        }

    }
}
