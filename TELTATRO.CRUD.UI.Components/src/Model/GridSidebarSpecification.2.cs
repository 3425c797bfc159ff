/*
 * Holds an HTML template for a grid sidebar and, for each row, renders it as raw markup with every
 * "{id}" replaced by the row id's HTML-encoded text.
 */
using System.Net;
using Microsoft.AspNetCore.Components;

namespace TELTATRO.CRUD.UI.Components.Model;

public class GridSidebarSpecification
{
    public GridSidebarSpecification(string htmlToRender)
    {
        _htmlToRender = htmlToRender;
    }

    public string? CommandButtonText { get; set; }
    public string? CommandButtonIconCss { get; set; }

    private readonly string _htmlToRender;

    public RenderFragment GenerateSidebarRenderFragment(object? id)
    {
        return builder =>
        {
            // A null id converts to an empty string, so "{id}" is removed.
            builder.AddMarkupContent(0, _htmlToRender.Replace("{id}", WebUtility.HtmlEncode(Convert.ToString(id))!));
        };
    }
}
