using System.Collections.Generic;
using FullSerializer;

namespace CityBoard.Serialization
{
    /// <summary>
    /// Base of the save converters: a direct converter for one model type, writing it as a dictionary
    /// of short keys. The NullSafe helpers leave a null member out of the file and read a missing or
    /// null key back as the default value, so optional members cost nothing.
    /// </summary>
    public abstract class CustomConverter<TModel> : fsDirectConverter<TModel>
    {
        protected fsResult NullSafeSerialize<TMember>(Dictionary<string, fsData> serialized, string key, TMember value)
        {
            if (value == null)
            {
                return fsResult.Success;
            }
            return SerializeMember(serialized, null, key, value);
        }

        protected fsResult NullSafeDeserialize<TMember>(Dictionary<string, fsData> data, string key, out TMember value)
        {
            fsData memberData;
            if (!data.TryGetValue(key, out memberData) || memberData.IsNull)
            {
                value = default(TMember);
                return fsResult.Success;
            }
            return DeserializeMember(data, null, key, out value);
        }
    }
}
