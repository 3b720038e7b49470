// Stand-in for the workflow-designer framework's view-model surface: only the members this library calls.
namespace System.Activities.DesignViewModels
{
    public interface IDesignerServiceManager
    {
    }

    public class DesignPropertiesViewModelOptions
    {
        public bool HasOwnCustomTypeManagement { get; set; }
    }

    public interface IDesignerPropertiesViewModel
    {
        DesignPropertiesViewModelOptions Options { get; }

        Task<IReadOnlyList<ReadOnlyDesignProperty>> GetPropertiesAsync();
    }

    public class ReadOnlyDesignProperty
    {
        public string Name { get; set; }

        public object Value { get; set; }
    }

    public class DesignProperty
    {
        public string DisplayName { get; set; }

        public string VariableNameHint { get; set; }
    }

    /// <summary>
    /// The designer's fallback view model: no properties of its own.
    /// </summary>
    public class DefaultDesignPropertiesViewModel : IDesignerPropertiesViewModel
    {
        public DefaultDesignPropertiesViewModel(IDesignerServiceManager services)
        {
        }

        public DesignPropertiesViewModelOptions Options { get; } = new();

        public virtual Task<IReadOnlyList<ReadOnlyDesignProperty>> GetPropertiesAsync() =>
            Task.FromResult<IReadOnlyList<ReadOnlyDesignProperty>>(Array.Empty<ReadOnlyDesignProperty>());
    }

    public interface IWorkflowSymbol
    {
        string Name { get; }
    }

    public class WorkflowSymbolChange
    {
        public IWorkflowSymbol Symbol { get; set; }

        public Type NewType { get; set; }
    }

    public interface IOutputSymbolsMorphingScope : IDisposable
    {
        ValueTask OpenAsync();

        ValueTask CommitAsync();
    }
}
