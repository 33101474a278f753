// Stand-in for the engine's UnityEngine.Playables namespace: a file imports it; only its play-state enum is given.
namespace UnityEngine.Playables
{
    public enum PlayState { }
}
