using System.Collections.Generic;
using UnityEngine;
using PageTurnEditor.Data;
using PageTurnEditor.Data.Banks;
using PageTurnEditor.Grid;
using PageTurnEditor.Flow;

namespace PageTurnEditor.Input
{
    /// <summary>
    /// Manages two-pin Turn card creation: placement state and pair linking.
    ///
    /// Flow:
    ///   1. StartCreation() → first Turn element created offscreen with PlacementGhost
    ///   2. First HandleClick() → first pin committed, second pin follows cursor
    ///   3. Second HandleClick() → second pin committed (unless blocked), pair linked
    ///   4. IsBlockedAt() blocks commit when second pin would land in the same bubble
    /// </summary>
    public class TurnCreationController
    {
        private StoryRegistry registry;
        private CardManager cardManager;
        private Camera mainCamera;

        /// <summary>
        /// Pins are created far off the canvas so they exist in the registry, with ids for the
        /// ghost and pairing, before they are placed.
        /// </summary>
        private static readonly Vector2 OffscreenPosition = new Vector2(-9999f, -9999f);

        private bool isPending;
        private string firstTurnId;
        private string secondTurnId;

        public bool IsPending => isPending;
        public string FirstTurnId => firstTurnId;
        public bool IsAwaitingSecondPin => isPending && secondTurnId != null;

        // Populated on HandleClick commit; null otherwise
        private string _completedSecondTurnId;
        public string ConsumeCompletedSecondTurnId()
        {
            var id = _completedSecondTurnId;
            _completedSecondTurnId = null;
            return id;
        }

        public TurnCreationController(StoryRegistry registry, CardManager cardManager, Camera camera)
        {
            this.registry = registry;
            this.cardManager = cardManager;
            this.mainCamera = camera;
        }

        public void RefreshDependencies(StoryRegistry registry, CardManager cardManager, Camera camera)
        {
            this.registry = registry;
            this.cardManager = cardManager;
            this.mainCamera = camera;
        }

        /// <summary>
        /// Begin first-pin placement. Creates the first Turn element offscreen
        /// and activates the PlacementGhost to follow the cursor.
        /// </summary>
        public void StartCreation()
        {
            // Clears any half-built pair first, so a restart never leaves an orphan Turn element
            // behind.
            Cancel();
            if (registry == null) return;

            var element = registry.CreateElementAt(ElementType.Turn, OffscreenPosition, null, null);
            if (element == null) return;
            firstTurnId = element.id;
            isPending = true;
            PlacementGhost.Instance?.Show(element.id, ElementType.Turn);
        }

        /// <summary>
        /// Cancel in-progress pin placement. Removes both pending Turn elements.
        /// </summary>
        public void Cancel()
        {
            if (firstTurnId != null)
                registry?.RemoveElement(firstTurnId);
            if (secondTurnId != null)
                registry?.RemoveElement(secondTurnId);
            firstTurnId = null;
            secondTurnId = null;
            isPending = false;
            PlacementGhost.Instance?.Hide();
        }

        /// <summary>
        /// Handle a left-click at an already-converted data position.
        /// First click: commits first pin, creates and shows second pin.
        /// Second click (if not blocked): commits second pin, ends placement.
        /// Returns list of committed element IDs for undo tracking.
        /// Returns empty list if blocked or not pending.
        /// </summary>
        public List<string> HandleClick(Vector2 mouseWorld)
        {
            var committed = new List<string>();
            if (!isPending || registry == null) return committed;

            if (secondTurnId == null)
            {
                var first = registry.GetElement(firstTurnId);
                // The first pin was removed elsewhere; placement is reset without creating the
                // second pin.
                if (first == null) { isPending = false; firstTurnId = null; return committed; }

                CommitPosition(first, mouseWorld);

                var second = registry.CreateElementAt(ElementType.Turn, OffscreenPosition, null, null);
                if (second != null)
                {
                    secondTurnId = second.id;
                    // Each pin stores the other's id, forming a two-way link made before the
                    // second pin is placed; Cancel removes both.
                    first.pairedTurnId = second.id;
                    second.pairedTurnId = first.id;
                }

                // Only the first id is returned on this click; the second pin is still offscreen
                // and is added to the undo list when it is committed.
                committed.Add(first.id);
                if (PlacementGhost.Instance != null && PlacementGhost.Instance.IsActive)
                {
                    // The visual rebuild and the showing of the second ghost wait until the drop
                    // animation ends, so the ghost isn't swapped mid-drop.
                    PlacementGhost.Instance.DropToPosition(mouseWorld, () =>
                    {
                        cardManager?.RebuildVisuals();
                        if (secondTurnId != null)
                            PlacementGhost.Instance?.Show(secondTurnId, ElementType.Turn);
                    });
                }
                else
                {
                    cardManager?.RebuildVisuals();
                    if (secondTurnId != null)
                        PlacementGhost.Instance?.Show(secondTurnId, ElementType.Turn);
                }
            }
            else
            {
                // A blocked click leaves all state untouched, so the user can click again
                // somewhere else.
                if (IsBlockedAt(mouseWorld)) return committed;

                var second = registry.GetElement(secondTurnId);
                if (second != null)
                {
                    CommitPosition(second, mouseWorld);
                    committed.Add(second.id);
                    // Stored for the caller to pick up once through ConsumeCompletedSecondTurnId.
                    _completedSecondTurnId = second.id;
                }

                if (PlacementGhost.Instance != null && PlacementGhost.Instance.IsActive)
                {
                    PlacementGhost.Instance.DropToPosition(mouseWorld, () =>
                    {
                        cardManager?.RebuildVisuals();
                        TurnThreadRenderer.Instance?.RebuildThreads();
                    });
                }
                else
                {
                    cardManager?.RebuildVisuals();
                    TurnThreadRenderer.Instance?.RebuildThreads();
                }
                // Saves both the bank and the registry only when the pair is finished, not after
                // the first pin.
                BankManagerBehaviour.Instance?.ScheduleSave();
                registry.Save();

                // Ids are cleared without removing elements, so a later Cancel keeps the committed
                // pair.
                isPending = false;
                firstTurnId = null;
                secondTurnId = null;
            }

            return committed;
        }

        /// <summary>
        /// Returns true if placing the second pin at dataPos would land in the
        /// same bubble as the first pin — which is not permitted.
        /// Always false during the first-pin phase.
        /// </summary>
        public bool IsBlockedAt(Vector2 dataPos)
        {
            if (!isPending || secondTurnId == null || firstTurnId == null) return false;

            var bm = BubbleManager.Instance;
            var firstElement = registry?.GetElement(firstTurnId);
            if (bm == null || firstElement == null) return false;

            // The bubble looked up by element id is preferred; the lookup by position is a
            // fallback for a pin not yet assigned to a bubble.
            var firstBubble = bm.GetBubbleForElement(firstTurnId)
                           ?? bm.GetBubbleAtPosition(firstElement.position);
            if (firstBubble == null) return false;

            var targetBubble = bm.GetBubbleAtPosition(dataPos);
            // Bubbles count as the same if they share a rootId, so nested bubbles under one root
            // also block. Clicking outside every bubble is allowed.
            return targetBubble != null && targetBubble.rootId == firstBubble.rootId;
        }

        /// <summary>
        /// Convenience: update ghost blocked state based on cursor position.
        /// </summary>
        public void UpdateGhostBlock(Vector2 dataPos)
        {
            PlacementGhost.Instance?.SetBlocked(IsBlockedAt(dataPos));
        }

        // ---- Helpers ----

        private void CommitPosition(Element element, Vector2 dataPosition)
        {
            element.position = dataPosition;
            var posData = BankManager.Instance?.ElementPositions.Get(element.id);
            // The bank entry is written only when the position actually changed, and is skipped
            // when it has no entry for this id.
            if (posData != null && (posData.position_x != dataPosition.x || posData.position_y != dataPosition.y))
            {
                posData.position_x = dataPosition.x;
                posData.position_y = dataPosition.y;
                BankManager.Instance.ElementPositions.Update(posData);
            }
        }

    }
}
