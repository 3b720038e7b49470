/*
 * Three contracts the library takes from its caller: finding an activity's view-model type,
 * building a designer properties view model, and reporting exceptions with the type and operation
 * that raised them.
 */
using System.Activities.DesignViewModels;

namespace UiPath.StudioWeb.StudioCommon;

public interface IViewModelTypeResolver
{
    Type Resolve(Type activityType);
}

public interface IViewModelFactory
{
    IDesignerPropertiesViewModel CreateDesignPropertiesViewModel(Type activityType, IDesignerServiceManager designerService);
}

/// <summary>
/// Handed in by the library's caller.
/// </summary>
public interface IStudioCommonLogger
{
    void TrackException(Type type, string operation, Exception exception);
}
