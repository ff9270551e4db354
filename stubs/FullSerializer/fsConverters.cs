// Stands in for FullSerializer's converter and processor bases: fsBaseConverter, fsDirectConverter(<TModel>), fsObjectProcessor.
using System;
using System.Collections.Generic;

namespace FullSerializer
{
    public abstract class fsBaseConverter
    {
        public fsSerializer Serializer;

        /// <summary>
        /// Builds a default instance for any storage type in this stub, unlike FullSerializer,
        /// whose base CreateInstance throws InvalidOperationException for a type that requests
        /// cycle support and otherwise returns the storage type itself.
        /// </summary>
        public virtual object CreateInstance(fsData data, Type storageType)
        {
            return fsSerializer.CreateDefault(storageType);
        }

        public virtual bool RequestCycleSupport(Type storageType)
        {
            return storageType != typeof(string) && (storageType.IsClass || storageType.IsInterface);
        }

        public virtual bool RequestInheritanceSupport(Type storageType)
        {
            return storageType.IsSealed == false;
        }

        public abstract fsResult TrySerialize(object instance, out fsData serialized, Type storageType);

        public abstract fsResult TryDeserialize(fsData data, ref object instance, Type storageType);

        protected fsResult FailExpectedType(fsData data, params fsDataType[] types)
        {
            return fsResult.Fail(GetType().Name + " expected one of " + string.Join(", ", types) + " but got " + data.Type + " in " + data);
        }

        protected fsResult CheckType(fsData data, fsDataType type)
        {
            return data.Type == type ? fsResult.Success : FailExpectedType(data, type);
        }

        protected fsResult CheckKey(Dictionary<string, fsData> data, string key, out fsData subitem)
        {
            if (data.TryGetValue(key, out subitem) == false)
                return fsResult.Fail(GetType().Name + " requires a <" + key + "> key in the data " + new fsData(data));
            return fsResult.Success;
        }

        protected fsResult SerializeMember<T>(Dictionary<string, fsData> data, Type overrideConverterType, string name, T value)
        {
            fsData memberData;
            var result = Serializer.TrySerialize(typeof(T), overrideConverterType, value, out memberData);
            if (result.Succeeded) data[name] = memberData;
            return result;
        }

        protected fsResult DeserializeMember<T>(Dictionary<string, fsData> data, Type overrideConverterType, string name, out T value)
        {
            fsData memberData;
            if (data.TryGetValue(name, out memberData) == false)
            {
                value = default(T);
                return fsResult.Fail("Unable to find member \"" + name + "\"");
            }
            object storage = null;
            var result = Serializer.TryDeserialize(memberData, typeof(T), overrideConverterType, ref storage);
            value = (T)storage;
            return result;
        }
    }

    /// <summary>A converter for exactly one type, chosen before any other converter.</summary>
    public abstract class fsDirectConverter : fsBaseConverter
    {
        public abstract Type ModelType { get; }
    }

    public abstract class fsDirectConverter<TModel> : fsDirectConverter
    {
        public override Type ModelType => typeof(TModel);

        public sealed override fsResult TrySerialize(object instance, out fsData serialized, Type storageType)
        {
            var serializedDictionary = new Dictionary<string, fsData>(StringComparer.Ordinal);
            var result = DoSerialize((TModel)instance, serializedDictionary);
            serialized = new fsData(serializedDictionary);
            return result;
        }

        public sealed override fsResult TryDeserialize(fsData data, ref object instance, Type storageType)
        {
            var result = fsResult.Success;
            if ((result += CheckType(data, fsDataType.Object)).Failed) return result;
            var obj = (TModel)instance;
            result += DoDeserialize(data.AsDictionary, ref obj);
            instance = obj;
            return result;
        }

        protected abstract fsResult DoSerialize(TModel model, Dictionary<string, fsData> serialized);

        protected abstract fsResult DoDeserialize(Dictionary<string, fsData> data, ref TModel model);
    }

    /// <summary>Hooks into (de)serialization of the types it can process.</summary>
    public abstract class fsObjectProcessor
    {
        public virtual bool CanProcess(Type type) { throw new NotImplementedException(); }

        /// <summary>
        /// This is the stub's only processor hook; FullSerializer's processors also get
        /// OnBeforeSerialize, OnAfterSerialize, OnBeforeDeserializeAfterInstanceCreation and
        /// OnAfterDeserialize.
        /// </summary>
        public virtual void OnBeforeDeserialize(Type storageType, ref fsData data) { }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class fsPropertyAttribute : Attribute
    {
        public string Name;
        public Type Converter;

        public fsPropertyAttribute() : this(string.Empty) { }
        public fsPropertyAttribute(string name) { Name = name; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class fsIgnoreAttribute : Attribute { }
}
