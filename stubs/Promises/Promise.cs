// Stand-in for the Promises library: the game only imports the namespace and calls nothing from it.
namespace Promises
{
    public class Promise
    {
    }
}
