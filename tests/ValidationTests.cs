/*
 * Checks ValidationEngine.RunAll on a project with one planted finding per check, then page-turn
 * reachability, the else-case rule for forks, severed chapter endings and the report with no
 * project open.
 */
using System.Collections.Generic;
using System.Linq;
using PageTurnEditor.Data;
using PageTurnEditor.Data.Banks;
using PageTurnEditor.Export;
using PageTurnEditor.Flow;
using Xunit;

namespace PageTurnEditor.Tests
{
    public class ValidationTests
    {
        [Fact]
        public void RunAllReportsEachFaultUnderItsChapter()
        {
            // ch1 carries the findings, ch2 is a clean chapter whose flow b2, f2, e4 is whole, and
            // ch3 has no beginning.
            string folder = ProjectFolder.Write(
                ("chapter_config.csv", "id,default_language,supported_languages\nch1,english,english;french\nch2,english,english\nch3,,english\n"),
                ("element_positions.csv", """
                    id,type,sheet_id,outgoing,paired_turn_id
                    b1,beginning,s1,f1;d1;d2;snd1;snd2;snd3;snd4;snd5;a1;ev1;ev2;c1;r1;r2;turn_1,
                    f1,frame,s1,,
                    d1,dialogue,s1,,
                    d2,dialogue,s1,,
                    snd1,sound,s1,,
                    snd2,sound,s1,,
                    snd3,sound,s1,,
                    snd4,sound,s1,,
                    snd5,sound,s1,,
                    a1,action,s1,,
                    ev1,evaluate,s1,ec1,
                    ec1,evaluate_case,s1,,
                    ev2,evaluate,s1,ec2,
                    ec2,evaluate_case,s1,,
                    c1,choice,s1,cc1,
                    cc1,choice_case,s1,,
                    r1,risk,s1,rc1,
                    rc1,risk_case,s1,,
                    r2,risk,s1,,
                    turn_1,turn,,,turn_2
                    turn_2,turn,,e1;e2;e3,turn_1
                    e1,end_of_chapter,s1,,
                    e2,end_of_chapter,s1,,
                    e3,end_of_chapter,s1,,
                    b_lonely,beginning,s1,,
                    turn_3,turn,,,turn_4
                    turn_4,turn,,,turn_3
                    orphan,frame,,,
                    b2,beginning,s2,f2,
                    f2,frame,s2,e4,
                    e4,end_of_chapter,s2,,
                    """),
                ("beginnings.csv", "id,chapter\nb1,ch1\nb_lonely,ch1\nb2,ch2\n"),
                ("turns.csv", "id,chapter\nturn_1,ch1\nturn_2,ch1\nturn_3,ch1\nturn_4,ch1\n"),
                ("sounds.csv", "id,chapter,audio_id\nsnd1,,\nsnd2,ch1,ghost\nsnd3,ch1,door\nsnd4,ch1,bell\nsnd5,ch1,music\n"),
                ("audio_manager.csv", "id,uri\ndoor,door.wav\nbell,bell.wav\n"),
                ("audio/bell.wav", "RIFF"),
                ("frames.csv", "id,chapter,text_id\nf1,ch1,\norphan,ch1,t_f\nf2,ch2,t_two\n"),
                ("dialogues.csv", "id,chapter,text_id\nd1,ch1,t_missing\nd2,ch1,t_long\n"),
                ("actions.csv", "id,chapter,global\na1,ch1,g_nope\n"),
                ("evaluates.csv", "id,chapter\nev1,ch1\nev2,ch1\n"),
                ("evaluate_cases.csv", "id,chapter,is_else\nec1,ch1,false\nec2,ch1,true\n"),
                ("evaluate_conditions.csv", "id,parent_id,key_event,global\ncond1,ec1,true,gone\n"),
                ("choices.csv", "id,chapter,prompt_text_id\nc1,ch1,t_c\n"),
                ("choice_cases.csv", "id,chapter,text_id\ncc1,ch1,t_cc\n"),
                ("risks.csv", "id,chapter,prompt_text_id\nr1,ch1,t_r\nr2,ch1,t_r\n"),
                ("risk_cases.csv", "id,chapter,text_id,weight\nrc1,ch1,t_rc,0\n"),
                ("globals.csv", "id,description\ng_unused,Never read\n"),
                ("eocs.csv", "id,chapter,name\ne1,ch1,Loop\ne2,ch1,Open\ne3,ch1,On\ne4,ch2,Last\n"),
                ("chapter_links.csv", "id,target_chapter\ne1,ch1\ne3,ch2\ne4,epilogue\n"),
                ("language_english.csv", $"id,text\nt_f,Fog.\nt_long,{new string('a', 201)}\nt_c,\"Left, or right?\"\nt_cc,Left\nt_r,Roll\nt_rc,Six\nt_two,Dawn.\nt_unused,Cut line\n"),
                ("language_french.csv", "id,text\nt_f,Brouillard.\n"));
            ProjectFolderManager.OpenProject(folder);

            // Reading the rows: e1 links back to its own ch1 and e2 to nothing; ev2's only case is
            // an else and r2 has no case; t_long runs 201 characters; snd1 has no audio, snd2's
            // ghost is not in the audio manager and snd3's door.wav was never written.
            List<ValidationReport.Entry> entries = ValidationEngine.RunAll().Entries;

            // Each finding becomes code and element id; Distinct folds repeats, and a finding with
            // no element reads as the code and a space.
            string[] inChapter(string chapter) => entries.Where(e => e.chapterId == chapter).Select(e => e.code + " " + e.elementId).Distinct().OrderBy(s => s).ToArray();
            // Further: a1 reads g_nope and cond1 reads gone, neither in globals; d1's t_missing is
            // not in English and f1 has no text; French lacks most lines; orphan sits on no sheet;
            // rc1 weighs 0; turn_3 and turn_4 lead nowhere; b_lonely has no outgoing; g_unused and
            // t_unused are never read.
            Assert.Equal(new[]
            {
                "CHAPTER_LOOP e1", "EOC_LEADS_NOWHERE e2", "FORK_NO_OPTIONS ev2", "FORK_NO_OPTIONS r2", "LONG_DIALOGUE d2",
                "MISSING_AUDIO_FILE snd1", "MISSING_AUDIO_FILE snd2", "MISSING_AUDIO_FILE snd3",
                "MISSING_GLOBAL_REFERENCE a1", "MISSING_KEY_EVENT_TARGET ec1", "MISSING_TEXT_ID d1", "MISSING_TEXT_ID f1",
                "MISSING_TRANSLATION ", "ORPHANED_ELEMENT orphan", "RISK_WEIGHT_ZERO rc1", "STRANDED_TURN turn_3",
                "UNREACHABLE_BEGINNING b_lonely", "UNUSED_GLOBAL g_unused", "UNUSED_LANGUAGE_ENTRY t_unused"
            }, inChapter("ch1"));
            // The project-wide checks report once, under the first chapter, so the clean chapter hears nothing.
            Assert.Empty(inChapter("ch2"));
            // ch3 names no beginning in beginnings.csv and reports that with no element.
            Assert.Contains("MISSING_BEGINNING ", inChapter("ch3"));
            // Only these two codes are errors; every other finding is a warning.
            Assert.All(entries, e => Assert.Equal(e.code == "MISSING_GLOBAL_REFERENCE" || e.code == "MISSING_BEGINNING", e.isError));
        }

        [Fact]
        public void ReachabilityCrossesAPageTurnOnlyFromItsFirstHalfAndAnElseCaseIsNoOption()
        {
            // turn_1 and turn_2 list each other; turn_2 carries the flow on to x, whose target
            // gone is inactive.
            ProjectFolderManager.OpenProject(ProjectFolder.Write(
                ("element_positions.csv", """
                    id,active,type,outgoing,paired_turn_id
                    b,true,beginning,turn_1,
                    turn_1,true,turn,,turn_2
                    turn_2,true,turn,x,turn_1
                    x,true,frame,gone,
                    gone,false,frame,,
                    ev,true,evaluate,ec_else,
                    ev2,true,evaluate,ec_else;ec_real,
                    ec_else,true,evaluate_case,,
                    ec_real,true,evaluate_case,,
                    """),
                ("evaluate_cases.csv", "id,is_else\nec_else,true\nec_real,false\n")));

            // From b the walk crosses from turn_1 to its pair, but starting at turn_2 it does not
            // step back to turn_1, and gone never counts.
            Assert.Equal(new[] { "b", "turn_1", "turn_2", "x" }, ExportReachability.ReachableFrom("b").OrderBy(id => id));
            Assert.Equal(new[] { "turn_2", "x" }, ExportReachability.ReachableFrom("turn_2").OrderBy(id => id));
            // ev's only case is an else, so it has no real option; ev2 also has ec_real.
            Assert.False(ForkComputer.ForkHasRealCases("ev"));
            Assert.True(ForkComputer.ForkHasRealCases("ev2"));
        }

        /// <summary>
        /// The chain ch1 to ch2 to ch3 then ends at ch4, a chapter not yet on the path, or turns
        /// back to ch2, which is on it and so severs e3.
        /// </summary>
        [Theory]
        [InlineData("ch4", new string[0])]
        [InlineData("ch2", new[] { "e3" })]
        public void AnEndingIsSeveredOnlyWhenItLeadsBackOntoTheReadersPath(string lastTarget, string[] severed)
        {
            ProjectFolderManager.OpenProject(ProjectFolder.Write(
                ("chapter_config.csv", "id\nch1\nch2\nch3\nch4\n"),
                ("eocs.csv", "id,chapter\ne1,ch1\ne2,ch2\ne3,ch3\n"),
                ("chapter_links.csv", $"id,target_chapter\ne1,ch2\ne2,ch3\ne3,{lastTarget}\n")));

            Assert.Equal(severed, ChapterLoops.SeveredEndings().ToArray());
        }

        [Fact]
        public void WithNoProjectOpenTheReportIsASingleNoBankError()
        {
            // Instance is static, and the assembly turns off parallel test runs, so clearing it
            // here cannot reach a test running alongside.
            BankManager.Instance = null;

            ValidationReport.Entry entry = Assert.Single(ValidationEngine.RunAll().Entries);

            Assert.True(entry.isError);
            Assert.Equal("NO_BANK", entry.code);
        }
    }
}
