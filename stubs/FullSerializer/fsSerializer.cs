// Stands in for FullSerializer's fsSerializer: walks objects by reflection into fsData and back, with registered converters and processors.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace FullSerializer
{
    /// <summary>
    /// FullSerializer's default rules: public fields and public auto-properties, plus private ones
    /// marked [SerializeField] or [fsProperty]; [NonSerialized] and [fsIgnore] are skipped. Objects met
    /// twice in one call are written once ("$id") and referenced ("$ref"); an instance of a subtype
    /// of the declared type carries "$type".
    /// </summary>
    public class fsSerializer
    {
        private const string KeyRef = "$ref", KeyId = "$id", KeyType = "$type", KeyContent = "$content";

        private readonly Dictionary<Type, fsDirectConverter> _directConverters = new Dictionary<Type, fsDirectConverter>();
        private readonly Dictionary<Type, fsBaseConverter> _overrideConverters = new Dictionary<Type, fsBaseConverter>();
        private readonly List<fsObjectProcessor> _processors = new List<fsObjectProcessor>();

        private int _depth;
        private readonly Dictionary<object, int> _serializedIds = new Dictionary<object, int>(ReferenceEqualityComparer.Instance);
        private readonly Dictionary<int, fsData> _definitions = new Dictionary<int, fsData>();
        private readonly HashSet<int> _referencedIds = new HashSet<int>();
        private readonly Dictionary<string, object> _deserializedRefs = new Dictionary<string, object>();

        /// <summary>
        /// Any converter is accepted here and is only given this serializer; only a direct
        /// converter is ever picked, by its exact model type. FullSerializer instead throws when
        /// the converter already belongs to a serializer, picks an added fsConverter by its
        /// CanProcess, and throws for any other base.
        /// </summary>
        public void AddConverter(fsBaseConverter converter)
        {
            converter.Serializer = this;
            if (converter is fsDirectConverter direct)
                _directConverters[direct.ModelType] = direct;
        }

        public void AddProcessor(fsObjectProcessor processor)
        {
            _processors.Add(processor);
        }

        public fsResult TrySerialize(Type storageType, object instance, out fsData data)
        {
            return TrySerialize(storageType, null, instance, out data);
        }

        public fsResult TrySerialize(Type storageType, Type overrideConverterType, object instance, out fsData data)
        {
            _depth++;
            try { return Serialize(storageType, overrideConverterType, instance, out data); }
            finally { Leave(); }
        }

        public fsResult TryDeserialize(fsData data, Type storageType, ref object result)
        {
            return TryDeserialize(data, storageType, null, ref result);
        }

        public fsResult TryDeserialize(fsData data, Type storageType, Type overrideConverterType, ref object result)
        {
            _depth++;
            try { return Deserialize(data, storageType, overrideConverterType, ref result); }
            finally { Leave(); }
        }

        // The outermost call is over: the references it kept are forgotten.
        private void Leave()
        {
            if (--_depth == 0)
            {
                _serializedIds.Clear();
                _definitions.Clear();
                _referencedIds.Clear();
                _deserializedRefs.Clear();
            }
        }

        private fsBaseConverter GetConverter(Type type, Type overrideConverterType)
        {
            if (overrideConverterType != null)
            {
                if (!_overrideConverters.TryGetValue(overrideConverterType, out var converter))
                {
                    converter = (fsBaseConverter)Activator.CreateInstance(overrideConverterType, true);
                    converter.Serializer = this;
                    _overrideConverters[overrideConverterType] = converter;
                }
                return converter;
            }
            return _directConverters.TryGetValue(type, out var direct) ? direct : null;
        }

        // ---- Serialization ----

        private fsResult Serialize(Type storageType, Type overrideConverterType, object instance, out fsData data)
        {
            if (instance == null)
            {
                data = new fsData();
                return fsResult.Success;
            }
            storageType = Nullable.GetUnderlyingType(storageType) ?? storageType;
            Type type = instance.GetType();
            fsBaseConverter converter = GetConverter(type, overrideConverterType);
            Kind kind = KindOf(type);
            bool cycles = converter != null ? converter.RequestCycleSupport(type) : kind >= Kind.Collection && !type.IsValueType;
            bool inheritance = converter != null ? converter.RequestInheritanceSupport(storageType) : kind != Kind.Array && !storageType.IsSealed;

            int id = -1;
            if (cycles)
            {
                if (_serializedIds.TryGetValue(instance, out id))
                {
                    data = fsData.CreateDictionary();
                    data.AsDictionary[KeyRef] = new fsData(id.ToString(CultureInfo.InvariantCulture));
                    _referencedIds.Add(id);
                    if (_definitions.TryGetValue(id, out var definition))
                        MarkDefinition(definition, id);
                    return fsResult.Success;
                }
                id = _serializedIds.Count;
                _serializedIds[instance] = id;
            }

            fsResult result = converter != null
                ? converter.TrySerialize(instance, out data, type)
                : SerializeBuiltIn(kind, type, instance, out data);
            if (result.Failed)
                return result;

            if (inheritance && type != storageType)
            {
                data.BecomeDictionary();
                data.AsDictionary[KeyType] = new fsData(type.FullName);
            }
            if (cycles)
            {
                _definitions[id] = data;
                if (_referencedIds.Contains(id))
                    MarkDefinition(data, id);
            }
            return result;
        }

        private static void MarkDefinition(fsData definition, int id)
        {
            definition.BecomeDictionary();
            definition.AsDictionary[KeyId] = new fsData(id.ToString(CultureInfo.InvariantCulture));
        }

        private fsResult SerializeBuiltIn(Kind kind, Type type, object instance, out fsData data)
        {
            var result = fsResult.Success;
            switch (kind)
            {
                case Kind.Primitive:
                    data = SerializePrimitive(instance);
                    return result;

                case Kind.Enum:
                    data = SerializeEnum(type, instance);
                    return result;

                case Kind.Array:
                case Kind.Collection:
                    Type elementType = ElementType(type);
                    data = fsData.CreateList();
                    foreach (object item in (IEnumerable)instance)
                    {
                        fsData itemData;
                        var itemResult = Serialize(elementType, null, item, out itemData);
                        result.AddMessages(itemResult);
                        if (itemResult.Failed) continue;
                        data.AsList.Add(itemData);
                    }
                    return result;

                case Kind.Dictionary:
                    Type[] keyValue = KeyValueTypes(type);
                    var entries = new List<KeyValuePair<fsData, fsData>>();
                    bool allStringKeys = true;
                    foreach (DictionaryEntry entry in (IDictionary)instance)
                    {
                        fsData keyData, valueData;
                        if ((result += Serialize(keyValue[0], null, entry.Key, out keyData)).Failed) { data = null; return result; }
                        if ((result += Serialize(keyValue[1], null, entry.Value, out valueData)).Failed) { data = null; return result; }
                        allStringKeys &= keyData.IsString;
                        entries.Add(new KeyValuePair<fsData, fsData>(keyData, valueData));
                    }
                    if (allStringKeys)
                    {
                        data = fsData.CreateDictionary();
                        foreach (var entry in entries)
                            data.AsDictionary[entry.Key.AsString] = entry.Value;
                    }
                    else
                    {
                        data = fsData.CreateList(entries.Count);
                        foreach (var entry in entries)
                        {
                            var pair = fsData.CreateDictionary();
                            pair.AsDictionary["Key"] = entry.Key;
                            pair.AsDictionary["Value"] = entry.Value;
                            data.AsList.Add(pair);
                        }
                    }
                    return result;

                default:
                    data = fsData.CreateDictionary();
                    foreach (Member member in Members(type))
                    {
                        fsData memberData;
                        var memberResult = Serialize(member.StorageType, member.Converter, member.Read(instance), out memberData);
                        result.AddMessages(memberResult);
                        if (memberResult.Failed) continue;
                        data.AsDictionary[member.JsonName] = memberData;
                    }
                    return result;
            }
        }

        private static fsData SerializePrimitive(object instance)
        {
            switch (instance)
            {
                case bool b: return new fsData(b);
                case string s: return new fsData(s);
                case char c: return new fsData(c.ToString());
                // The shortest text of a float read as a double keeps 0.1f as 0.1, without float jitter.
                case float f: return new fsData(float.IsFinite(f) ? double.Parse(f.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture) : f);
                case double d: return new fsData(d);
                case decimal m: return new fsData((double)m);
                case ulong u: return new fsData(unchecked((long)u));
                default: return new fsData(Convert.ToInt64(instance, CultureInfo.InvariantCulture));
            }
        }

        private static fsData SerializeEnum(Type type, object instance)
        {
            if (type.IsDefined(typeof(FlagsAttribute), false))
            {
                long value = Convert.ToInt64(instance, CultureInfo.InvariantCulture);
                var names = new List<string>();
                foreach (object flag in Enum.GetValues(type))
                {
                    if ((value & Convert.ToInt64(flag, CultureInfo.InvariantCulture)) != 0)
                        names.Add(flag.ToString());
                }
                return new fsData(string.Join(",", names));
            }
            // FullSerializer stores what Enum.GetName returns as is, so an unnamed value is
            // written as null there.
            string name = Enum.GetName(type, instance);
            // A value without a name is kept as its number, which reads back the same.
            return name != null ? new fsData(name) : new fsData(Convert.ToInt64(instance, CultureInfo.InvariantCulture));
        }

        // ---- Deserialization ----

        private fsResult Deserialize(fsData data, Type storageType, Type overrideConverterType, ref object result)
        {
            if (data.IsNull)
            {
                result = null;
                return fsResult.Success;
            }
            storageType = Nullable.GetUnderlyingType(storageType) ?? storageType;
            // Processors run only here, once per value before it is read; serialization never
            // consults them, whereas FullSerializer runs processors on both paths.
            foreach (var processor in _processors)
            {
                if (processor.CanProcess(storageType))
                    processor.OnBeforeDeserialize(storageType, ref data);
            }

            var messages = fsResult.Success;
            Type type = storageType;
            string id = null;
            if (data.IsDictionary)
            {
                var dict = data.AsDictionary;
                if (dict.TryGetValue(KeyRef, out var reference))
                {
                    if (_deserializedRefs.TryGetValue(reference.AsString, out result))
                        return fsResult.Success;
                    // A "$ref" to an id not yet defined in this call gives a failed result here;
                    // FullSerializer throws InvalidOperationException for it.
                    return fsResult.Fail("Unable to find reference " + reference.AsString);
                }
                if (dict.TryGetValue(KeyId, out var definition))
                    id = definition.AsString;
                if (dict.TryGetValue(KeyType, out var typeName))
                {
                    Type named = FindType(typeName.AsString);
                    if (named == null)
                        messages.AddMessage("Unable to locate specified type \"" + typeName.AsString + "\"");
                    else if (!storageType.IsAssignableFrom(named))
                        messages.AddMessage("Ignoring type specifier; a field of type " + storageType + " cannot hold an instance of " + named);
                    else
                        type = named;
                }
                if (dict.TryGetValue(KeyContent, out var content))
                    data = content;
            }

            fsBaseConverter converter = GetConverter(type, overrideConverterType);
            if (converter != null)
            {
                if (result == null || result.GetType() != type)
                    result = converter.CreateInstance(data, type);
                if (id != null)
                    _deserializedRefs[id] = result;
                return messages + converter.TryDeserialize(data, ref result, type);
            }
            return messages + DeserializeBuiltIn(data, type, id, ref result);
        }

        private fsResult DeserializeBuiltIn(fsData data, Type type, string id, ref object instance)
        {
            var result = fsResult.Success;
            Kind kind = KindOf(type);
            switch (kind)
            {
                case Kind.Primitive:
                    return DeserializePrimitive(data, type, ref instance);

                case Kind.Enum:
                    return DeserializeEnum(data, type, ref instance);

                case Kind.Array:
                    if (!data.IsList) return Expected(data, type, fsDataType.Array);
                    Type arrayElement = type.GetElementType();
                    var items = new List<object>();
                    foreach (fsData itemData in data.AsList)
                    {
                        object item = null;
                        var itemResult = Deserialize(itemData, arrayElement, null, ref item);
                        result.AddMessages(itemResult);
                        if (itemResult.Failed) continue;
                        items.Add(item);
                    }
                    var array = Array.CreateInstance(arrayElement, items.Count);
                    for (int i = 0; i < items.Count; i++)
                        array.SetValue(items[i], i);
                    instance = array;
                    if (id != null) _deserializedRefs[id] = instance;
                    return result;

                case Kind.Collection:
                    if (!data.IsList) return Expected(data, type, fsDataType.Array);
                    if ((result += Prepare(type, id, ref instance)).Failed) return result;
                    Type elementType = ElementType(type);
                    // The stub empties the collection and adds fresh items; FullSerializer's
                    // enumerable converter instead deserializes into the existing elements through
                    // the indexer where the collection has one.
                    type.GetMethod("Clear", Type.EmptyTypes)?.Invoke(instance, null);
                    MethodInfo add = type.GetMethod("Add", new[] { elementType });
                    foreach (fsData itemData in data.AsList)
                    {
                        object item = null;
                        var itemResult = Deserialize(itemData, elementType, null, ref item);
                        result.AddMessages(itemResult);
                        if (itemResult.Failed) continue;
                        add.Invoke(instance, new[] { item });
                    }
                    return result;

                case Kind.Dictionary:
                    if (!data.IsList && !data.IsDictionary) return Expected(data, type, fsDataType.Array, fsDataType.Object);
                    if ((result += Prepare(type, id, ref instance)).Failed) return result;
                    Type[] keyValue = KeyValueTypes(type);
                    var target = (IDictionary)instance;
                    var pairs = new List<KeyValuePair<fsData, fsData>>();
                    if (data.IsDictionary)
                    {
                        foreach (var entry in data.AsDictionary)
                        {
                            if (!entry.Key.StartsWith("$", StringComparison.Ordinal))
                                pairs.Add(new KeyValuePair<fsData, fsData>(new fsData(entry.Key), entry.Value));
                        }
                    }
                    else
                    {
                        foreach (fsData item in data.AsList)
                        {
                            if (!item.IsDictionary || !item.AsDictionary.ContainsKey("Key") || !item.AsDictionary.ContainsKey("Value"))
                                return result + fsResult.Fail("Dictionary entry needs a Key and a Value in " + item);
                            pairs.Add(new KeyValuePair<fsData, fsData>(item.AsDictionary["Key"], item.AsDictionary["Value"]));
                        }
                    }
                    foreach (var pair in pairs)
                    {
                        object key = null, value = null;
                        if ((result += Deserialize(pair.Key, keyValue[0], null, ref key)).Failed) return result;
                        if ((result += Deserialize(pair.Value, keyValue[1], null, ref value)).Failed) return result;
                        target[key] = value;
                    }
                    return result;

                default:
                    if (!data.IsDictionary) return Expected(data, type, fsDataType.Object);
                    if ((result += Prepare(type, id, ref instance)).Failed) return result;
                    var fields = data.AsDictionary;
                    foreach (Member member in Members(type))
                    {
                        if (!fields.TryGetValue(member.JsonName, out var memberData)) continue;
                        // A member with no setter, such as a getter-only property marked
                        // [fsProperty], is still read and deserialized here, so an object it
                        // returns is filled in place, and Write then drops the value;
                        // FullSerializer's reflected converter skips members it cannot write.
                        object value = member.CanRead ? member.Read(instance) : null;
                        var memberResult = Deserialize(memberData, member.StorageType, member.Converter, ref value);
                        result.AddMessages(memberResult);
                        if (memberResult.Failed) continue;
                        member.Write(instance, value);
                    }
                    return result;
            }
        }

        /// <summary>Keeps an existing instance of the right type (partial deserialization), or makes one.</summary>
        private fsResult Prepare(Type type, string id, ref object instance)
        {
            if (instance == null || instance.GetType() != type)
                instance = CreateDefault(type);
            if (instance == null)
                return fsResult.Fail("Unable to create an instance of " + type);
            if (id != null)
                _deserializedRefs[id] = instance;
            return fsResult.Success;
        }

        private static fsResult Expected(fsData data, Type type, params fsDataType[] types)
        {
            return fsResult.Fail("Expected " + string.Join(" or ", types) + " for " + type + " but got " + data.Type + " in " + data);
        }

        private static fsResult DeserializePrimitive(fsData data, Type type, ref object instance)
        {
            if (type == typeof(bool))
            {
                if (!data.IsBool) return Expected(data, type, fsDataType.Boolean);
                instance = data.AsBool;
            }
            else if (type == typeof(string) || type == typeof(char))
            {
                if (!data.IsString) return Expected(data, type, fsDataType.String);
                string s = data.AsString;
                instance = type == typeof(string) ? s : (object)(s.Length > 0 ? s[0] : '\0');
            }
            else if (data.IsDouble)
                instance = Convert.ChangeType(data.AsDouble, type, CultureInfo.InvariantCulture);
            else if (data.IsInt64)
                instance = type == typeof(ulong) ? unchecked((ulong)data.AsInt64) : Convert.ChangeType(data.AsInt64, type, CultureInfo.InvariantCulture);
            // NaN and the infinities are printed as the strings "NaN", "Infinity" and "-Infinity".
            else if (data.IsString && (type == typeof(float) || type == typeof(double)))
                instance = Convert.ChangeType(double.Parse(data.AsString, CultureInfo.InvariantCulture), type, CultureInfo.InvariantCulture);
            else
                return Expected(data, type, fsDataType.Double, fsDataType.Int64);
            return fsResult.Success;
        }

        private static fsResult DeserializeEnum(fsData data, Type type, ref object instance)
        {
            if (data.IsInt64)
            {
                instance = Enum.ToObject(type, data.AsInt64);
                return fsResult.Success;
            }
            if (!data.IsString) return Expected(data, type, fsDataType.String, fsDataType.Int64);
            long value = 0;
            string[] names = Enum.GetNames(type);
            foreach (string part in data.AsString.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string name = part.Trim();
                if (Array.IndexOf(names, name) < 0)
                    return fsResult.Fail("Cannot find enum name " + name + " on type " + type);
                value |= Convert.ToInt64(Enum.Parse(type, name), CultureInfo.InvariantCulture);
            }
            instance = Enum.ToObject(type, value);
            return fsResult.Success;
        }

        // ---- Types ----

        private enum Kind { Primitive, Enum, Array, Collection, Dictionary, Object }

        private static readonly ConcurrentDictionary<Type, Kind> _kinds = new ConcurrentDictionary<Type, Kind>();

        private static Kind KindOf(Type type)
        {
            return _kinds.GetOrAdd(type, t =>
            {
                if (t.IsPrimitive || t == typeof(string) || t == typeof(decimal)) return Kind.Primitive;
                if (t.IsEnum) return Kind.Enum;
                if (t.IsArray) return Kind.Array;
                if (typeof(IDictionary).IsAssignableFrom(t)) return Kind.Dictionary;
                Type element = ElementType(t);
                if (element != null && t.GetMethod("Add", new[] { element }) != null) return Kind.Collection;
                return Kind.Object;
            });
        }

        private static Type ElementType(Type type)
        {
            if (type.IsArray) return type.GetElementType();
            Type enumerable = type.GetInterfaces().Concat(new[] { type })
                .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            return enumerable?.GetGenericArguments()[0];
        }

        private static Type[] KeyValueTypes(Type type)
        {
            Type dictionary = type.GetInterfaces().Concat(new[] { type })
                .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>));
            return dictionary != null ? dictionary.GetGenericArguments() : new[] { typeof(object), typeof(object) };
        }

        private static readonly ConcurrentDictionary<string, Type> _namedTypes = new ConcurrentDictionary<string, Type>();

        private static Type FindType(string name)
        {
            return _namedTypes.GetOrAdd(name, n => Type.GetType(n) ?? AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => a.GetType(n)).FirstOrDefault(t => t != null));
        }

        internal static object CreateDefault(Type type)
        {
            if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsAbstract || type.IsInterface || type == typeof(string)) return null;
            if (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(type, true);
            return RuntimeHelpers.GetUninitializedObject(type);
        }

        // ---- Members ----

        private sealed class Member
        {
            public FieldInfo Field;
            public PropertyInfo Property;
            public string JsonName;
            public Type StorageType;
            public Type Converter;

            public bool CanRead => Field != null || Property.GetGetMethod(true) != null;
            public object Read(object instance) { return Field != null ? Field.GetValue(instance) : Property.GetValue(instance); }

            public void Write(object instance, object value)
            {
                if (Field != null) Field.SetValue(instance, value);
                else if (Property.GetSetMethod(true) != null) Property.SetValue(instance, value);
            }
        }

        private static readonly ConcurrentDictionary<Type, List<Member>> _members = new ConcurrentDictionary<Type, List<Member>>();

        private static List<Member> Members(Type type)
        {
            return _members.GetOrAdd(type, CollectMembers);
        }

        private static List<Member> CollectMembers(Type type)
        {
            var members = new List<Member>();
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            // The engine's own base classes (Object, Component...) hold nothing a save keeps.
            for (Type t = type; t != null && t != typeof(object) && t.Namespace != "UnityEngine"; t = t.BaseType)
            {
                MemberInfo[] declared = t.GetMembers(flags);
                foreach (MemberInfo m in declared)
                {
                    if (!(m is FieldInfo || m is PropertyInfo) || m.IsDefined(typeof(fsIgnoreAttribute), true)) continue;
                    var property = m.GetCustomAttribute<fsPropertyAttribute>(true);
                    // Opt-in is found by an attribute's type name beginning with "SerializeField",
                    // so such an attribute from any namespace counts; FullSerializer's default
                    // config checks for the attribute types themselves.
                    bool optIn = property != null || m.GetCustomAttributes(true).Any(a => a.GetType().Name.StartsWith("SerializeField", StringComparison.Ordinal));

                    var member = new Member { JsonName = string.IsNullOrEmpty(property?.Name) ? m.Name : property.Name, Converter = property?.Converter };
                    if (m is FieldInfo f)
                    {
                        if ((f.Attributes & FieldAttributes.NotSerialized) != 0 || f.IsStatic || typeof(Delegate).IsAssignableFrom(f.FieldType) || f.IsDefined(typeof(CompilerGeneratedAttribute), false)) continue;
                        if (!optIn && !f.IsPublic) continue;
                        member.Field = f;
                        member.StorageType = f.FieldType;
                    }
                    else
                    {
                        var p = (PropertyInfo)m;
                        MethodInfo accessor = p.GetGetMethod(true) ?? p.GetSetMethod(true);
                        if (accessor.IsStatic || p.GetIndexParameters().Length > 0 || typeof(Delegate).IsAssignableFrom(p.PropertyType)) continue;
                        if (!optIn)
                        {
                            bool isAuto = declared.Any(d => d is FieldInfo && d.Name == "<" + p.Name + ">k__BackingField");
                            if (!p.CanRead || !p.CanWrite || p.GetGetMethod() == null || !isAuto) continue;
                        }
                        member.Property = p;
                        member.StorageType = p.PropertyType;
                    }
                    members.Add(member);
                }
            }
            return members;
        }
    }
}
