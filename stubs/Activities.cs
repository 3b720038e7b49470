// Stand-in for the workflow-designer framework's activity model: only the members this library calls.
namespace System.Activities
{
    public enum ArgumentDirection
    {
        In,
        Out,
        InOut
    }

    /// <summary>
    /// The base of expressions that produce a value.
    /// </summary>
    public abstract class ActivityWithResult
    {
    }

    public abstract class Argument
    {
        public Type ArgumentType { get; protected set; }

        public ActivityWithResult Expression { get; set; }
    }

    public abstract class OutArgument : Argument
    {
    }

    public class OutArgument<T> : OutArgument
    {
        public OutArgument()
        {
            ArgumentType = typeof(T);
        }
    }

    public class Variable
    {
        public string Name { get; set; }
    }
}

namespace System.Activities.Expressions
{
    public interface ITextExpression
    {
        string ExpressionText { get; }
    }

    public sealed class Literal<T> : ActivityWithResult
    {
    }

    public sealed class VariableValue<T> : ActivityWithResult
    {
        public Variable Variable { get; set; }
    }

    public sealed class VariableReference<T> : ActivityWithResult
    {
        public Variable Variable { get; set; }
    }
}
