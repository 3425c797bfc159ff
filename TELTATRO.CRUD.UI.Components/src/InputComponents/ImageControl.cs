/*
 * Edits an image held as a Base64 string. A Syncfusion uploader takes one picture file, which is
 * converted to Base64; a thumbnail with a remove link shows the current image, and removing clears
 * the text. Both handlers assign CurrentValueAsString, whose setter calls TryParseValueFromString,
 * which accepts any string, so Value and ValueChanged update from either path. HasImage reads the
 * same text to decide whether the thumbnail is drawn.
 */
using System;
using System.Linq;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using Syncfusion.Blazor.Inputs;

using TELTATRO.CRUD.UI.Components.Helpers;

namespace TELTATRO.CRUD.UI.Components.InputComponents
{
    public class ImageControl : InputFieldBase<string>
    {
        protected void HandleImageUpload(UploadChangeEventArgs eventArgs)
        {
            // The uploader allows one file, so the first covers the whole selection. The file is
            // read fully into memory, and Base64 turns every 3 bytes into 4 characters, so a
            // 300000-byte file becomes 400000 characters.
            if (eventArgs.Files.Count > 0)
            {
                var file = eventArgs.Files.FirstOrDefault();
                CurrentValueAsString = Convert.ToBase64String(file.Stream.ToArray());
            }
        }
        protected void HandleRemoveImage()
        {
            // The base setter maps an empty string to the default value, so Value becomes null
            // rather than empty text.
            CurrentValueAsString = string.Empty;
        }
        private string GetImageContent()
        {
            // The displayed src is built by ImageHelper from the stored Base64 text.
            return ImageHelper.ConvertToImageSource(CurrentValueAsString);
        }

        private bool HasImage()
        {
            return !string.IsNullOrEmpty(CurrentValueAsString);
        }

        /// <summary>
        /// Every string is accepted unchanged, so this field has no parse-failure path.
        /// </summary>
        protected override bool TryParseValueFromString(string value, out string result)
        {
            result = value;

            return true;
        }

        /// <summary>
        /// Sequence numbers stay fixed literals, including those inside the HasImage branch, so the
        /// renderer can match elements when the thumbnail appears or disappears. The whitespace
        /// markup entries only reproduce spacing in the output.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "id", ID);
            __builder.AddAttribute(2, "class", GetInputCssClass());
            __builder.AddAttribute(3, "style", "border:none !important");


            __builder.AddMarkupContent(4, "\n    ");
            __builder.OpenElement(5, "div");
            __builder.AddAttribute(6, "class", "row uploader");

            __builder.AddMarkupContent(7, "\n");
            if (HasImage())
            {
                __builder.AddContent(8, "            ");
                __builder.OpenElement(9, "div");
                __builder.AddAttribute(10, "class", "col-2");
                __builder.AddMarkupContent(11, "\n                ");
                __builder.OpenElement(12, "div");
                __builder.AddAttribute(13, "class", "image-area");
                __builder.AddMarkupContent(14, "\n                    ");
                __builder.OpenElement(15, "img");
                __builder.AddAttribute(16, "src", GetImageContent());
                __builder.AddAttribute(17, "class", "thumbnail");
                __builder.CloseElement();
                __builder.AddMarkupContent(18, "\n                    ");
                // The stylesheet below sets .remove-image to display: none. The inline display
                // style added here overrides that to keep the link visible, and a click calls
                // HandleRemoveImage.
                __builder.OpenElement(19, "a");
                __builder.AddAttribute(20, "class", "remove-image");
                __builder.AddAttribute(21, "href", "javascript:void(0)");
                __builder.AddAttribute(22, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, HandleRemoveImage));

                // Don't remove this style, the view will break
                __builder.AddAttribute(23, "style", "display: inline;");
                __builder.AddContent(24, "×");
                __builder.CloseElement();
                __builder.AddMarkupContent(25, "\n                ");
                __builder.CloseElement();
                __builder.AddMarkupContent(26, "\n            ");
                __builder.CloseElement();
                __builder.AddMarkupContent(27, "\n");
            }
            __builder.AddContent(28, "        ");
            __builder.OpenComponent<SfUploader>(29);
            __builder.AddAttribute(30, "AutoUpload", true);
            // With an image, the thumbnail takes col-2 and the uploader col-10, filling the twelve
            // grid columns; without one, the uploader spans col-12.
            __builder.AddAttribute(31, "CssClass", HasImage() ? "col-10 uploader" : "col-12 uploader");
            __builder.AddAttribute(32, "AllowMultiple", false);
            __builder.AddAttribute(33, "ShowFileList", false);
            // Only one file with one of these image extensions can be chosen, and no file list is
            // shown.
            __builder.AddAttribute(34, "AllowedExtensions", ".jpg,.jpeg,.png,.gif,.tif,.tiff,.bmp");
            __builder.AddAttribute(35, "ChildContent", (RenderFragment)((__builder2) =>
            {
                __builder2.AddMarkupContent(36, "\n            ");
                __builder2.OpenComponent<UploaderEvents>(37);
                // ValueChange delivers the picked file to HandleImageUpload.
                __builder2.AddAttribute(38, "ValueChange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<UploadChangeEventArgs>(this, HandleImageUpload));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(39, "\n        ");
            }
            ));
            __builder.CloseComponent();
            __builder.AddMarkupContent(40, "\n    ");
            __builder.CloseElement();
            __builder.AddMarkupContent(41, "\n");
            __builder.CloseElement();
            __builder.AddMarkupContent(42, "\n\n");


            // Emitted on every render as part of the markup, so these class rules apply to every
            // element on the page with these names, not only to this control.
            __builder.AddMarkupContent(43, "<style>\n    .thumbnail {\n        width: 100px !important;\n        height: 50px !important;\n    }\n\n    .uploader {\n        height: inherit\n    }\n\n    .e-file-select-wrap {\n        height: inherit;\n        padding: 6px 0 6px 12px !important;\n    }\n\n    .image-area {\n        position: relative;\n    }\n\n        .image-area img {\n            width: 100% !important;\n        }\n\n    .remove-image {\n        display: none;\n        position: absolute;\n        top: -10px;\n        right: -10px;\n        border-radius: 10em;\n        padding: 2px 6px 3px;\n        text-decoration: none;\n        font: 700 10px/11px sans-serif;\n        background: #555;\n        border: 3px solid #fff;\n        color: #FFF;\n        box-shadow: 0 2px 6px rgba(0,0,0,0.5), inset 0 2px 4px rgba(0,0,0,0.3);\n        text-shadow: 0 1px 2px rgba(0,0,0,0.5);\n        -webkit-transition: background 0.5s;\n        transition: background 0.5s;\n    }\n\n        .remove-image:hover {\n            background: #E54E4E;\n            padding: 3px 7px 5px;\n            top: -11px;\n            right: -11px;\n        }\n\n        .remove-image:active {\n            background: #E54E4E;\n            top: -10px;\n            right: -11px;\n        }\n</style>");
        }
    }
}
