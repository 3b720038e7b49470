/*
 * Creates the properties view model for an activity from the type the resolver picks, passing the
 * designer service as the only constructor argument. If construction fails, the exception is
 * logged under the "constructor" operation and a placeholder view model carrying the error is
 * returned.
 */
using System;
using System.Activities.DesignViewModels;
using UiPath.StudioWeb.Blazor.ViewModels;

namespace UiPath.StudioWeb.StudioCommon;

public class ViewModelFactory : IViewModelFactory
{
    private readonly IViewModelTypeResolver _typeResolver;

    public const string ConstructorOperation = "constructor";
    private readonly IStudioCommonLogger _logger;

    public ViewModelFactory(IViewModelTypeResolver typeResolver, IStudioCommonLogger logger)
    {
        _typeResolver = typeResolver;
        _logger = logger;
    }

    public IDesignerPropertiesViewModel CreateDesignPropertiesViewModel(Type activityType, IDesignerServiceManager designerService)
    {
        // Resolution happens outside the try, so a failure to find the type propagates to the
        // caller.
        var vmType = _typeResolver.Resolve(activityType);
        try
        {
            // A missing matching constructor, an exception thrown inside the constructor, or a
            // failed cast all land in the catch below.
            return (IDesignerPropertiesViewModel)Activator.CreateInstance(vmType, designerService);
        }
        catch (Exception exception)
        {
            _logger.TrackException(vmType, ConstructorOperation, exception);
            return new InitializationFailedViewModel(designerService, Resource.ViewModelConstructorFailed, exception);
        }
    }
}
