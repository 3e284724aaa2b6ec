using UnityEngine;

namespace PageTurnEditor.Data.Banks
{
    /// <summary>
    /// The scene's hold on the open project's banks.
    /// </summary>
    public class BankManagerBehaviour : MonoBehaviour
    {
        public static BankManagerBehaviour Instance;

        void Awake()
        {
            Instance = this;
        }

        /// <summary>Saves every bank of the open project that changed.</summary>
        public void ScheduleSave()
        {
            BankManager.Instance?.SaveAll();
        }
    }
}
