/*
 * A delegate for event handlers that return a ValueTask to await.
 */
namespace UiPath.StudioCommon.CustomEntities;

public delegate ValueTask AsyncEventHandler<in T>(T argument);
