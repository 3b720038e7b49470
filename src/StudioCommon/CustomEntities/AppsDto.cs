/*
 * An empty record that is left out of code-coverage measurement.
 */
using System.Diagnostics.CodeAnalysis;

namespace UiPath.StudioCommon.Parsers.OnPremise.DataServiceModels;

[ExcludeFromCodeCoverage]
public record AppsDto
{
}
