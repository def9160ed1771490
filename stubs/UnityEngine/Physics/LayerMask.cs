// Part of the plain engine stand-in (assembly UnityEngine): stands in for the engine's LayerMask
// and its layer-name table (the project's layer settings). The table holds the engine's built-in
// names; StandInLayers names the others.
namespace UnityEngine
{
    public struct LayerMask
    {
        int mask_;

        public int value
        {
            get { return mask_; }
            set { mask_ = value; }
        }

        public static implicit operator int(LayerMask mask)
        {
            return mask.mask_;
        }

        public static implicit operator LayerMask(int mask)
        {
            return new LayerMask { mask_ = mask };
        }

        public static int NameToLayer(string layerName)
        {
            for (int i = 0; i < StandInLayers.Names.Length; ++i)
            {
                if (!string.IsNullOrEmpty(StandInLayers.Names[i]) && StandInLayers.Names[i] == layerName)
                {
                    return i;
                }
            }
            return -1;
        }

        public static string LayerToName(int layer)
        {
            if (layer < 0 || StandInLayers.Names.Length <= layer)
            {
                return "";
            }
            return StandInLayers.Names[layer] ?? "";
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            if (layerNames != null)
            {
                foreach (var name in layerNames)
                {
                    var layer = NameToLayer(name);
                    if (layer != -1)
                    {
                        mask |= 1 << layer;
                    }
                }
            }
            return mask;
        }
    }

    /// <summary>
    /// Stand-in only: the 32 layer names the engine reads from the project's settings.
    /// </summary>
    public static class StandInLayers
    {
        internal static readonly string[] Names = NewTable();

        static string[] NewTable()
        {
            var names = new string[32];
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
            return names;
        }

        public static void SetLayerName(int layer, string name)
        {
            Names[layer] = name;
        }
    }
}
