/*
 * Checks placing a page turn as two pins on two sheets: the first click makes one turn, the second
 * makes its pair and saves both, and the second pin is refused anywhere within the first pin's
 * root bubble.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using PageTurnEditor.Data;
using PageTurnEditor.Data.Banks;
using PageTurnEditor.Flow;
using PageTurnEditor.Grid;
using PageTurnEditor.Input;
using Xunit;

namespace PageTurnEditor.Tests
{
    public class TurnCreationTests
    {
        // Sheet a, sheet inner lying within a, and sheet b far off.
        const string Sheets = """
            id,type,sheet_id,position_x,position_y,writer_x
            a1,frame,a,0,0,1
            a2,frame,a,4,2,0
            i1,frame,inner,1,1,1
            i2,frame,inner,2,1,0
            b1,frame,b,40,0,1
            b2,frame,b,44,2,0
            """;

        /// <summary>
        /// AddComponent runs Awake at once, so the ghost, bubble manager and thread renderer have
        /// set their static Instance before the controller is built; the registry fields are set
        /// right after.
        /// </summary>
        static TurnCreationController Open(string folder, out StoryRegistry registry)
        {
            registry = ProjectFolderManager.OpenProject(folder);
            var editor = new GameObject("Editor");
            editor.AddComponent<BankManagerBehaviour>();
            editor.AddComponent<PlacementGhost>();
            editor.AddComponent<BubbleManager>().registry = registry;
            editor.AddComponent<TurnThreadRenderer>().registry = registry;
            return new TurnCreationController(registry, new CardManager(registry), editor.AddComponent<Camera>());
        }

        [Fact]
        public void TwoClicksOnTwoSheetsMakeASavedPairWithItsThread()
        {
            string folder = ProjectFolder.Write(("element_positions.csv", Sheets));
            TurnCreationController controller = Open(folder, out _);

            controller.StartCreation();
            // (3, 2) lies in sheet a but outside inner; (42, 1) lies in b.
            Assert.Equal(new[] { "turn_1" }, controller.HandleClick(new Vector2(3f, 2f)));
            Assert.Equal(new[] { "turn_2" }, controller.HandleClick(new Vector2(42f, 1f)));

            Assert.False(controller.IsPending);
            var positions = new CSVBank<ElementPositionData>(Path.Combine(folder, "element_positions.csv"));
            ElementPositionData first = positions.Get("turn_1"), second = positions.Get("turn_2");
            // Each saved turn keeps its click position and names the other as its pair.
            Assert.Equal(("turn", 3f, 2f, "turn_2"), (first.type, first.position_x, first.position_y, first.paired_turn_id));
            Assert.Equal(("turn", 42f, 1f, "turn_1"), (second.type, second.position_x, second.position_y, second.paired_turn_id));
            Assert.Equal(new[] { "turn_1", "turn_2" }, new CSVBank<TurnData>(Path.Combine(folder, "turns.csv")).GetActive().Select(t => t.id));
            Assert.NotNull(GameObject.Find("TurnThread turn_1 turn_2"));
        }

        [Fact]
        public void TheSecondPinIsBlockedAnywhereUnderTheFirstPinsRootBubbleAndCancelRemovesBoth()
        {
            TurnCreationController controller = Open(ProjectFolder.Write(("element_positions.csv", Sheets)), out StoryRegistry registry);
            controller.StartCreation();
            controller.HandleClick(new Vector2(3f, 2f));

            // With the 0.5 margin, a's bubble spans x -0.5 to 4.5 and y -0.5 to 2.5, and inner's
            // (x 0.5 to 2.5, y 0.5 to 1.5) lies within it, so both (0, 0) and (1.5, 1) fall under
            // root a.
            Assert.True(controller.IsBlockedAt(new Vector2(0f, 0f)));
            Assert.True(controller.IsBlockedAt(new Vector2(1.5f, 1f)));
            Assert.False(controller.IsBlockedAt(new Vector2(20f, 20f)));
            Assert.False(controller.IsBlockedAt(new Vector2(42f, 1f)));
            // A click on a blocked spot adds nothing and keeps waiting for the second pin.
            Assert.Empty(controller.HandleClick(new Vector2(1.5f, 1f)));
            Assert.True(controller.IsAwaitingSecondPin);

            // Cancelling removes the first turn from both the registry and the position bank.
            controller.Cancel();
            Assert.DoesNotContain(registry.GetAllElementsEverywhere(), e => e.elementType == ElementType.Turn);
            Assert.DoesNotContain(BankManager.Instance.ElementPositions.GetActive(), p => p.type == "turn");
        }
    }
}
