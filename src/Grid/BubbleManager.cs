using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using PageTurnEditor.Data;

namespace PageTurnEditor.Grid
{
    /// <summary>A sheet's region on the canvas, in data space.</summary>
    public class Bubble
    {
        public string sheetId, rootId;
        public Vector2 min, max;
    }

    /// <summary>
    /// The bubbles of the sheets: each the box round its elements. A bubble lying inside another
    /// takes that one's rootId.
    /// </summary>
    public class BubbleManager : MonoBehaviour
    {
        // Half a card's length round the outermost elements.
        const float Margin = 0.5f;

        public static BubbleManager Instance;

        public StoryRegistry registry;

        void Awake()
        {
            Instance = this;
        }

        /// <summary>The bubble of the element's sheet, or null when it is on no sheet.</summary>
        public Bubble GetBubbleForElement(string id)
        {
            string sheetId = registry.GetElement(id)?.sheetId;
            return Bubbles().Find(b => b.sheetId == sheetId);
        }

        /// <summary>The innermost bubble holding p, or null.</summary>
        public Bubble GetBubbleAtPosition(Vector2 p)
        {
            return Bubbles().Where(b => Holds(b, p)).OrderBy(Area).FirstOrDefault();
        }

        List<Bubble> Bubbles()
        {
            List<Bubble> bubbles = registry.GetAllElements()
                .Where(e => !string.IsNullOrEmpty(e.sheetId))
                .GroupBy(e => e.sheetId)
                .Select(sheet => new Bubble
                {
                    sheetId = sheet.Key,
                    min = new Vector2(sheet.Min(e => e.position.x) - Margin, sheet.Min(e => e.position.y) - Margin),
                    max = new Vector2(sheet.Max(e => e.position.x) + Margin, sheet.Max(e => e.position.y) + Margin)
                })
                .OrderByDescending(Area)
                .ToList();
            // Larger bubbles come first, so an outer bubble has its root before the ones inside it.
            for (int i = 0; i < bubbles.Count; i++)
            {
                Bubble outer = bubbles.Take(i).FirstOrDefault(o => Holds(o, bubbles[i].min) && Holds(o, bubbles[i].max));
                bubbles[i].rootId = outer != null ? outer.rootId : bubbles[i].sheetId;
            }
            return bubbles;
        }

        static bool Holds(Bubble b, Vector2 p) => p.x >= b.min.x && p.x <= b.max.x && p.y >= b.min.y && p.y <= b.max.y;

        static float Area(Bubble b) => (b.max.x - b.min.x) * (b.max.y - b.min.y);
    }
}
