/*
 * CSV headers are matched to these fields by exact, case-sensitive name, and a header with no
 * matching field is skipped. An empty cell leaves the field at its default.
 */
namespace PageTurnEditor.Data.Banks
{
    // One class a bank file; the public fields are the file's columns.

    public class BankRow
    {
        public string id;
        /// <summary>
        /// Defaults to true, so a file without an active column loads every row as active.
        /// </summary>
        public bool active = true;
    }

    public class ChapterConfigData : BankRow { public string default_language, supported_languages; }

    public class ElementPositionData : BankRow
    {
        public string type, sheet_id;
        /// <summary>
        /// Floats are parsed and written with the invariant culture, so 1.5 is written with a dot.
        /// </summary>
        public float position_x, position_y;
        public string paired_turn_id;
        public bool suspended;
        /// <summary>
        /// A `;`-joined id list: a;;b gives a and b, and an empty cell gives no ids.
        /// </summary>
        public string outgoing;
        public float writer_x;
        /// <summary>
        /// Nullable, unlike writer_x: an empty cell leaves it null, while writer_x falls back to 0.
        /// </summary>
        public float? writer_y;
        public string branch_id;

        /// <summary>The ids in the outgoing column's `;`-list.</summary>
        public string[] OutgoingIds => (outgoing ?? "").Split(';', System.StringSplitOptions.RemoveEmptyEntries);
    }

    public class BeginningData : BankRow { public string chapter; }
    public class TurnData : BankRow { public string chapter; }
    public class SoundData : BankRow { public string chapter, audio_id; }
    public class AudioManagerData : BankRow { public string uri; }
    public class FrameData : BankRow { public string chapter, text_id; }
    public class DialogueData : BankRow { public string chapter, text_id; }
    public class DescriptionData : BankRow { public string chapter, text_id; }
    public class ChoiceData : BankRow { public string chapter, prompt_text_id; }
    public class RiskData : BankRow { public string chapter, prompt_text_id; }
    public class EvaluateData : BankRow { public string chapter, prompt_text_id; }

    public class ChoiceCaseData : BankRow
    {
        public string chapter, text_id, gate_global;
        /// <summary>
        /// Read through Convert.ChangeType, so true and false parse in any letter case, and Save
        /// writes them in lower case.
        /// </summary>
        public bool gate_key_event, gate_is_global;
        public string gate_value;
    }

    public class RiskCaseData : BankRow
    {
        public string chapter, text_id, mod, global;
        public float weight;
    }

    public class EvaluateCaseData : BankRow
    {
        public string chapter;
        public bool is_else;
    }

    public class ChoiceOptionData : BankRow { public string text_id; }

    public class ActionOperationData : BankRow
    {
        public string parent_id;
        public bool is_global;
        public string value;
    }

    public class EvaluateConditionData : BankRow
    {
        public string parent_id;
        public bool key_event;
        public string global;
    }

    public class ChoiceGateConditionData : BankRow { public string parent_id, global; }
    public class ActionData : BankRow { public string chapter, global; }
    public class GlobalVariableData : BankRow { public string description; }
    public class EocData : BankRow { public string chapter, name; }

    public class HomecomingLinkData : BankRow
    {
        public string source_id, homecoming_id;

        /// <summary>
        /// A property, not a field, so it is neither read from the file nor written to it.
        /// </summary>
        public string Id => id;
    }

    /// <summary>An ending's link: the row's id is the ending's id.</summary>
    public class ChapterLinkData : BankRow { public string target_chapter; }

    public class LanguageBankData : BankRow { public string text; }
}
