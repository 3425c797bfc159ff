/*
 * Edits an image stored as Base64 text. An uploaded file's bytes are encoded into the value, a
 * thumbnail with a remove link is shown while a value is present, and removing the image clears
 * the value. Both paths write CurrentValueAsString, so the base raises ValueChanged only when the
 * text actually changes.
 */
using TELTATRO.CRUD.UI.Components.Helpers;
using TELTATRO.Common.OtherExtensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Inputs;

namespace TELTATRO.CRUD.UI.Components.InputComponents;

public class ImageControl : InputFieldBase<string>
{
    protected void HandleImageUpload(UploadChangeEventArgs eventArgs)
    {
        // Only the first file is used; the uploader below is also set to accept a single file.
        if (eventArgs.Files.Count > 0)
        {
            var file = eventArgs.Files.FirstOrDefault();
            // The whole stream is copied into memory before encoding. The stored text is about a
            // third larger than the file, because every 3 bytes become 4 characters.
            CurrentValueAsString = Convert.ToBase64String(file.Stream.ToArray());
        }
    }

    protected void HandleRemoveImage()
    {
        // An empty string goes through the base setter to default, so the value becomes null and
        // HasImage turns false.
        CurrentValueAsString = String.Empty;
    }

    private string GetImageContent()
    {
        return ImageHelper.ConvertToImageSource(CurrentValueAsString);
    }

    private bool HasImage()
    {
        return !CurrentValueAsString.IsNullOrEmpty();
    }

    protected override bool TryParseValueFromString(string value, out string result)
    {
        // Any non-empty text is taken as it is; nothing here checks that it is valid Base64.
        result = value;
        return true;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "id", this.ID);
        builder.AddAttribute(2, "class", GetInputCssClass());
        builder.AddAttribute(3, "style", "border:none !important");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "row uploader");

        // The thumbnail column exists only when there is an image. The uploader takes col-10
        // beside it or col-12 alone, so the row always adds up to twelve grid columns.
        if (HasImage())
        {
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "col-2");

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "image-area");

            builder.OpenElement(10, "img");
            builder.AddAttribute(11, "src", GetImageContent());
            builder.AddAttribute(12, "class", "thumbnail");
            builder.CloseElement();

            builder.OpenElement(13, "a");
            builder.AddAttribute(14, "class", "remove-image");
            builder.AddAttribute(15, "href", "javascript:void(0)");
            builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleRemoveImage));
            // The inline display: inline overrides the display: none of the .remove-image rule
            // below, so the remove link is visible.
            builder.AddAttribute(17, "style", "display: inline;");
            builder.AddContent(18, "×");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenComponent<SfUploader>(19);
        builder.AddAttribute(20, "AutoUpload", true);
        builder.AddAttribute(21, "CssClass", HasImage() ? "col-10 uploader" : "col-12 uploader");
        builder.AddAttribute(22, "AllowMultiple", false);
        builder.AddAttribute(23, "ShowFileList", false);
        builder.AddAttribute(24, "AllowedExtensions", ".jpg,.jpeg,.png,.gif,.tif,.tiff,.bmp");
        // The uploader's ValueChange handler is attached through a nested UploaderEvents component
        // inside the SfUploader's child content.
        builder.AddAttribute(25, "ChildContent", (RenderFragment)(uploaderBuilder =>
        {
            uploaderBuilder.OpenComponent<UploaderEvents>(26);
            uploaderBuilder.AddAttribute(27, "ValueChange",
                EventCallback.Factory.Create<UploadChangeEventArgs>(this, HandleImageUpload));
            uploaderBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();

        // The style block is emitted on every render. It sizes the thumbnail to 100 by 50 pixels
        // and places the remove link at the image's top-right corner.
        builder.AddMarkupContent(28, "<style>\n    .thumbnail {\n        width: 100px !important;\n        height: 50px !important;\n    }\n\n    .uploader {\n        height: inherit\n    }\n\n    .e-file-select-wrap {\n        height: inherit;\n        padding: 6px 0 6px 12px !important;\n    }\n\n    .image-area {\n        position: relative;\n    }\n\n        .image-area img {\n            width: 100% !important;\n        }\n\n    .remove-image {\n        display: none;\n        position: absolute;\n        top: -10px;\n        right: -10px;\n        border-radius: 10em;\n        padding: 2px 6px 3px;\n        text-decoration: none;\n        font: 700 10px/11px sans-serif;\n        background: #555;\n        border: 3px solid #fff;\n        color: #FFF;\n        box-shadow: 0 2px 6px rgba(0,0,0,0.5), inset 0 2px 4px rgba(0,0,0,0.3);\n        text-shadow: 0 1px 2px rgba(0,0,0,0.5);\n        -webkit-transition: background 0.5s;\n        transition: background 0.5s;\n    }\n\n        .remove-image:hover {\n            background: #E54E4E;\n            padding: 3px 7px 5px;\n            top: -11px;\n            right: -11px;\n        }\n\n        .remove-image:active {\n            background: #E54E4E;\n            top: -10px;\n            right: -11px;\n        }\n</style>");
    }
}
