// Stand-in for the engine's UnityEngine.Rendering.GraphicsDeviceType: the graphics API kinds the game asks about.
namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType
    {
        Null = 4,
        OpenGLES2 = 8,
        OpenGLES3 = 11,
        OpenGLCore = 17
    }
}
