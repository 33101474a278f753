namespace RenleRa.Json.Examples
{
    /// <summary>
    /// The kind of object a sample model describes; the samples only use BaseClass.
    /// </summary>
    public enum JNObjectType
    {
        BaseClass
    }
}
