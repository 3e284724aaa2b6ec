/*
 * Holds one shared, fully opaque off-white colour as a static constant.
 */
using UnityEngine;

namespace PageTurnEditor.Core
{
    public static class Palette
    {
        public static readonly Color OffWhite = new Color(0.96f, 0.94f, 0.89f, 1f);
    }
}
