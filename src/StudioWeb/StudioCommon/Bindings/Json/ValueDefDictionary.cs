/*
 * An insertion-ordered string-to-ValueDef map. The dictionary gives lookup, while the list records
 * each key once, in the order it was first added. Reassigning an existing key keeps its original
 * position. Reading a missing key throws, as a Dictionary does.
 */
namespace UiPath.StudioWeb.StudioCommon.Bindings.Json;

public class ValueDefDictionary : IEnumerable<KeyValuePair<string, ValueDef>>
{
    public ValueDef this[string key]
    {
        get { return _dic[key]; }
        set
        {
            if (!_dic.ContainsKey(key))
            {
                _list.Add(key);
            }
            _dic[key] = value;
        }
    }

    public IEnumerator<KeyValuePair<string, ValueDef>> GetEnumerator()
    {
        return _list.Select(a => new KeyValuePair<string, ValueDef>(a, _dic[a])).GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    public IReadOnlyDictionary<string, ValueDef> ToDictionary()
    {
        // Returns the live internal dictionary, not a copy.
        return _dic;
    }

    public void Add(string key, ValueDef value)
    {
        this[key] = value;
    }

    public int Count => _dic.Count;

    private readonly Dictionary<string, ValueDef> _dic = new Dictionary<string, ValueDef>();
    private readonly List<string> _list = new List<string>();
}
