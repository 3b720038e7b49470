namespace UiPath.StudioCommon.CustomEntities;

/// <summary>
/// The JIT information of one workflow state file.
/// </summary>
public record WorkflowStateJitInfo
{
    public DateTime CreatedAt { get; init; }
}
