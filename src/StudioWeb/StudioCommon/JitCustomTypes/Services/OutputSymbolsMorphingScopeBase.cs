/*
 * Keeps variable types in step with an activity's output arguments when their types change while
 * the activity is edited. OpenAsync snapshots the named OutArgument properties of the view model.
 * CommitAsync compares them with the current properties and finds outputs whose argument type
 * changed while still bound to the same expression naming a variable in scope. It passes those
 * symbols and their new types to the subclass's EnqueueMorphingAsync. One async lock serializes
 * Open, Commit and Dispose, and a scope commits at most once per Open.
 */
using UiPath.StudioWeb.StudioCommon.Utils;
using System.Activities;
using System.Activities.DesignViewModels;
using System.Activities.Expressions;
using UiPath.StudioCommon.CustomEntities;

namespace UiPath.StudioWeb.StudioCommon.JitCustomTypes.Services
{
    public abstract class OutputSymbolsMorphingScopeBase : IOutputSymbolsMorphingScope
    {
        /// <summary>
        /// Set by Dispose; after that, CommitAsync throws.
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// Reset by OpenAsync, so a scope can be opened and committed again.
        /// </summary>
        private bool _committed;
        /// <summary>
        /// Null when the scope was skipped or the view model had no named OutArgument properties.
        /// </summary>
        private IReadOnlyDictionary<string, OutArgument> _snapshot;
        private readonly AsyncLock _asyncLock = new();

        protected OutputSymbolsMorphingScopeBase(IDesignerPropertiesViewModel viewModel)
        {
            ViewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
        }

        protected IDesignerPropertiesViewModel ViewModel { get; }

        protected abstract IEnumerable<IWorkflowSymbol> GetScopeSymbols();
        protected abstract ValueTask EnqueueMorphingAsync(IReadOnlyList<WorkflowSymbolChange> variableTypeChanges);

        /// <summary>
        /// Skips generic view model types and those whose options lack their own custom type
        /// management.
        /// </summary>
        protected virtual bool ShouldApply()
            => !ViewModel.GetType().IsGenericType && ViewModel.Options.HasOwnCustomTypeManagement;

        public async ValueTask OpenAsync()
        {
            // On a fresh scope the snapshot then stays null, so a later CommitAsync returns
            // without enqueuing anything.
            if (!ShouldApply())
            {
                return;
            }

            using (await _asyncLock.Acquire())
            {
                _snapshot = await GetOutputsSnapshotAsync();
                _committed = false;
            }
        }

        public async ValueTask CommitAsync()
        {
            using (await _asyncLock.Acquire())
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException("scope");
                }

                if (_committed)
                {
                    throw new InvalidOperationException("scope already committed");
                }

                // Returning here, before the try, leaves _committed false.
                if (_snapshot is null || _snapshot.Count == 0)
                {
                    return;
                }

                try
                {
                    IReadOnlyList<WorkflowSymbolChange> changes = await GetSymbolChangesAsync(_snapshot);
                    if (changes.Count == 0)
                    {
                        return;
                    }

                    await EnqueueMorphingAsync(changes);
                }
                finally
                {
                    // Runs on every path out of the try, including no changes or a failing
                    // enqueue, so any later commit without a new Open throws.
                    _committed = true;
                }
            }
        }

        private async ValueTask<IReadOnlyDictionary<string, OutArgument>> GetOutputsSnapshotAsync()
        {
            ReadOnlyDesignProperty[] rawOutputs = (await ViewModel.GetPropertiesAsync())
                .Where(p => p.Name is not null && p.Value is OutArgument).ToArray();
            return rawOutputs.Length == 0
                ? null
                : rawOutputs.ToSafeDictionary(o => o.Name, o => (OutArgument)o.Value);
        }

        /// <summary>
        /// Returns the text that binds an argument to a variable. Literals give null, so they never
        /// count as a binding. Text expressions give their trimmed text. VariableValue and
        /// VariableReference give the variable's name, read through reflection because the generic
        /// type argument is not known here.
        /// </summary>
        private static string GetExpressionString(Argument argument)
        {
            string result = null;
            var expr = argument?.Expression;
            if (expr is null)
            {
                return null;
            }

            Type exprType = expr.GetType();
            if (exprType.IsGenericType && exprType.GetGenericTypeDefinition() == typeof(Literal<>))
            {
                return null;
            }

            if (expr is ITextExpression textExpr)
            {
                result = textExpr.ExpressionText?.Trim();
            }
            else if (exprType.IsGenericType)
            {
                if (exprType.GetGenericTypeDefinition() == typeof(VariableValue<>) ||
                    exprType.GetGenericTypeDefinition() == typeof(VariableReference<>))
                {
                    if (expr.GetType().GetProperty("Variable")?.GetValue(expr) is Variable variable)
                    {
                        result = variable.Name;
                    }
                }
            }

            return result;
        }

        private static Type GetOutputArgumentType(object propertyValue) => (propertyValue as OutArgument)?.ArgumentType;

        private async ValueTask<IReadOnlyList<WorkflowSymbolChange>> GetSymbolChangesAsync(
            IReadOnlyDictionary<string, OutArgument> oldProps)
        {
            Dictionary<string, Type> result = new();

            Dictionary<string, IWorkflowSymbol> symbols =
                GetScopeSymbols().ToSafeDictionary(v => v.Name);
            Dictionary<string, ReadOnlyDesignProperty> outputProperties =
                (await ViewModel.GetPropertiesAsync()).Where(p => p.Name is not null)
                .ToSafeDictionary(p => p.Name);

            foreach ((string propertyName, OutArgument oldArgument) in oldProps)
            {
                // Only outputs present both before and now, still an OutArgument and with a
                // changed ArgumentType, are considered.
                if (outputProperties.TryGetValue(propertyName, out ReadOnlyDesignProperty newProperty)
                    && (newProperty?.Value as OutArgument) is { } newArgument
                    && oldArgument.ArgumentType != newArgument.ArgumentType)
                {
                    string oldExp = GetExpressionString(oldArgument);
                    string newExp = GetExpressionString(newArgument);
                    // The binding must be non-empty, unchanged, and name a symbol in scope; for
                    // example an output bound to "x" that changed from OutArgument<String> to
                    // OutArgument<Int32> maps variable x to Int32.
                    if (!string.IsNullOrEmpty(newExp)
                        && oldExp == newExp
                        && symbols.TryGetValue(newExp, out IWorkflowSymbol symbol))
                    {
                        Type newType = GetOutputArgumentType(newProperty.Value);
                        if (newType is null)
                        {
                            continue;
                        }

                        // Keyed by symbol name, so when two outputs bind to the same variable, the
                        // one enumerated last sets its type.
                        result[symbol.Name] = newType;
                    }
                }
            }

            return result.Select(kp => new WorkflowSymbolChange() { Symbol = symbols[kp.Key], NewType = kp.Value })
                .ToArray();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            // The synchronous acquire makes disposal wait for any running Open or Commit before
            // marking the scope disposed.
            using var asyncLock = _asyncLock.AcquireSync();
            _disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
