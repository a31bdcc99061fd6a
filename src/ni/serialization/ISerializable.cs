namespace ni.serialization
{
    /// <summary>An object that writes itself to and reads itself from a JsonSerializer (one JSON object).</summary>
    public interface ISerializable
    {
        void serialize(JsonSerializer serializer);

        void unSerialize(JsonSerializer serializer);
    }
}
