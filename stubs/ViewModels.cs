// Stand-in for the workflow-designer framework's view-model attributes and table extensions.
using System.Data;

namespace System.Activities.ViewModels
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ViewModelClassAttribute : Attribute
    {
        public ViewModelClassAttribute(Type viewModelType)
        {
            ViewModelType = viewModelType;
        }

        public Type ViewModelType { get; }
    }
}

namespace System.Activities.ViewModels.Interfaces
{
    /// <summary>
    /// An extension column that belongs to a parent column of a table.
    /// </summary>
    public class NestedRowExtension
    {
        public string ParentColumnName { get; set; }

        public DataColumn Extension { get; set; }
    }
}
