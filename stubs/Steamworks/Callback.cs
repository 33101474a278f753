// Stand-in for the Steamworks.NET Callback<T>: a registered callback holder; no Steam client runs here, so it never fires.
namespace Steamworks
{
    public sealed class Callback<T>
    {
    }
}
