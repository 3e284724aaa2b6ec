/*
 * Loads a project's CSV banks from one folder and keeps them for the editor. Load must run first:
 * it sets BasePath, which every bank path is built from, and then opens each file in turn. Each
 * bank that is opened registers its Save in one list, the language banks included, so SaveAll
 * writes them in opening order. Language banks are opened only when first asked for. The chapter
 * links bank is read only through GetChapterLinkTarget.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace PageTurnEditor.Data.Banks
{
    /// <summary>
    /// The open project's banks, one CSV file each in the project folder.
    /// </summary>
    public class BankManager
    {
        /// <summary>The open project's banks; set when a project is opened.</summary>
        public static BankManager Instance;

        /// <summary>
        /// Holds one entry per opened bank. CSVBank.Save returns early when nothing changed, so
        /// calling every entry writes only the changed files.
        /// </summary>
        readonly List<Action> saves = new List<Action>();
        /// <summary>
        /// Misses are cached as null too. A language whose file was absent when first asked for
        /// stays without a bank, even if the file appears later.
        /// </summary>
        readonly Dictionary<string, CSVBank<LanguageBankData>> languageBanks = new Dictionary<string, CSVBank<LanguageBankData>>();
        CSVBank<ChapterLinkData> chapterLinks;

        /// <summary>
        /// Set only after every bank has been opened.
        /// </summary>
        public bool IsInitialized { get; private set; }
        public string BasePath { get; private set; }
        /// <summary>Assets sit in the project folder too; audio files in its audio/ folder.</summary>
        public string AssetsPath => BasePath;

        /// <summary>
        /// Load fills each of these properties; each is null before Load runs.
        /// </summary>
        public CSVBank<ChapterConfigData> ChapterConfig { get; private set; }
        public CSVBank<ElementPositionData> ElementPositions { get; private set; }
        public CSVBank<BeginningData> Beginnings { get; private set; }
        public CSVBank<TurnData> Turns { get; private set; }
        public CSVBank<SoundData> Sounds { get; private set; }
        public CSVBank<AudioManagerData> AudioManager { get; private set; }
        public CSVBank<FrameData> Frames { get; private set; }
        public CSVBank<DialogueData> Dialogues { get; private set; }
        public CSVBank<DescriptionData> Descriptions { get; private set; }
        public CSVBank<ChoiceData> Choices { get; private set; }
        public CSVBank<RiskData> Risks { get; private set; }
        public CSVBank<EvaluateData> Evaluates { get; private set; }
        public CSVBank<ChoiceCaseData> ChoiceCases { get; private set; }
        public CSVBank<RiskCaseData> RiskCases { get; private set; }
        public CSVBank<EvaluateCaseData> EvaluateCases { get; private set; }
        public CSVBank<ChoiceOptionData> ChoiceOptions { get; private set; }
        public CSVBank<ActionOperationData> ActionOperations { get; private set; }
        public CSVBank<EvaluateConditionData> EvaluateConditions { get; private set; }
        public CSVBank<ChoiceGateConditionData> ChoiceGateConditions { get; private set; }
        public CSVBank<ActionData> Actions { get; private set; }
        public CSVBank<GlobalVariableData> Globals { get; private set; }
        public CSVBank<EocData> Eocs { get; private set; }
        public CSVBank<HomecomingLinkData> HomecomingLinks { get; private set; }

        public void Load(string folder)
        {
            // Set before any Open, because Open builds each file path from it.
            BasePath = folder;
            ChapterConfig = Open<ChapterConfigData>("chapter_config");
            ElementPositions = Open<ElementPositionData>("element_positions");
            Beginnings = Open<BeginningData>("beginnings");
            Turns = Open<TurnData>("turns");
            Sounds = Open<SoundData>("sounds");
            AudioManager = Open<AudioManagerData>("audio_manager");
            Frames = Open<FrameData>("frames");
            Dialogues = Open<DialogueData>("dialogues");
            Descriptions = Open<DescriptionData>("descriptions");
            Choices = Open<ChoiceData>("choices");
            Risks = Open<RiskData>("risks");
            Evaluates = Open<EvaluateData>("evaluates");
            ChoiceCases = Open<ChoiceCaseData>("choice_cases");
            RiskCases = Open<RiskCaseData>("risk_cases");
            EvaluateCases = Open<EvaluateCaseData>("evaluate_cases");
            ChoiceOptions = Open<ChoiceOptionData>("choice_options");
            ActionOperations = Open<ActionOperationData>("action_operations");
            EvaluateConditions = Open<EvaluateConditionData>("evaluate_conditions");
            ChoiceGateConditions = Open<ChoiceGateConditionData>("choice_gate_conditions");
            Actions = Open<ActionData>("actions");
            Globals = Open<GlobalVariableData>("globals");
            Eocs = Open<EocData>("eocs");
            HomecomingLinks = Open<HomecomingLinkData>("homecoming_links");
            chapterLinks = Open<ChapterLinkData>("chapter_links");
            IsInitialized = true;
        }

        /// <summary>The bank of language_&lt;lang&gt;.csv, or null when the project has no such file.</summary>
        public CSVBank<LanguageBankData> GetLanguageBank(string lang)
        {
            if (!languageBanks.TryGetValue(lang, out var bank))
            {
                string name = "language_" + lang;
                // For lang fr this looks for language_fr.csv. With no such file, nothing is opened
                // and no save is registered.
                languageBanks[lang] = bank = File.Exists(Path.Combine(BasePath, name + ".csv")) ? Open<LanguageBankData>(name) : null;
            }
            return bank;
        }

        /// <summary>The chapter an ending leads to, or null when it is not wired.</summary>
        public string GetChapterLinkTarget(string endingId)
        {
            // Get also finds inactive rows, so the active check below is what makes a deactivated
            // link count as unwired.
            ChapterLinkData link = chapterLinks.Get(endingId);
            // With an active chapter_links row e1 whose target is ch2, e1 gives ch2. Once that row
            // is deactivated, or if it is missing, the result is null.
            return link != null && link.active ? link.target_chapter : null;
        }

        /// <summary>Writes back every bank that changed.</summary>
        public void SaveAll()
        {
            foreach (Action save in saves) save();
        }

        CSVBank<T> Open<T>(string name) where T : BankRow, new()
        {
            // An absent file gives an empty bank, and the bank's first save after a change creates
            // the file.
            var bank = new CSVBank<T>(Path.Combine(BasePath, name + ".csv"));
            // Registered here for every bank, so no opened bank is left out of SaveAll.
            saves.Add(bank.Save);
            return bank;
        }
    }
}
