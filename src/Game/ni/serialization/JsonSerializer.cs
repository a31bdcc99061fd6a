/*
 * Wraps a single JSONObject node with typed add and get calls on its keys, plus static factories
 * that read JSON from a file path or from Unity Resources. Serializers returned by addObject,
 * getObject and Array.addItem wrap nodes inside the same tree, so writing through them changes
 * what the root serializes. Typed getters fetch a node with getValue and fall back to a default
 * only when it returns null. The nested Array class plays the same role for JSONArray nodes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Game;
using ni.utils.json;
using ni.utils.math;
using ni.utils.str;
using UnityEngine;

namespace ni.serialization

{

public class JsonSerializer : ISerializer
{
    private static readonly Str str_Common = Str.create("Common");

    /// <summary>
    /// Root node that every add and get works on. unSerialize replaces it, and it is null if
    /// parsing gave null, which validate and the static factories check.
    /// </summary>
    private JSONObject myObject;

    public JsonSerializer(JSONObject jsonObject)
    {
        myObject = jsonObject;
    }

    public JsonSerializer()
    {
        myObject = new JSONObject();
    }

    public bool containsKey(string key)
    {
        return myObject.containsKey(key);
    }

    /// <summary>
    /// Rejects null with ValidationException before anything is added, as the string overload below
    /// also does.
    /// </summary>
    public void add(string key, Str value)
    {
        if (value == null)
        {
            throw new ValidationException("Value must be not null, key == " + key);
        }

        myObject.Add(key, new JSONString(value.String));
    }

    public void add(string key, string value)
    {
        if (value == null)
        {
            throw new ValidationException("Value must be not null, key == " + key);
        }

        myObject.Add(key, new JSONString(value));
    }

    /// <summary>
    /// A non-float value whose text NIMathUtils.TryParse reads as a long is stored as an integer,
    /// so int 5 becomes long 5. Float values skip the test and go to the float overload, so 3f
    /// stays a number node rather than a long.
    /// </summary>
    public void add(string key, IComparable value)
    {
        if (value.GetType() != typeof(float) && NIMathUtils.TryParse(value.ToString(), out long result))
        {
            add(key, result);
        }
        else
        {
            add(key, (float)value);
        }
    }

    /// <summary>
    /// The returned serializer wraps the new child node itself, so values added through it appear
    /// inside this object's output.
    /// </summary>
    public JsonSerializer addObject(string key)
    {
        var jSONObject = new JSONObject();
        myObject.Add(key, jSONObject);
        return new JsonSerializer(jSONObject);
    }

    /// <summary>
    /// Attaches the other serializer's node by reference, so later changes made through
    /// objSerializer show up here too.
    /// </summary>
    public JsonSerializer addObject(string key, JsonSerializer objSerializer)
    {
        myObject.Add(key, objSerializer.myObject);
        return objSerializer;
    }

    public void add(string key, float value)
    {
        myObject.Add(key, new JSONNumber(value));
    }

    public void add(string key, double value)
    {
        myObject.Add(key, new JSONNumber(value));
    }

    /// <summary>
    /// Ints are stored as JSONLong, the same node type as longs.
    /// </summary>
    public void add(string key, int value)
    {
        myObject.Add(key, new JSONLong(value));
    }

    public void add(string key, long value)
    {
        myObject.Add(key, new JSONLong(value));
    }

    public void add(string key, bool value)
    {
        myObject.Add(key, new JSONBool(value));
    }

    public void remove(string key)
    {
        myObject.Remove(key);
    }

    /// <summary>
    /// Walks the indexer from 0 and stops at the first index whose lookup is null, so the list
    /// holds the children up to that point in index order.
    /// </summary>
    public List<JSONNode> getNodes()
    {
        var list = new List<JSONNode>();
        var num = 0;
        while (true)
        {
            var jSONNode = myObject[num];
            if (jSONNode == null)
            {
                break;
            }

            list.Add(jSONNode);
            num++;
        }

        return list;
    }

    public IEnumerator getKeys()
    {
        return myObject.getKeys();
    }

    /// <summary>
    /// Reads the node as text and picks a type by whether it contains a dot. "42" gives long 42,
    /// "4.2" gives float 4.2, and text that parses neither way, such as true, ends in
    /// NotImplementedException.
    /// </summary>
    public object getValue(string key)
    {
        var text = (string)myObject[key];
        if (text.IndexOf(".") == -1)
        {
            if (NIMathUtils.TryParse(text, out long result))
            {
                return result;
            }
        }
        else if (NIMathUtils.TryParse(text, out float result2))
        {
            return result2;
        }

        throw new NotImplementedException("ask Sam how to implement");
    }

    /// <summary>
    /// The default is used only when getValue returns null for a missing key; a present node is
    /// converted by the cast. The other typed getters follow this pattern, and their bool-returning
    /// forms also report whether the key was found.
    /// </summary>
    public float getFloat(string key, float defaultValue = 0f)
    {
        var value = myObject.getValue(key);
        if (value == null)
        {
            return defaultValue;
        }

        return (float)value;
    }

    public bool _getFloat(string key, out float value, float defaultValue = 0f)
    {
        var value2 = myObject.getValue(key);
        if (value2 == null)
        {
            value = defaultValue;
            return false;
        }

        value = (float)value2;
        return true;
    }

    /// <summary>
    /// The default goes through the same roundXdigits call with 2 as a stored value, so both paths
    /// are handled alike.
    /// </summary>
    public float getFloatRounded2(string key, float defaultValue = 0f)
    {
        var value = myObject.getValue(key);
        if (value == null)
        {
            return NIMathUtils.roundXdigits(defaultValue, 2);
        }

        return NIMathUtils.roundXdigits((float)value, 2);
    }

    public bool _getFloatRounded2(string key, out float value, float defaultValue = 0f)
    {
        var value2 = myObject.getValue(key);
        if (value2 == null)
        {
            value = NIMathUtils.roundXdigits(defaultValue, 2);
            return false;
        }

        value = NIMathUtils.roundXdigits((float)value2, 2);
        return true;
    }

    public double getDouble(string key, double defaultValue = 0.0)
    {
        var value = myObject.getValue(key);
        if (value == null)
        {
            return defaultValue;
        }

        return (double)value;
    }

    public int getInt(string key, int defaultValue = 0)
    {
        var value = myObject.getValue(key);
        if (value == null)
        {
            return defaultValue;
        }

        return (int)value;
    }

    public bool getInt(string key, out int value, int defaultValue = 0)
    {
        var value2 = myObject.getValue(key);
        if (value2 == null)
        {
            value = defaultValue;
            return false;
        }

        value = (int)value2;
        return true;
    }

    public long getLong(string key, long defaultValue = 0L)
    {
        var value = myObject.getValue(key);
        if (value == null)
        {
            return defaultValue;
        }

        return (long)value;
    }

    public bool getLong(string key, out long value, long defaultValue = 0L)
    {
        var value2 = myObject.getValue(key);
        if (value2 == null)
        {
            value = defaultValue;
            return false;
        }

        value = (long)value2;
        return true;
    }

    public bool getBool(string key, bool defaultValue = false)
    {
        var value = myObject.getValue(key);
        if (value == null)
        {
            return defaultValue;
        }

        return (bool)value;
    }

    public bool getBool(string key, out bool value, bool defaultValue = false)
    {
        var value2 = myObject.getValue(key);
        if (value2 == null)
        {
            value = defaultValue;
            return false;
        }

        value = (bool)value2;
        return true;
    }

    public JSONNode getJSONNode(string key)
    {
        return myObject.getValue(key);
    }

    /// <summary>
    /// Uses the indexer and returns null for a missing key. It then casts the node, so a key
    /// holding a non-object value throws InvalidCastException.
    /// </summary>
    public JsonSerializer getObject(string key)
    {
        var node = myObject[key];
        if (node == null)
        {
            return null;
        }

        return new JsonSerializer((JSONObject)node);
    }

    public bool hasKey(string key)
    {
        return myObject.getValue(key) != null;
    }

    /// <summary>
    /// A missing key gives Str.Empty rather than null; the next overload lets the caller choose the
    /// fallback.
    /// </summary>
    public Str getStr(string key)
    {
        var value = myObject.getValue(key);
        if (value == null)
        {
            return Str.Empty;
        }

        return Str.create((string)value);
    }

    public Str getStr(string key, Str defaultValue)
    {
        var value = myObject.getValue(key);
        if (value == null)
        {
            return defaultValue;
        }

        return Str.create((string)value);
    }

    public bool getStr(string key, out Str value, Str defaultValue)
    {
        var value2 = myObject.getValue(key);
        if (value2 == null)
        {
            value = defaultValue;
            return false;
        }

        value = Str.create((string)value2);
        return true;
    }

    public string getString(string key, string defaultValue = "")
    {
        var value = myObject.getValue(key);
        if (value == null)
        {
            return defaultValue;
        }

        return (string)value;
    }

    /// <summary>
    /// A missing key makes getString return an empty string, which Enum.Parse rejects with
    /// ArgumentException; parsing is case-sensitive.
    /// </summary>
    public T getEnum<T>(string key)
    {
        return (T)Enum.Parse(typeof(T), getString(key));
    }

    public bool getString(string key, out string value, string defaultValue = "")
    {
        var value2 = myObject.getValue(key);
        if (value2 == null)
        {
            value = defaultValue;
            return false;
        }

        value = (string)value2;
        return true;
    }

    /// <summary>
    /// Attaches the given array, or a new one when null, and returns a wrapper over that same node,
    /// so items added later land in this object.
    /// </summary>
    public Array addArray(string key, JSONArray array = null)
    {
        if (array == null)
        {
            array = new JSONArray();
        }

        myObject.Add(key, array);
        return new Array(array);
    }

    /// <summary>
    /// Returns null both when the key is missing and when its value is not an array.
    /// </summary>
    public Array getArray(string key)
    {
        if (!(myObject[key] is JSONArray array))
        {
            return null;
        }

        return new Array(array);
    }

    /// <summary>
    /// Pretty-prints with a four-space indent; serializeWithoutIndent writes the compact form.
    /// </summary>
    public string serialize()
    {
        return myObject.ToString(new StringBuilder(), "    ").ToString();
    }

    public string serializeWithIndent(string indent)
    {
        return myObject.ToString(new StringBuilder(), indent).ToString();
    }

    public string serializeWithoutIndent()
    {
        return myObject.ToString(new StringBuilder()).ToString();
    }

    /// <summary>
    /// Replaces the whole root; the cast throws InvalidCastException if the parsed top level is not
    /// an object.
    /// </summary>
    public void unSerialize(string text)
    {
        myObject = (JSONObject)JSON.Parse(text);
    }

    public bool validate()
    {
        return myObject != null;
    }

    /// <summary>
    /// Passing safe as false to create means a missing file throws FileNotFoundException instead of
    /// returning the default. The second null check covers obj.unSerialize leaving the root null.
    /// </summary>
    public static TSerializable unSerialize<TSerializable>(string filePath, TSerializable obj) where TSerializable : ISerializable
    {
        var jsonSerializer = create(filePath);
        if (jsonSerializer == null)
        {
            return default(TSerializable);
        }

        obj.unSerialize(jsonSerializer);
        if (jsonSerializer.myObject == null)
        {
            return default(TSerializable);
        }

        return obj;
    }

    /// <summary>
    /// With safe set, a missing file returns null instead of throwing; a file whose parse yields
    /// null also returns null.
    /// </summary>
    public static JsonSerializer create(string filePath, bool safe = false)
    {
        var textFile = new TextFile(filePath);
        if (!textFile.Exists())
        {
            if (safe)
            {
                return null;
            }

            throw new FileNotFoundException("Cannot find file: " + filePath);
        }

        var text = textFile.ReadAll();
        var jsonSerializer = new JsonSerializer();
        jsonSerializer.unSerialize(text);
        if (jsonSerializer.myObject == null)
        {
            return null;
        }

        return jsonSerializer;
    }

    /// <summary>
    /// Looks the path up under the Common folder through createFromTextFile, which throws if
    /// neither the file nor the resource exists.
    /// </summary>
    public static TSerializable unSerializeAsText<TSerializable>(string filePath, TSerializable obj) where TSerializable : ISerializable
    {
        var jsonSerializer = createFromTextFile(Str.create(filePath));
        if (jsonSerializer == null)
        {
            return default(TSerializable);
        }

        obj.unSerialize(jsonSerializer);
        if (jsonSerializer.myObject == null)
        {
            return default(TSerializable);
        }

        return obj;
    }

    public static JsonSerializer createFromText(string text)
    {
        var jsonSerializer = new JsonSerializer();
        jsonSerializer.unSerialize(text);
        if (jsonSerializer.myObject == null)
        {
            return null;
        }

        return jsonSerializer;
    }

    public static JsonSerializer createFromTextFile(Str resPath, bool mustExist = true)
    {
        return createFromTextFile(str_Common, resPath, mustExist);
    }

    public static JsonSerializer createFromTextFile(Str parentPath, Str resPath, bool mustExist = true)
    {
        return createFromTextFile(parentPath.String, resPath.String, mustExist);
    }

    /// <summary>
    /// Tries the asset file on disk first, then Unity Resources. Parent Common and resPath levels/a
    /// give Assets/Resources/Common/levels/a.txt, then Resources.Load("Common/levels/a"), which
    /// takes a path without extension. A null parentPath uses resPath alone.
    /// </summary>
    public static JsonSerializer createFromTextFile(string parentPath, string resPath, bool mustExist = true)
    {
        var text = parentPath != null ? (parentPath + "/" + resPath) : resPath;
        var jsonSerializer = create("Assets/Resources/" + text + ".txt", safe: true);
        if (jsonSerializer != null)
        {
            return jsonSerializer;
        }

        var textAsset = UnityEngine.Resources.Load<TextAsset>(text);
        // Compares as UnityEngine.Object so that Unity's overloaded equality decides whether the
        // asset is missing.
        if ((UnityEngine.Object)textAsset == (UnityEngine.Object)null)
        {
            if (mustExist)
            {
                throw new FileNotFoundException("Cannot find file: " + text);
            }

            return null;
        }

        return createFromText(textAsset.text);
    }

    /// <summary>
    /// Wraps a JSONArray whose items are used as objects; as with addObject, the serializers it
    /// returns share their nodes with the array.
    /// </summary>
    public class Array
    {
        private readonly JSONArray myArray;

        public Array(JSONArray array)
        {
            myArray = array;
        }

        public JSONArray getJSONArray()
        {
            return myArray;
        }

        public JsonSerializer addItem()
        {
            var jSONObject = new JSONObject();
            myArray.Add(jSONObject);
            return new JsonSerializer(jSONObject);
        }

        public JsonSerializer addItem(JsonSerializer objectSerializer)
        {
            var jSONObject = objectSerializer.myObject;
            myArray.Add(jSONObject);
            return objectSerializer;
        }

        /// <summary>
        /// Casts the item to JSONObject, so a non-object item throws; getNode returns any item
        /// uncast.
        /// </summary>
        public JsonSerializer getItem(int index)
        {
            return new JsonSerializer((JSONObject)myArray[index]);
        }

        /// <summary>
        /// Removes the item at index and wraps the node that the removal returns.
        /// </summary>
        public JsonSerializer removeItem(int index)
        {
            return new JsonSerializer((JSONObject)myArray.Remove(index));
        }

        public JSONNode getNode(int index)
        {
            return myArray[index];
        }

        public int size()
        {
            return myArray.Count;
        }
    }
}
}
