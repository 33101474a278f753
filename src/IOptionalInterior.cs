/// <summary>
/// An optional script on an interior's door that runs only while the interior has an event:
/// InteriorsManager switches it on when an event is attached and off when the event ends.
/// </summary>
public interface IOptionalInterior
{
    void SetActive(bool enabled);
}
