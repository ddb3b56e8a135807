using UnityEngine;

namespace Common.Warehouse
{
    /// <summary>
    /// Contains methods that can be used for different warehouses.
    /// </summary>
    public static class UtilityMethods
    {
        /// <summary>
        /// Rotates the hue by half a turn while keeping saturation and value, giving a contrasting
        /// colour for markings drawn on top of a coloured endpoint. A hue of 0.8 becomes 0.3.
        /// </summary>
        public static Color GetNegativeColor(Color color)
        {
            Color.RGBToHSV(color, out var h, out var s, out var v);
            return Color.HSVToRGB((h + 0.5f) % 1, s, v);
        }
    }
}
