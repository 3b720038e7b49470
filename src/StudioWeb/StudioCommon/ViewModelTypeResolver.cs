/*
 * Chooses the view model type for an activity type. A ViewModelClass attribute is taken first, a
 * non-empty view model name from the metadata service overrides it, and the default view model is
 * used when neither gives a type.
 */
using System;
using System.Activities.DesignViewModels;
using System.Activities.ViewModels;
using System.ComponentModel;
using System.Linq;
using UiPath.ActivitiesMetadata;

namespace UiPath.StudioWeb.StudioCommon;

public class ViewModelTypeResolver : IViewModelTypeResolver
{
    private readonly IActivityMetadataService _metadataService;

    public ViewModelTypeResolver(IActivityMetadataService metadataService)
    {
        _metadataService = metadataService;
    }

    public Type Resolve(Type activityType)
    {
        Type vmType = TypeDescriptor.GetAttributes(activityType)
            .OfType<ViewModelClassAttribute>()
            .FirstOrDefault()
            ?.ViewModelType;

        // The metadata name is resolved through ActivityHelpers.GetType, which throws
        // ArgumentException if the name is found nowhere; the metadata result wins over the
        // attribute.
        if (_metadataService.TryGetActivityInfo(activityType, out var activityInfo) && !string.IsNullOrEmpty(activityInfo.ViewModelType))
        {
            vmType = ActivityHelpers.GetType(activityInfo.ViewModelType, activityType.Assembly);
        }

        if (vmType is not null)
        {
            // An open generic view model is closed with the activity's type arguments, so the two
            // must have the same number of generic parameters.
            return vmType.IsGenericTypeDefinition && activityType.IsGenericType
                ? vmType.MakeGenericType(activityType.GetGenericArguments())
                : vmType;
        }

        // Reached only when neither the attribute nor the metadata supplied a type.
        return typeof(DefaultDesignPropertiesViewModel);
    }
}
