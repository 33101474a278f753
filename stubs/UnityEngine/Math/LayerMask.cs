// Stand-in for the engine's UnityEngine.LayerMask: the project's fixed table of layer names, and masks made from them.
namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's LayerMask, this stub holds no value and has no int conversions.
    /// </summary>
    public struct LayerMask
    {
        static readonly string[] s_Names = new string[32];

        static LayerMask()
        {
            s_Names[0] = "Default";
            s_Names[1] = "TransparentFX";
            s_Names[2] = "Ignore Raycast";
            s_Names[4] = "Water";
            s_Names[5] = "UI";
            s_Names[8] = "People";
            s_Names[9] = "Shadow";
        }

        public static string LayerToName(int layer) =>
            layer >= 0 && layer < 32 && s_Names[layer] != null ? s_Names[layer] : "";

        public static int NameToLayer(string layerName)
        {
            for (int i = 0; i < 32; i++)
                if (s_Names[i] != null && s_Names[i] == layerName) return i;
            return -1;
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer != -1) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
