// Stand-in for the Logitech LED keyboard SDK wrapper (LedCSharp.LogitechGSDK): no device here, so init fails and calls do nothing.
namespace LedCSharp
{
    public static class LogitechGSDK
    {
        public static bool LogiLedInit()
        {
            return false;
        }

        public static bool LogiLedSaveCurrentLighting()
        {
            return false;
        }

        public static bool LogiLedSetLighting(int redPercentage, int greenPercentage, int bluePercentage)
        {
            return false;
        }

        public static bool LogiLedRestoreLighting()
        {
            return false;
        }

        public static void LogiLedShutdown()
        {
        }
    }
}
