/*
 * Checks drag selection over frames at data x 0, 3 and 10, plus a suspended one at x 1, each card
 * at the default size: the result is the cards the drag overlaps joined with the set it started
 * with.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using PageTurnEditor.Data;
using PageTurnEditor.Grid;
using PageTurnEditor.Input;
using Xunit;

namespace PageTurnEditor.Tests
{
    public class MarqueeTests
    {
        static MarqueeController OpenMarquee()
        {
            StoryRegistry registry = ProjectFolderManager.OpenProject(ProjectFolder.Write(("element_positions.csv",
                "id,type,position_x,position_y,suspended\na,frame,0,0,false\nb,frame,3,0,false\nc,frame,10,0,false\nhidden,frame,1,0,true\n")));
            var cards = new CardManager(registry);
            cards.RebuildVisuals();
            return new MarqueeController(registry, cards);
        }

        static string[] Sorted(HashSet<string> ids) => ids.OrderBy(id => id).ToArray();

        [Fact]
        public void ADragSelectsTheCardsItOverlapsBesideThePreSelection()
        {
            MarqueeController marquee = OpenMarquee();

            marquee.Start(new Vector2(-1f, -1f), new HashSet<string> { "picked" });
            // Data x -1 to 4 takes a and b but not c, and the suspended frame at x 1 stays out
            // though it lies inside.
            Assert.Equal(new[] { "a", "b", "picked" }, Sorted(marquee.Update(new Vector2(4f, 1f))));
            // The quad lies over the drag, its axes crosswise to the data's.
            Transform quad = GameObject.Find("MarqueeSelection").transform;
            // Data centre (1.5, 0) and extent (5, 2) turn into world position (0, 1.5) and scale
            // (2, 5).
            Assert.Equal((0f, 1.5f, 2f, 5f), (quad.position.x, quad.position.y, quad.localScale.x, quad.localScale.y));
            Assert.Equal(new[] { "a", "b", "picked" }, Sorted(marquee.Finalize(new Vector2(4f, 1f))));
            Assert.Null(GameObject.Find("MarqueeSelection"));
        }

        /// <summary>
        /// A 1 by 0.7 card, laid crosswise, reaches 0.35 along data x and 0.5 along data y; an edge
        /// that only touches still selects.
        /// </summary>
        [Theory]
        [InlineData(0.35f, -5f, 2f, 5f, true)]
        [InlineData(0.36f, -5f, 2f, 5f, false)]
        [InlineData(-2f, 0.5f, 2f, 5f, true)]
        [InlineData(-2f, 0.51f, 2f, 5f, false)]
        public void ACardReachesHalfItsWorldHeightAlongDataXAndHalfItsWidthAlongDataY(float x0, float y0, float x1, float y1, bool selected)
        {
            MarqueeController marquee = OpenMarquee();

            marquee.Start(new Vector2(x0, y0), new HashSet<string>());

            Assert.Equal(selected, marquee.Finalize(new Vector2(x1, y1)).Contains("a"));
        }

        [Fact]
        public void ACardTheMarqueeLeavesDropsOutButThePreSelectionStays()
        {
            MarqueeController marquee = OpenMarquee();

            marquee.Start(new Vector2(2f, -1f), new HashSet<string> { "c" });
            Assert.Equal(new[] { "b", "c" }, Sorted(marquee.Update(new Vector2(4f, 1f))));

            // Shrinking to x 2 to 2.2 no longer reaches b, whose card spans x 2.65 to 3.35, so b
            // drops while c, picked before the drag, stays.
            Assert.Equal(new[] { "c" }, Sorted(marquee.Update(new Vector2(2.2f, -0.5f))));
            marquee.Finalize(new Vector2(2.2f, -0.5f));
        }
    }
}
