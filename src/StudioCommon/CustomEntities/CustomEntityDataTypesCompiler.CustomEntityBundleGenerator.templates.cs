/*
 * Holds the C# source, as raw string constants, of support classes that the bundle generator
 * parses and appends to the generated entity types. The helper class raises PropertyChanging and
 * PropertyChanged from outside the declaring class by reading the event's backing field through
 * reflection. It passes each handler an event-args object that also carries a tuple. All three
 * class names share one fixed suffix, so the helper's code binds to the args classes only when
 * both templates are emitted together, which GenerateClasses does whenever it adds the helper.
 */
namespace UiPath.StudioCommon.CustomEntities;

partial class CustomEntityBundleGenerator
{
    /// <summary>
    /// The two field lookups search the runtime type, then each base type, for a non-public
    /// instance field with the event's name, and cache the result per runtime type under a lock, a
    /// null result included, so the walk happens once per type. The two raise methods return when
    /// the field or its delegate is null; otherwise each handler is invoked via reflection with the
    /// source and a new args object, and the inner exception of each TargetInvocationException is
    /// kept, so if two of three handlers throw, the third still runs and one AggregateException
    /// with two inner exceptions follows.
    /// </summary>
    private const string CodeGenHelperTemplate = """

                                                 [global::System.Runtime.CompilerServices.CompilerGenerated]
                                                 internal static class CodeGenHelper_bce574d32a4845c4b02032e8f265cf76
                                                 {
                                                     private static readonly global::System.Collections.Generic.Dictionary<System.Type, global::System.Reflection.FieldInfo> PropertyChangingCache =
                                                         new  global::System.Collections.Generic.Dictionary<System.Type, global::System.Reflection.FieldInfo>();
                                                 
                                                     private static global::System.Reflection.FieldInfo GetPropertyChangingField(object source)
                                                     {
                                                         lock (PropertyChangingCache)
                                                         {
                                                             var t = source.GetType();
                                                             if (PropertyChangingCache.TryGetValue(t, out var eventField)) return eventField;
                                                 
                                                             while (t != null)
                                                             {
                                                                 eventField = t.GetField("PropertyChanging", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic);
                                                                 if (eventField != null)
                                                                     break;
                                                                 t = t.BaseType;
                                                             }
                                                             PropertyChangingCache[source.GetType()] = eventField;
                                                             return eventField;
                                                         }
                                                     }
                                                 
                                                     private static readonly global::System.Collections.Generic.Dictionary<System.Type, global::System.Reflection.FieldInfo> PropertyChangedCache =
                                                         new  global::System.Collections.Generic.Dictionary<System.Type, global::System.Reflection.FieldInfo>();
                                                 
                                                     private static global::System.Reflection.FieldInfo GetPropertyChangedField(object source)
                                                     {
                                                         lock (PropertyChangedCache)
                                                         {
                                                             var t = source.GetType();
                                                             if (PropertyChangedCache.TryGetValue(t, out var eventField)) return eventField;
                                                 
                                                             while (t != null)
                                                             {
                                                                 eventField = t.GetField("PropertyChanged", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic);
                                                                 if (eventField != null)
                                                                     break;
                                                                 t = t.BaseType;
                                                             }
                                                             PropertyChangedCache[source.GetType()] = eventField;
                                                             return eventField;
                                                         }
                                                     }
                                                 
                                                     public static void OnPropertyChanging(object source, string propertyName, global::System.Runtime.CompilerServices.ITuple tuple)
                                                     {
                                                         var eventField = GetPropertyChangingField(source);
                                                         if (eventField == null)
                                                             return;
                                                         var multicastDelegate = (global::System.MulticastDelegate)eventField.GetValue(source);
                                                         if (multicastDelegate == null)
                                                             return;
                                                         var exceptions = new global::System.Collections.Generic.List<global::System.Exception>();
                                                         foreach (var del in multicastDelegate.GetInvocationList())
                                                         {
                                                             try
                                                             {
                                                                 del.Method.Invoke(del.Target, new object[]{source, new PropertyChangingEventArgs_bce574d32a4845c4b02032e8f265cf76(propertyName, tuple)});
                                                             }
                                                             catch (global::System.Reflection.TargetInvocationException ex)
                                                             {
                                                                 exceptions.Add(ex.InnerException);
                                                             }
                                                         }
                                                 
                                                         if (exceptions.Count > 0)
                                                         {
                                                             throw new global::System.AggregateException(exceptions);
                                                         }
                                                     }
                                                 
                                                     public static void OnPropertyChanged(object source, string propertyName, global::System.Runtime.CompilerServices.ITuple tuple)
                                                     {
                                                         var eventField = GetPropertyChangedField(source);
                                                         if (eventField == null)
                                                             return;
                                                         var multicastDelegate = (global::System.MulticastDelegate)eventField.GetValue(source);
                                                         if (multicastDelegate == null)
                                                             return;
                                                         var exceptions = new global::System.Collections.Generic.List<global::System.Exception>();
                                                         foreach (var del in multicastDelegate.GetInvocationList())
                                                         {
                                                             try
                                                             {
                                                                 del.Method.Invoke(del.Target, new object[]{source, new PropertyChangedEventArgs_bce574d32a4845c4b02032e8f265cf76(propertyName, tuple)});
                                                             }
                                                             catch (global::System.Reflection.TargetInvocationException ex)
                                                             {
                                                                 exceptions.Add(ex.InnerException);
                                                             }
                                                         }
                                                 
                                                         if (exceptions.Count > 0)
                                                         {
                                                             throw new global::System.AggregateException(exceptions);
                                                         }
                                                     }
                                                 }
                                                 
                                                 """;

    /// <summary>
    /// Both classes subclass the standard property-change event args and implement ITuple by
    /// forwarding the indexer and Length to the tuple passed in, so a handler receiving the
    /// standard args type can cast it to ITuple and read the tuple's items; for a two-item tuple,
    /// Length is 2 and this[1] returns its second item. The property name goes to the base class
    /// unchanged. A null tuple is stored as given, so reading Length or the indexer then throws
    /// NullReferenceException.
    /// </summary>
    private const string CodeGenArgsTemplate = """

                                               internal class PropertyChangingEventArgs_bce574d32a4845c4b02032e8f265cf76 : global::System.ComponentModel.PropertyChangingEventArgs, global::System.Runtime.CompilerServices.ITuple
                                               {
                                                   private readonly System.Runtime.CompilerServices.ITuple _tuple;
                                               
                                                   public object this[int index] => _tuple[index];
                                               
                                                   public int Length => _tuple.Length;
                                               
                                                   public PropertyChangingEventArgs_bce574d32a4845c4b02032e8f265cf76(string propertyName, global::System.Runtime.CompilerServices.ITuple tuple) : base(propertyName)
                                                   {
                                                       _tuple = tuple;
                                                   }
                                               }
                                               
                                               internal class PropertyChangedEventArgs_bce574d32a4845c4b02032e8f265cf76 : global::System.ComponentModel.PropertyChangedEventArgs, global::System.Runtime.CompilerServices.ITuple
                                               {
                                                   private readonly global::System.Runtime.CompilerServices.ITuple _tuple;
                                               
                                                   public object this[int index] => _tuple[index];
                                               
                                                   public int Length => _tuple.Length;
                                               
                                                   public PropertyChangedEventArgs_bce574d32a4845c4b02032e8f265cf76(string propertyName, global::System.Runtime.CompilerServices.ITuple tuple) : base(propertyName)
                                                   {
                                                       _tuple = tuple;
                                                   }
                                               }
                                               
                                               """;
}
