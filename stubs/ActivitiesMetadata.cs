// Stand-in for the activity-metadata service interface; the library's caller hands the service in.
namespace UiPath.ActivitiesMetadata
{
    public interface IActivityMetadataService
    {
        bool TryGetActivityInfo(Type activityType, out ActivityInfo activityInfo);
    }

    public class ActivityInfo
    {
        /// <summary>
        /// The name of the view model type, looked up in the activity's assembly.
        /// </summary>
        public string ViewModelType { get; set; }
    }
}
