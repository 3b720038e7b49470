/*
 * Exercises OutputSymbolsMorphingScopeBase. It snapshots a view model's output arguments on
 * OpenAsync. On CommitAsync it queues a type change for a workflow symbol whose output still
 * points at the same variable but now has a new type. The Scope subclass supplies the symbols and
 * records the queued changes instead of applying them. The tests cover the one case that queues a
 * change, the single-commit and disposal rules, and the rebindings and view models that queue
 * nothing.
 */
using System.Activities;
using System.Activities.DesignViewModels;
using System.Activities.Expressions;
using UiPath.StudioWeb.StudioCommon.JitCustomTypes.Services;

namespace StudioCommon.Tests;

public class OutputSymbolsMorphingScopeTests
{
    /// <summary>
    /// Opts in through HasOwnCustomTypeManagement and lists a non-argument Title property beside
    /// Result, so the scope has to pick out the argument.
    /// </summary>
    public class OutputsViewModel : IDesignerPropertiesViewModel
    {
        public DesignPropertiesViewModelOptions Options { get; } = new() { HasOwnCustomTypeManagement = true };

        public OutArgument Result { get; set; }

        public Task<IReadOnlyList<ReadOnlyDesignProperty>> GetPropertiesAsync() =>
            Task.FromResult<IReadOnlyList<ReadOnlyDesignProperty>>([new() { Name = "Result", Value = Result }, new() { Name = "Title", Value = "x" }]);
    }

    /// <summary>
    /// Generic view model; the second test shows that such view models queue nothing.
    /// </summary>
    public class GenericOutputsViewModel<T> : OutputsViewModel;

    /// <summary>
    /// A symbol carries only a name, and here that name matches Total's "total".
    /// </summary>
    private sealed record Symbol(string Name) : IWorkflowSymbol;

    private sealed class Scope(IDesignerPropertiesViewModel viewModel, params IWorkflowSymbol[] symbols) : OutputSymbolsMorphingScopeBase(viewModel)
    {
        public List<WorkflowSymbolChange> Queued { get; } = [];

        protected override IEnumerable<IWorkflowSymbol> GetScopeSymbols() => symbols;

        protected override ValueTask EnqueueMorphingAsync(IReadOnlyList<WorkflowSymbolChange> variableTypeChanges)
        {
            Queued.AddRange(variableTypeChanges);
            return ValueTask.CompletedTask;
        }
    }

    /// <summary>
    /// Shared by both tests; only its name ties it to the "total" symbol.
    /// </summary>
    private static readonly Variable Total = new() { Name = "total" };

    private static OutArgument Bound<T>(ActivityWithResult expression) => new OutArgument<T> { Expression = expression };

    [Fact]
    public async Task Commit_QueuesTheNewTypeOfAnOutputStillBoundToItsVariable()
    {
        var viewModel = new OutputsViewModel { Result = Bound<int>(new VariableReference<int> { Variable = Total }) };
        var total = new Symbol("total");
        using var scope = new Scope(viewModel, total, new Symbol("other"));

        await scope.OpenAsync();
        // Switching from VariableReference to VariableValue still points at Total, so this counts
        // as a type change rather than a rebinding.
        viewModel.Result = Bound<string>(new VariableValue<string> { Variable = Total });
        await scope.CommitAsync();

        var change = Assert.Single(scope.Queued);
        Assert.Equal((total, typeof(string)), (change.Symbol, change.NewType));
        // A scope commits once, so a second commit throws. After Dispose, a commit throws
        // ObjectDisposedException instead.
        await Assert.ThrowsAsync<InvalidOperationException>(() => scope.CommitAsync().AsTask());
        scope.Dispose();
        await Assert.ThrowsAsync<ObjectDisposedException>(() => scope.CommitAsync().AsTask());
    }

    [Fact]
    public async Task Commit_QueuesNothingForRebindingsOrSkippedViewModels()
    {
        async Task<int> Queued(OutputsViewModel viewModel, OutArgument after)
        {
            using var scope = new Scope(viewModel, new Symbol("total"), new Symbol("other"));
            await scope.OpenAsync();
            viewModel.Result = after;
            await scope.CommitAsync();
            return scope.Queued.Count;
        }
        OutArgument Before() => Bound<int>(new VariableReference<int> { Variable = Total });

        // Result moves to another variable, so no change to Total's type is queued.
        Assert.Equal(0, await Queued(new OutputsViewModel { Result = Before() }, Bound<string>(new VariableReference<string> { Variable = new() { Name = "other" } })));
        // A literal is bound to no variable.
        Assert.Equal(0, await Queued(new OutputsViewModel { Result = Before() }, Bound<string>(new Literal<string>())));
        // The generic view model is skipped even though the same variable is rebound to a new
        // type.
        Assert.Equal(0, await Queued(new GenericOutputsViewModel<int> { Result = Before() }, Bound<string>(new VariableReference<string> { Variable = Total })));
        var unmanaged = new OutputsViewModel { Result = Before() };
        // Opting out after construction but before OpenAsync also makes the scope skip the view
        // model.
        unmanaged.Options.HasOwnCustomTypeManagement = false;
        Assert.Equal(0, await Queued(unmanaged, Bound<string>(new VariableReference<string> { Variable = Total })));
    }
}
