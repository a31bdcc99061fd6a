namespace ni.serialization
{
    /// <summary>Marker for serializer types (JsonSerializer).</summary>
    public interface ISerializer
    {
    }
}
