/*
 * Holds a bundle's hash, name and entities bundle for conversion into BundleOptions.
 */
using System.Activities.DesignViewModels;
using System.Activities.ViewModels.Interfaces;
using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;
namespace UiPath.StudioCommon.CustomEntities;
[ExcludeFromCodeCoverage]
public record BundleOptionsDto
{
    public string Hash { get; init; }
    public string BundleName { get; init; }
    public EntitiesBundle EntitiesBundle { get; init; }
    /// <summary>
    /// CreateBundle returns the held bundle as an already completed task, with no further work.
    /// </summary>
    public BundleOptions ConvertToBundleOptions() => new BundleOptions
    {
        Hash = Hash,
        BundleName = BundleName,
        CreateBundle = () => Task.FromResult(EntitiesBundle)
    };
}
