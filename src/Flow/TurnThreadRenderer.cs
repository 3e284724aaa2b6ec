using System.Collections.Generic;
using UnityEngine;
using PageTurnEditor.Data;

namespace PageTurnEditor.Flow
{
    /// <summary>
    /// The threads between the two pins of each placed page turn.
    /// </summary>
    public class TurnThreadRenderer : MonoBehaviour
    {
        public static TurnThreadRenderer Instance;

        public StoryRegistry registry;

        readonly List<GameObject> threads = new List<GameObject>();

        void Awake()
        {
            Instance = this;
        }

        /// <summary>One thread object per pair of turns on the canvas that list each other.</summary>
        public void RebuildThreads()
        {
            foreach (GameObject thread in threads) Object.Destroy(thread);
            threads.Clear();
            foreach (Element turn in registry.GetAllElements())
            {
                if (turn.elementType != ElementType.Turn || string.IsNullOrEmpty(turn.pairedTurnId)) continue;
                Element pair = registry.GetElement(turn.pairedTurnId);
                if (pair == null || pair.suspended || pair.pairedTurnId != turn.id || Element.TurnIdCompare(turn.id, pair.id) > 0) continue;
                threads.Add(new GameObject("TurnThread " + turn.id + " " + pair.id));
            }
        }
    }
}
