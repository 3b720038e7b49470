using System.Activities.DesignViewModels;

namespace UiPath.StudioWeb.Blazor.ViewModels;

/// <summary>
/// Shown in place of a view model whose constructor threw.
/// </summary>
public class InitializationFailedViewModel : DefaultDesignPropertiesViewModel
{
    public InitializationFailedViewModel(IDesignerServiceManager services, string message, Exception exception)
        : base(services)
    {
        Message = message;
        Exception = exception;
    }

    public string Message { get; }

    public Exception Exception { get; }
}
