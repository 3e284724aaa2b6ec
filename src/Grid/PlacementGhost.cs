using System;
using UnityEngine;
using PageTurnEditor.Data;

namespace PageTurnEditor.Grid
{
    /// <summary>
    /// The card that follows the cursor while a new element waits to be placed.
    /// </summary>
    public class PlacementGhost : MonoBehaviour
    {
        public static PlacementGhost Instance;

        public bool IsActive { get; private set; }
        public bool IsBlocked { get; private set; }

        void Awake()
        {
            Instance = this;
        }

        public void Show(string elementId, ElementType type)
        {
            IsActive = true;
            IsBlocked = false;
        }

        public void Hide()
        {
            IsActive = false;
        }

        public void SetBlocked(bool blocked)
        {
            IsBlocked = blocked;
        }

        /// <summary>Lands the ghost at p, hides it and calls onLanded.</summary>
        public void DropToPosition(Vector2 p, Action onLanded)
        {
            transform.position = CoordinateMapper.DataToWorld(p, 0f);
            Hide();
            onLanded?.Invoke();
        }
    }
}
