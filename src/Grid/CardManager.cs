using System.Collections.Generic;
using UnityEngine;
using PageTurnEditor.Data;

namespace PageTurnEditor.Grid
{
    /// <summary>
    /// The card objects of the elements on the canvas, one each, named after the element.
    /// </summary>
    public class CardManager
    {
        public static readonly Vector2 DefaultSize = new Vector2(1f, 0.7f);

        readonly StoryRegistry registry;
        readonly Dictionary<string, GameObject> cards = new Dictionary<string, GameObject>();

        public CardManager(StoryRegistry registry)
        {
            this.registry = registry;
        }

        public void RebuildVisuals()
        {
            foreach (GameObject card in cards.Values) Object.Destroy(card);
            cards.Clear();
            foreach (Element element in registry.GetAllElements())
            {
                GameObject card = GameObject.CreatePrimitive(PrimitiveType.Quad);
                card.name = element.id;
                card.transform.position = CoordinateMapper.DataToWorld(element.position, 0f);
                card.transform.localScale = new Vector3(DefaultSize.x, DefaultSize.y, 1f);
                cards[element.id] = card;
            }
        }

        /// <summary>The card's world size; (1, 0.7) for an element that has no card.</summary>
        public Vector2 GetElementSize(string id)
        {
            if (!cards.TryGetValue(id, out GameObject card)) return DefaultSize;
            return new Vector2(card.transform.localScale.x, card.transform.localScale.y);
        }
    }
}
