using UnityEngine;

namespace PageTurnEditor.Grid
{
    /// <summary>
    /// Data space to world space. The axes run crosswise: data x along world y, data y along world x.
    /// </summary>
    public static class CoordinateMapper
    {
        public static Vector3 DataToWorld(Vector2 data, float z) => new Vector3(data.y, data.x, z);
    }
}
