/*
 * Validates the incoming Blazor parameters before they are applied, then renders a Syncfusion file
 * manager whose four endpoint URLs all point at one record within a data store and data list. A
 * failed check is logged and passed to OnException rather than being thrown to the renderer. The
 * markup is built by hand in BuildRenderTree, and the settings fragment reads the current
 * parameter values each time it renders.
 */
using TELTATRO.Common.DynamicComponent;
using TELTATRO.Common.Logging;
using TELTATRO.Common.Navigation;
using TELTATRO.Common.OtherExtensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Syncfusion.Blazor.FileManager;

namespace TELTATRO.CRUD.UI.Components;

public partial class DataRecordFileManager : ComponentBase, IDynamicComponent
{
	[Parameter]
	public string? DataStoreName { get; set; }

	[Parameter]
	public string? DataListName { get; set; }

	[Parameter]
	public string? RecordID { get; set; }

	[Parameter]
	public string? NotesServiceUrl { get; set; }

	[Parameter]
	public EventCallback<Exception> OnException { get; set; }

	[Inject]
	public IErrorLogger ErrorLogger { get; set; } = null!;

	public string Name => nameof(DataRecordFileManager);

	public string? Page { get; }

	public Type? Component { get; }

	public IMenuItem? MenuItem => null;

	public override async Task SetParametersAsync(ParameterView parameters)
	{
		try
		{
			// Only parameters present in this call are checked, so an omitted parameter passes and
			// keeps its earlier value.
			if (
				parameters.TryGetValue<string?>(nameof(DataStoreName), out var dataStoreName)
				&& dataStoreName.IsNullOrEmpty()
			)
			{
				throw new ArgumentNullException(nameof(DataStoreName));
			}

			if (
				parameters.TryGetValue<string?>(nameof(DataListName), out var dataListName)
				&& dataListName.IsNullOrEmpty()
			)
			{
				throw new ArgumentNullException(nameof(DataListName));
			}

			if (
				parameters.TryGetValue<string?>(nameof(RecordID), out var recordID)
				&& recordID.IsNullOrEmpty()
			)
			{
				throw new ArgumentNullException(nameof(recordID));
			}

			if (
				parameters.TryGetValue<string?>(nameof(NotesServiceUrl), out var notesServiceUrl)
				&& !notesServiceUrl!.IsValidUri()
			)
			{
				throw new ArgumentException("Invalid file manager service url", nameof(NotesServiceUrl));
			}

			// This is reached only when every check passes, so a rejected call assigns no new
			// values, OnException included; on a first render the error may therefore only be
			// logged.
			await base.SetParametersAsync(parameters);
		}
		catch (Exception ex)
		{
			await HandleExceptionAsync(ex);
		}
	}

	private async Task HandleExceptionAsync(Exception ex, string? error = null)
	{
		// The error is logged whether or not a handler is attached.
		ErrorLogger.AddToErrorLog(ex, LogMetaData.None);
		if (OnException.HasDelegate)
		{
			// When error is null, the wrapper gets the default message and carries the original
			// exception as InnerException.
			await OnException.InvokeAsync(new Exception(error, ex));
		}
	}

	protected string GetFileOperationsUrl()
	{
		// ToLower applies to the whole URL, so a store "Main", list "Tasks" and record "R1" give
		// ".../api/catalogs/main/datalists/tasks/r1/files/file-operations".
		return $"{NotesServiceUrl!.EnsureNoLastSlash()}/api/catalogs/{DataStoreName}/datalists/{DataListName}/{RecordID}/files/file-operations".ToLower();
	}

	protected string GetUploadUrl()
	{
		return $"{NotesServiceUrl!.EnsureNoLastSlash()}/api/catalogs/{DataStoreName}/datalists/{DataListName}/{RecordID}/files/upload".ToLower();
	}

	protected string GetDownloadUrl()
	{
		return $"{NotesServiceUrl!.EnsureNoLastSlash()}/api/catalogs/{DataStoreName}/datalists/{DataListName}/{RecordID}/files/download".ToLower();
	}

	protected string GetImageUrl()
	{
		return $"{NotesServiceUrl!.EnsureNoLastSlash()}/api/catalogs/{DataStoreName}/datalists/{DataListName}/{RecordID}/files/get-image".ToLower();
	}

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "container-fluid");
		builder.OpenElement(2, "div");
		builder.AddAttribute(3, "class", "row");
		// Sequence numbers are fixed constants so the diff algorithm can match frames between
		// renders.
		builder.OpenComponent<SfFileManager<FileManagerDirectoryContent>>(4);
		builder.AddAttribute(5, "AllowMultiSelection", true);
		builder.AddAttribute(6, "AllowDragAndDrop", true);
		builder.AddAttribute(7, "ShowThumbnail", true);
		builder.AddAttribute(8, "Width", "100%");
		builder.AddAttribute(9, "RootAliasName", "Files");
		builder.AddAttribute(10, "ShowHiddenItems", false);
		// The settings are passed as a fragment, so the URLs are recomputed from the current
		// parameters whenever the file manager renders its child content.
		builder.AddAttribute(11, "ChildContent", (RenderFragment)BuildFileManagerSettings);
		builder.CloseComponent();
		builder.CloseElement();
		builder.CloseElement();
	}

	private void BuildFileManagerSettings(RenderTreeBuilder builder)
	{
		builder.OpenComponent<FileManagerAjaxSettings>(20);
		builder.AddAttribute(21, "Url", GetFileOperationsUrl());
		builder.AddAttribute(22, "UploadUrl", GetUploadUrl());
		builder.AddAttribute(23, "DownloadUrl", GetDownloadUrl());
		builder.AddAttribute(24, "GetImageUrl", GetImageUrl());
		builder.CloseComponent();

		// The navigation pane is hidden, which leaves only the file list and toolbar visible.
		builder.OpenComponent<FileManagerNavigationPaneSettings>(25);
		builder.AddAttribute(26, "Visible", false);
		builder.CloseComponent();
	}
}
