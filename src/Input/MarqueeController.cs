/*
 * Drag selection over story elements: Start records the anchor point and a copy of the current
 * selection and creates a translucent quad. Each Update resizes the quad and returns that copy
 * joined with every element the rectangle overlaps. Finalize returns the same union, clears the
 * state and destroys the quad. Start must come before Update or Finalize, because both read the
 * anchor and the copy it stores.
 */
using UnityEngine;
using System.Collections.Generic;
using PageTurnEditor.Data;
using PageTurnEditor.Grid;
using PageTurnEditor.Core;

namespace PageTurnEditor.Input
{
    /// <summary>
    /// Manages marquee (drag-select) visual and element detection.
    /// </summary>
    public class MarqueeController
    {
        private StoryRegistry registry;
        private CardManager cardManager;

        // State
        private Vector2 startPos;
        private GameObject visual;
        private bool isActive;

        public bool IsActive => isActive;

        /// <summary>
        /// Replaced on each Start and cleared in Finalize; a marquee only adds to it, so dragging
        /// never deselects anything.
        /// </summary>
        private HashSet<string> preSelectedIds = new HashSet<string>();

        public MarqueeController(StoryRegistry registry, CardManager cardManager)
        {
            this.registry = registry;
            this.cardManager = cardManager;
        }

        /// <summary>
        /// Swaps the collaborators only; an active drag keeps its anchor, copied selection and
        /// quad.
        /// </summary>
        public void RefreshDependencies(StoryRegistry registry, CardManager cardManager)
        {
            this.registry = registry;
            this.cardManager = cardManager;
        }

        /// <summary>
        /// Start marquee selection. Captures current selection as pre-selected.
        /// </summary>
        public void Start(Vector2 worldPos, HashSet<string> currentSelectedIds)
        {
            startPos = worldPos;
            isActive = true;
            // Copied so that later changes to the caller's set do not alter the union.
            preSelectedIds = new HashSet<string>(currentSelectedIds);
            CreateVisual();
        }

        /// <summary>
        /// Update marquee during drag. Returns the combined selection.
        /// </summary>
        public HashSet<string> Update(Vector2 currentPos)
        {
            UpdateVisual(currentPos);

            var marqueeSelected = GetElementsInMarquee(currentPos);
            // The union is rebuilt from the copy on every call, so elements the rectangle leaves
            // drop out again. With {a} pre-selected, a box over b gives {a,b}; shrinking it off b
            // gives {a}.
            var combined = new HashSet<string>(preSelectedIds);
            foreach (var id in marqueeSelected)
            {
                combined.Add(id);
            }
            return combined;
        }

        /// <summary>
        /// Finalize marquee selection. Returns the final combined selection.
        /// </summary>
        public HashSet<string> Finalize(Vector2 currentPos)
        {
            // The quad is not resized here because it is destroyed below.
            var marqueeSelected = GetElementsInMarquee(currentPos);
            var combined = new HashSet<string>(preSelectedIds);
            foreach (var id in marqueeSelected)
            {
                combined.Add(id);
            }

            // Cleanup
            preSelectedIds.Clear();
            isActive = false;
            DestroyVisual();

            return combined;
        }

        private void CreateVisual()
        {
            // Stops a second quad from being made if Start runs twice without Finalize.
            if (visual != null) return;

            visual = GameObject.CreatePrimitive(PrimitiveType.Quad);
            visual.name = "MarqueeSelection";

            // The collider is removed so the quad takes no part in collider hit tests.
            var col = visual.GetComponent<Collider>();
            if (col != null) Object.Destroy(col);

            var mr = visual.GetComponent<MeshRenderer>();
            var m = new Material(Shader.Find("Sprites/Default"));
            m.color = new Color(Palette.OffWhite.r, Palette.OffWhite.g, Palette.OffWhite.b, 0.3f);
            mr.material = m;

            visual.transform.position = CoordinateMapper.DataToWorld(startPos, 0.05f);
            // Zero scale keeps the quad invisible until the first Update.
            visual.transform.localScale = Vector3.zero;
        }

        private void UpdateVisual(Vector2 currentPos)
        {
            if (visual == null) return;

            float xMin = Mathf.Min(startPos.x, currentPos.x);
            float xMax = Mathf.Max(startPos.x, currentPos.x);
            float yMin = Mathf.Min(startPos.y, currentPos.y);
            float yMax = Mathf.Max(startPos.y, currentPos.y);
            float sizeX = xMax - xMin;
            float sizeY = yMax - yMin;
            Vector2 center = new Vector2((xMin + xMax) / 2f, (yMin + yMax) / 2f);

            visual.transform.position = CoordinateMapper.DataToWorld(center, 0.05f);
            // Local x takes the data-y extent and local y the data-x extent. Dragging from (0,0)
            // to (4,2) gives centre (2,1) and scale (2,4,1).
            visual.transform.localScale = new Vector3(sizeY, sizeX, 1f);
        }

        private void DestroyVisual()
        {
            if (visual != null)
            {
                // The material was made for this quad in CreateVisual, so it goes with it.
                Object.Destroy(visual.GetComponent<MeshRenderer>().material);
                Object.Destroy(visual);
                visual = null;
            }
        }

        private HashSet<string> GetElementsInMarquee(Vector2 currentPos)
        {
            var selected = new HashSet<string>();

            // Without a registry the marquee adds nothing, so the caller gets back only the copied
            // selection.
            if (registry == null) return selected;

            float selectMinX = Mathf.Min(startPos.x, currentPos.x);
            float selectMaxX = Mathf.Max(startPos.x, currentPos.x);
            float selectMinY = Mathf.Min(startPos.y, currentPos.y);
            float selectMaxY = Mathf.Max(startPos.y, currentPos.y);

            foreach (var element in registry.GetAllElements())
            {
                Vector2 size = cardManager?.GetElementSize(element.id) ?? CardManager.DefaultSize;
                // The size components are swapped in the same way as in UpdateVisual: size.y spans
                // data x.
                float halfW = size.y / 2f;
                float halfH = size.x / 2f;

                float eMinX = element.position.x - halfW;
                float eMaxX = element.position.x + halfW;
                float eMinY = element.position.y - halfH;
                float eMaxY = element.position.y + halfH;

                // The edges are inclusive, so touching counts. A zero-area box from a click with
                // no drag still selects any element covering that point.
                bool overlaps = eMaxX >= selectMinX && eMinX <= selectMaxX &&
                                eMaxY >= selectMinY && eMinY <= selectMaxY;

                if (overlaps)
                {
                    selected.Add(element.id);
                }
            }

            return selected;
        }
    }
}
