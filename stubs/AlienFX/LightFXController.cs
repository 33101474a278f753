// Stand-in for the AlienFX lighting SDK wrapper (AlienFXManagedWrapper): no device here, so initialisation reports no devices and calls do nothing.
namespace AlienFXManagedWrapper
{
    public enum LFX_Result
    {
        LFX_Success = 0,
        LFX_Error_NoInit = 2,
        LFX_Error_NoDevs = 3,
    }

    public enum LFX_Position : uint
    {
        LFX_All = 0x07FFFFFF,
    }

    public interface ILightFXController
    {
        LFX_Result LFX_Initialize();
        LFX_Result LFX_Release();
        LFX_Result LFX_Reset();
        LFX_Result LFX_Update();
        LFX_Result LFX_Light(LFX_Position position, uint color);
    }

    public class LightFXController : ILightFXController
    {
        /// <summary>
        /// Always no devices here; the real wrapper queries the installed devices.
        /// </summary>
        public LFX_Result LFX_Initialize()
        {
            return LFX_Result.LFX_Error_NoDevs;
        }

        public LFX_Result LFX_Release()
        {
            return LFX_Result.LFX_Success;
        }

        public LFX_Result LFX_Reset()
        {
            return LFX_Result.LFX_Error_NoInit;
        }

        public LFX_Result LFX_Update()
        {
            return LFX_Result.LFX_Error_NoInit;
        }

        public LFX_Result LFX_Light(LFX_Position position, uint color)
        {
            return LFX_Result.LFX_Error_NoInit;
        }
    }
}
