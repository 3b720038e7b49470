/*
 * Raises the PropertyChanging and PropertyChanged events of any object from outside its class,
 * using reflection. It finds the event's backing field on the object's type or a base type and
 * caches that lookup per runtime type. It reads the delegate stored in the field and invokes each
 * handler in turn. Each handler gets a fresh event args instance that also exposes the caller's
 * tuple through ITuple. Handler exceptions are collected, and rethrown together only after every
 * handler has run.
 */
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UiPath.StudioWeb.StudioCommon.JitCustomTypes.Compiler;

/// <summary>
/// Adds ITuple to the standard changing args by forwarding the indexer and Length to the wrapped
/// tuple, so handlers can read the caller's extra values.
/// </summary>
internal class PropertyChangingEventArgs_bce574d32a4845c4b02032e8f265cf76 : PropertyChangingEventArgs, ITuple
{
    private readonly ITuple _tuple;

    public PropertyChangingEventArgs_bce574d32a4845c4b02032e8f265cf76(string propertyName, ITuple tuple)
        : base(propertyName)
    {
        _tuple = tuple;
    }

    public object this[int index] => _tuple[index];

    public int Length => _tuple.Length;
}

/// <summary>
/// Same forwarding as the changing variant, for the changed notification.
/// </summary>
internal class PropertyChangedEventArgs_bce574d32a4845c4b02032e8f265cf76 : PropertyChangedEventArgs, ITuple
{
    private readonly ITuple _tuple;

    public PropertyChangedEventArgs_bce574d32a4845c4b02032e8f265cf76(string propertyName, ITuple tuple)
        : base(propertyName)
    {
        _tuple = tuple;
    }

    public object this[int index] => _tuple[index];

    public int Length => _tuple.Length;
}

static class CodeGenHelper_bce574d32a4845c4b02032e8f265cf76
{
    /// <summary>
    /// Concurrent dictionaries, so first lookups from several threads may each walk the type, and
    /// the cache stays intact.
    /// </summary>
    private static readonly ConcurrentDictionary<Type, FieldInfo> PropertyChangingCache = new();
    /// <summary>
    /// Caches the PropertyChanged backing field per type, the same way PropertyChangingCache does
    /// for PropertyChanging.
    /// </summary>
    private static readonly ConcurrentDictionary<Type, FieldInfo> PropertyChangedCache = new();

    private static FieldInfo GetPropertyChangingField(object source)
    {
        var type = source.GetType();
        if (PropertyChangingCache.TryGetValue(type, out FieldInfo field))
        {
            return field;
        }

        // The walk is needed because GetField with NonPublic finds only fields declared on that
        // exact type, not private fields of base classes, and a field-like event's backing field
        // is private and named after the event.
        while (type != null)
        {
            field = type.GetField("PropertyChanging", BindingFlags.NonPublic | BindingFlags.Instance);
            if (field != null)
            {
                break;
            }

            type = type.BaseType;
        }

        // The entry goes under the runtime type, not the base type where the field was found. A
        // miss is stored as null too, so later calls for a type without the event return null
        // without walking again.
        PropertyChangingCache[source.GetType()] = field;

        return field;
    }

    private static FieldInfo GetPropertyChangedField(object source)
    {
        var type = source.GetType();
        if (PropertyChangedCache.TryGetValue(type, out FieldInfo field))
        {
            return field;
        }

        while (type != null)
        {
            field = type.GetField("PropertyChanged", BindingFlags.NonPublic | BindingFlags.Instance);
            if (field != null)
            {
                break;
            }

            type = type.BaseType;
        }

        PropertyChangedCache[source.GetType()] = field;

        return field;
    }


    public static void OnPropertyChanging(object source, string propertyName, ITuple tuple)
    {
        var field = GetPropertyChangingField(source);
        if (field is null)
        {
            return;
        }

        // The backing field holds the combined delegate of all subscribers; null means nobody
        // subscribed, so there is nothing to raise.
        var multicast = (MulticastDelegate)field.GetValue(source);
        if (multicast is null)
        {
            return;
        }

        var exceptions = new List<Exception>();
        // Handlers are invoked one by one, not through the multicast delegate, so a throwing
        // handler does not stop the ones after it.
        foreach (var invocationHandler in multicast.GetInvocationList())
        {
            try
            {
                invocationHandler.Method.Invoke(
                    invocationHandler.Target,
                    new[]
                    {
                        source,
                        new PropertyChangingEventArgs_bce574d32a4845c4b02032e8f265cf76(propertyName, tuple)
                    }
                );
            }
            catch (TargetInvocationException exception)
            {
                // Reflection wraps what a handler throws in TargetInvocationException; only the
                // handler's own exception is kept.
                exceptions.Add(exception.InnerException);
            }
        }

        if (exceptions.Count > 0)
        {
            throw new AggregateException(exceptions);
        }
    }


    /// <summary>
    /// Mirrors OnPropertyChanging, but reads the PropertyChanged field and builds the changed args.
    /// </summary>
    public static void OnPropertyChanged(object source, string propertyName, ITuple tuple)
    {
        FieldInfo field = GetPropertyChangedField(source);
        if (field is null)
        {
            return;
        }

        var multicast = (MulticastDelegate)field.GetValue(source);
        if (multicast is null)
        {
            return;
        }

        var exceptions = new List<Exception>();
        foreach (var invocationHandler in multicast.GetInvocationList())
        {
            try
            {
                invocationHandler.Method.Invoke(
                    invocationHandler.Target,
                    new[]
                    {
                        source,
                        new PropertyChangedEventArgs_bce574d32a4845c4b02032e8f265cf76(propertyName, tuple)
                    }
                );
            }
            catch (TargetInvocationException exception)
            {
                exceptions.Add(exception.InnerException);
            }
        }

        if (exceptions.Count > 0)
        {
            throw new AggregateException(exceptions);
        }
    }
}
