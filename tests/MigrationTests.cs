/*
 * Checks the layout migration run on opening a project: a sheet whose rows carry no branch id is
 * restacked along x from its beginning, with branch members set between beats; the original
 * positions file is copied once to a backup, and homecoming links to an element that does not
 * exist are dropped, while a sheet with a branch id is left as it is.
 */
using System.IO;
using System.Linq;
using PageTurnEditor.Data;
using PageTurnEditor.Data.Banks;
using Xunit;

namespace PageTurnEditor.Tests
{
    public class MigrationTests
    {
        const string LegacyPositions = """
            id,type,sheet_id,position_x,position_y,outgoing
            b,beginning,old,2,0,f1
            f1,frame,old,3,0,ch
            ch,choice,old,6,0,cc1;cc2
            cc1,choice_case,old,7,-1,d1
            cc2,choice_case,old,7,1,ds
            d1,dialogue,old,8,-1,d2
            d2,dialogue,old,9,-1,m
            ds,description,old,9,1,m
            m,frame,old,12,0,end
            end,end_of_chapter,old,15,0,
            """;

        static float X(StoryRegistry registry, string id) => registry.GetElement(id).position.x;

        [Fact]
        public void OpeningRestacksAWhiteboardSheetOnceAndPrunesStaleHomecomingLinks()
        {
            // Two rows on a second sheet, new, each with a trailing writer_x value; the next line
            // adds that column to the header, leaving the legacy rows without one.
            string positions = LegacyPositions + "\nn1,frame,new,50,0,n2,1\nn2,frame,new,52,3,,0\n";
            positions = positions.Replace("outgoing\n", "outgoing,writer_x\n");
            string folder = ProjectFolder.Write(
                ("element_positions.csv", positions),
                ("homecoming_links.csv", "id,source_id,homecoming_id\nstale,f1,h9\nkept,m,end\n"));

            StoryRegistry registry = ProjectFolderManager.OpenProject(folder);
            // Both saves run so that the files read back below hold the migrated values.
            registry.Save();
            BankManager.Instance.SaveAll();

            // Five beats over 20 units from the beginning's x; the longer branch has two members.
            Assert.Equal(new[] { 2f, 6f, 10f, 14f, 18f }, new[] { "b", "f1", "ch", "m", "end" }.Select(id => X(registry, id)));
            Assert.Equal(10f, X(registry, "cc1"));
            // ch sits at 10 and m at 14; the longer branch, cc1, d1 and d2, splits those 4 units
            // into three steps of 4/3, and ds on the shorter branch takes the same first step.
            Assert.Equal(10f + 4f / 3f, X(registry, "d1"), 4);
            Assert.Equal(10f + 8f / 3f, X(registry, "d2"), 4);
            Assert.Equal(10f + 4f / 3f, X(registry, "ds"), 4);
            // Members take the case that starts their branch; m, where the branches meet, has
            // none.
            Assert.Equal(new[] { "cc1", "cc1", "cc2", null }, new[] { "d1", "d2", "ds", "m" }.Select(id => registry.GetElement(id).branchId));
            // Only the old sheet moves; the new one, whose rows carry writer_x values, keeps 50
            // and 52.
            Assert.Equal(new[] { 50f, 52f }, new[] { "n1", "n2" }.Select(id => X(registry, id)));
            // The backup is the file exactly as it was before migration.
            Assert.Equal(positions, File.ReadAllText(Path.Combine(folder, "element_positions.pre-writer.csv")));

            var saved = new CSVBank<ElementPositionData>(Path.Combine(folder, "element_positions.csv"));
            Assert.Equal(18f, saved.Get("end").position_x);
            Assert.Equal("cc1", saved.Get("d2").branch_id);
            var links = new CSVBank<HomecomingLinkData>(Path.Combine(folder, "homecoming_links.csv"));
            // stale points at h9, which no row defines, so only kept survives.
            Assert.Equal(new[] { "kept" }, links.GetActive().Select(l => l.id));
        }

        [Fact]
        public void ASheetWithABranchIdIsLeftAloneAndNothingIsBackedUp()
        {
            // f carries branch id x, so neither row moves and no backup is written.
            string folder = ProjectFolder.Write(("element_positions.csv", "id,type,sheet_id,position_x,outgoing,branch_id\nb,beginning,s,3,f,\nf,frame,s,4,,x\n"));

            StoryRegistry registry = ProjectFolderManager.OpenProject(folder);

            Assert.Equal(new[] { 3f, 4f }, new[] { "b", "f" }.Select(id => X(registry, id)));
            Assert.False(File.Exists(Path.Combine(folder, "element_positions.pre-writer.csv")));
        }

        [Fact]
        public void WithoutABeginningTheHighestTurnDestinationLeadsTheSheet()
        {
            // Without a beginning the sheet starts at turn_4, the higher turn destination, and
            // steps of 5 follow its chain and then turn_2's: turn_4, fb, turn_2, fa.
            StoryRegistry registry = ProjectFolderManager.OpenProject(ProjectFolder.Write(("element_positions.csv", """
                id,type,sheet_id,position_x,outgoing,paired_turn_id
                turn_1,turn,,0,,turn_2
                turn_3,turn,,0,,turn_4
                turn_2,turn,s,5,fa,turn_1
                fa,frame,s,1,,
                turn_4,turn,s,9,fb,turn_3
                fb,frame,s,2,,
                """)));

            Assert.Equal(new[] { 9f, 14f, 19f, 24f }, new[] { "turn_4", "fb", "turn_2", "fa" }.Select(id => X(registry, id)));
        }

        [Fact]
        public void TheBackupKeepsTheFirstOriginals()
        {
            string folder = ProjectFolder.Write(("element_positions.csv", LegacyPositions));
            ProjectFolderManager.OpenProject(folder).Save();
            // Another project in between, so the first is checked again when it is reopened.
            ProjectFolderManager.OpenProject(ProjectFolder.Write());
            // The file is legacy again, now with b at x 7.
            File.WriteAllText(Path.Combine(folder, "element_positions.csv"), LegacyPositions.Replace(",2,0,", ",7,0,"));

            StoryRegistry registry = ProjectFolderManager.OpenProject(folder);

            Assert.Equal(7f, X(registry, "b"));
            // The reopening restacks from the new x of 7 but leaves the first backup untouched.
            Assert.Equal(LegacyPositions, File.ReadAllText(Path.Combine(folder, "element_positions.pre-writer.csv")));
        }
    }
}
