/*
 * Checks the incoming Blazor parameters before they are applied, then builds the four endpoint
 * URLs that the markup passes to the Syncfusion file manager, all scoped to one record within a
 * data store and data list. A failed check is logged and passed to OnException instead of being
 * thrown to the renderer. In that case base.SetParametersAsync is skipped, so none of the new
 * values are assigned by that call.
 */
using TELTATRO.Common.Logging;
using TELTATRO.Common.Navigation;
using TELTATRO.Common;
using TELTATRO.Common.DynamicComponent;
using Microsoft.AspNetCore.Components;
using TELTATRO.Common.OtherExtensions;
using System;
using System.Threading.Tasks;

namespace TELTATRO.CRUD.UI.Components;

public partial class DataRecordFileManager : ComponentBase, IDynamicComponent
{
	[Parameter]
	public string DataStoreName { get; set; }

	[Parameter]
	public string DataListName { get; set; }

	[Parameter]
	public string RecordID { get; set; }

	[Parameter]
	public string NotesServiceUrl { get; set; }

	[Parameter]
	public EventCallback<Exception> OnException { get; set; }

	[Inject]
	public IErrorLogger ErrorLogger { get; set; }

	public override async Task SetParametersAsync(ParameterView parameters)
	{
		try
		{
			// Only parameters present in this call are checked, so an omitted parameter passes and
			// keeps its earlier value.
			if (parameters.TryGetValue(nameof(DataStoreName), out string dataStoreName))
			{
				if (dataStoreName.IsNullOrEmpty()) throw new ArgumentNullException(nameof(DataStoreName));
			}

			if (parameters.TryGetValue(nameof(DataListName), out string dataListName))
			{
				if (dataListName.IsNullOrEmpty()) throw new ArgumentNullException(nameof(DataListName));
			}

			if (parameters.TryGetValue(nameof(RecordID), out string recordID))
			{
				if (recordID.IsNullOrEmpty()) throw new ArgumentNullException(nameof(RecordID));
			}

			if (parameters.TryGetValue(nameof(NotesServiceUrl), out string url))
			{
				if (!url.IsValidUri()) throw new ArgumentException("Invalid file manager service url", nameof(NotesServiceUrl));
			}	

			await base.SetParametersAsync(parameters);
		}
		catch (Exception ex)
		{
			if (!OnException.HasDelegate) OnException = parameters.GetValueOrDefault<EventCallback<Exception>>(nameof(OnException));
			await HandleExceptionAsync(ex);
		}
	}

	protected string GetFileOperationsUrl()
		=> $"{(NotesServiceUrl.EnsureNoLastSlash())}/api/catalogs/{DataStoreName}/datalists/{DataListName}/{RecordID}/files/file-operations".ToLower();
	
	protected string GetUploadUrl()
		=> $"{(NotesServiceUrl.EnsureNoLastSlash())}/api/catalogs/{DataStoreName}/datalists/{DataListName}/{RecordID}/files/upload".ToLower();
	
	protected string GetDownloadUrl()
		=> $"{(NotesServiceUrl.EnsureNoLastSlash())}/api/catalogs/{DataStoreName}/datalists/{DataListName}/{RecordID}/files/download".ToLower();
	
	protected string GetImageUrl()
		=> $"{(NotesServiceUrl.EnsureNoLastSlash())}/api/catalogs/{DataStoreName}/datalists/{DataListName}/{RecordID}/files/get-image".ToLower();
	
	/// <summary>
	/// The error is logged whether or not a handler is attached. With error left null, the wrapper
	/// gets the default exception message and carries the original exception as InnerException.
	/// </summary>
	private async Task HandleExceptionAsync(Exception ex, string error = null)
	{
		ErrorLogger.AddToErrorLog(ex, LogMetaData.None);
		if (OnException.HasDelegate) await OnException.InvokeAsync(new Exception(error, ex));
	}

	/// <summary>
	/// Name is the class name; Page and Component have no setter or initializer, so they stay null,
	/// as MenuItem does.
	/// </summary>
	public string Name => nameof(DataRecordFileManager);

	public string Page { get; }

	public Type Component { get; }
	
	public IMenuItem MenuItem => null;
}
