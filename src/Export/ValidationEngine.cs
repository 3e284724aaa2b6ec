/*
 * Runs a fixed set of project checks over the data banks and collects every finding in one
 * ValidationReport. RunAll is the entry point: it returns a single NO_BANK error when the bank
 * manager is missing or not initialized. Otherwise it walks the active chapters in the order the
 * chapter config gives them, computes each chapter's reachable id set once, and passes that set to
 * the per-chapter checks. Elements with an empty chapter are folded into the first chapter through
 * BelongsToChapter. Orphans, unused globals and unused language entries are reported once per
 * project rather than once per chapter; every check only reads the banks and appends to the
 * report.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PageTurnEditor.Data;
using PageTurnEditor.Data.Banks;
using PageTurnEditor.Flow;

namespace PageTurnEditor.Export
{
    /// <summary>
    /// Stateless. Each RunAll call builds a fresh report, so nothing carries over between runs.
    /// </summary>
    public static class ValidationEngine
    {
        // External elements carry chapter=null; treat them as belonging to
        // the first chapter so they get validated instead of slipping
        // through every chapter check.
        internal static bool BelongsToChapter(string elementChapter, string chapterId, string firstChapterId)
        {
            // An exact, case-sensitive match wins first, so an element tagged "ch2" belongs only
            // to chapter "ch2".
            if (elementChapter == chapterId) return true;
            // Both null and "" count as unassigned. With first chapter "ch1", an element whose
            // chapter is "" belongs to "ch1" and to no other chapter.
            if (string.IsNullOrEmpty(elementChapter) && chapterId == firstChapterId) return true;
            return false;
        }

        /// <summary>
        /// The result depends on chapter order, because the first active chapter receives the
        /// unassigned elements and the once-only reports.
        /// </summary>
        public static ValidationReport RunAll()
        {
            var report = new ValidationReport();

            var bank = BankManager.Instance;
            // Nothing past this point guards against a null bank, so returning early here keeps
            // every check from dereferencing it.
            if (bank == null || !bank.IsInitialized)
            {
                report.Error("NO_BANK", "BankManager is not initialized", "", "");
                return report;
            }

            // With no chapter config, the list is empty and the loop never runs. In that case the
            // report comes back with no findings at all, not even MISSING_BEGINNING.
            List<ChapterConfigData> chapters = bank.ChapterConfig != null
                ? bank.ChapterConfig.GetActive().ToList()
                : new List<ChapterConfigData>();
            // A single-chapter project skips the ending-link check.
            bool multiChapter = chapters.Count > 1;
            // The "" fallback is never used by a check, because with zero chapters neither the
            // loop nor CheckUnusedGlobals runs.
            string firstChapterId = chapters.Count > 0 ? chapters[0].id : "";
            // What any chapter reaches, for the project-wide check of unused globals.
            HashSet<string> reachableAnywhere = new HashSet<string>();
            // Each default-language bank is scanned for unused entries once, under the first
            // chapter that reads it.
            HashSet<string> scannedLanguages = new HashSet<string>();

            foreach (ChapterConfigData chapter in chapters)
            {
                // One reachability pass per chapter is shared by most checks below, so each of
                // them sees the same set.
                HashSet<string> reachable = ExportReachability.ReachableInChapter(chapter.id);
                reachableAnywhere.UnionWith(reachable);

                CheckMissingBeginning(chapter.id, firstChapterId, report, bank);
                CheckReachableAudio(chapter.id, firstChapterId, reachable, report, bank);
                CheckReachableTextIds(chapter, firstChapterId, reachable, report, bank);
                CheckReachableGlobals(chapter.id, firstChapterId, reachable, report, bank);
                CheckForksWithNoOptions(chapter.id, firstChapterId, reachable, report, bank);
                if (multiChapter) CheckEocLinks(chapter.id, firstChapterId, reachable, report, bank);
                // CheckOrphans ignores the chapter filter, so it runs once, under the first chapter.
                if (chapter.id == firstChapterId) CheckOrphans(chapter.id, report, bank);
                // Beginning reachability is checked separately, from each Beginning, rather than
                // through this chapter set.
                CheckStrandedTurns(chapter.id, firstChapterId, reachable, report, bank);
                CheckUnreachableBeginnings(chapter.id, firstChapterId, report, bank);
                // The translation check uses neither the reachable set nor the first-chapter rule;
                // it works from the chapter's language settings.
                CheckMissingTranslations(chapter, report, bank);
                CheckRiskWeightZero(chapter.id, firstChapterId, reachable, report, bank);
                CheckLongDialogue(chapter, firstChapterId, reachable, report, bank);
                // The scannedLanguages set is shared across iterations, which is what limits each
                // language bank to a single scan.
                CheckUnusedLanguageEntries(chapter, scannedLanguages, report, bank);
            }
            // Globals are project-wide: one is unused only when no chapter's reachable element
            // refers to it, and it is reported once, under the first chapter.
            if (chapters.Count > 0) CheckUnusedGlobals(firstChapterId, reachableAnywhere, report, bank);

            return report;
        }

        /// <summary>
        /// This counts active Beginnings, including unassigned ones when this is the first chapter.
        /// A chapter with zero of them gets an error that carries an empty element id.
        /// </summary>
        static void CheckMissingBeginning(string chapterId, string firstChapterId, ValidationReport report, BankManager bank)
        {
            if (bank.Beginnings.GetActive().Count(b => BelongsToChapter(b.chapter, chapterId, firstChapterId)) == 0)
                report.Error("MISSING_BEGINNING", $"Chapter '{chapterId}' has no Beginning elements.", "", chapterId);
        }

        // Only the first turn of a pair is checked; a paired turn that the
        // story flow never reaches means its page never turns.
        static void CheckStrandedTurns(string chapterId, string firstChapterId, HashSet<string> reachable, ValidationReport report, BankManager bank)
        {
            // Only active turns in this chapter are considered. Their pairing comes from the
            // element-position bank, not from the turn itself.
            foreach (TurnData turn in bank.Turns.GetActive().Where(t => BelongsToChapter(t.chapter, chapterId, firstChapterId)))
            {
                ElementPositionData pos = bank.ElementPositions.Get(turn.id);
                // A turn with no position, an inactive position or a suspended position is never
                // reported.
                if (pos == null || !pos.active || pos.suspended) continue;
                // Unpaired turns are out of scope here.
                if (string.IsNullOrEmpty(pos.paired_turn_id)) continue;
                // Of a pair A/B where TurnIdCompare(A, B) < 0, A is checked and B is skipped, so
                // each pair yields at most one warning.
                if (Element.TurnIdCompare(turn.id, pos.paired_turn_id) > 0) continue;
                // Membership in the chapter's reachable set is the only test of connection.
                if (reachable.Contains(turn.id)) continue;
                report.Warning("STRANDED_TURN",
                    $"The page turn '{turn.id}' is not connected to the story flow — its page never turns, so the story dead-ends there.",
                    turn.id, chapterId);
            }
        }

        static void CheckReachableAudio(string chapterId, string firstChapterId, HashSet<string> reachable, ValidationReport report, BankManager bank)
        {
            // A null AssetsPath leaves a relative "audio" folder, which resolves against the
            // process's current directory.
            string audioDir = Path.Combine(bank.AssetsPath ?? "", "audio");
            foreach (SoundData sound in bank.Sounds.GetActive())
            {
                // Sounds are filtered by chapter first and reachability second; a sound that fails
                // either test is never looked at.
                if (!BelongsToChapter(sound.chapter, chapterId, firstChapterId)) continue;
                if (!reachable.Contains(sound.id)) continue;
                if (string.IsNullOrEmpty(sound.audio_id))
                    // Plain English: no audio has been picked for this sound
                    // yet, so nothing will play when the reader gets here.
                    report.Warning("MISSING_AUDIO_FILE", $"This sound has no audio chosen yet, so nothing plays where it sits.", sound.id, chapterId);
                else if (sound.audio_id == "music" || sound.audio_id == "sfx")
                    {} // reserved slot names, not checked against the audio bank
                else
                {
                    // The id is looked up in the audio bank. An entry that is missing and one that
                    // is inactive get the same warning.
                    AudioManagerData audioEntry = bank.AudioManager.Get(sound.audio_id);
                    if (audioEntry == null || !audioEntry.active)
                        // Same problem: the sound points at an audio file the
                        // project no longer has, so silence everywhere it's used.
                        report.Warning("MISSING_AUDIO_FILE", $"This sound points at audio that is no longer in the project, so nothing plays where it sits.", sound.id, chapterId);
                    else if (string.IsNullOrEmpty(audioEntry.uri))
                        report.Warning("MISSING_AUDIO_FILE", $"Audio entry '{sound.audio_id}' has empty uri.", sound.id, chapterId);
                    else
                    {
                        // Path.Combine returns the uri unchanged when it is already rooted, so an
                        // absolute uri is checked as-is.
                        string resolved = Path.Combine(audioDir, audioEntry.uri);
                        // File.Exists also returns false for a directory or a path that cannot be
                        // accessed, and those cases are reported as missing too.
                        if (!File.Exists(resolved))
                            report.Warning("MISSING_AUDIO_FILE", $"Audio file missing on disk for sound '{sound.id}': {audioEntry.uri}", sound.id, chapterId);
                    }
                }
            }
        }

        static void CheckReachableTextIds(ChapterConfigData chapter, string firstChapterId, HashSet<string> reachable, ValidationReport report, BankManager bank)
        {
            // If no default language is set, the first non-empty entry of the semicolon list is
            // used, else english; for example, "french;english" gives "french". The string is not
            // trimmed or lower-cased here, unlike CheckMissingTranslations, so " French" would ask
            // for a different bank.
            string defaultLang = string.IsNullOrEmpty(chapter.default_language)
                ? (chapter.supported_languages ?? "english").Split(';').FirstOrDefault(s => s != "") ?? "english"
                : chapter.default_language;
            // When no bank exists for the derived language, the whole check is skipped silently
            // and no element is reported.
            CSVBank<LanguageBankData> langBank = bank.GetLanguageBank(defaultLang);
            if (langBank == null) return;

            // Each element kind below goes through the same chapter and reachability filter before
            // its text id is checked.
            foreach (FrameData frame in bank.Frames.GetActive().Where(e => BelongsToChapter(e.chapter, chapter.id, firstChapterId) && reachable.Contains(e.id)))
                Check(frame.id, frame.text_id, "Frame");
            foreach (DialogueData dialogue in bank.Dialogues.GetActive().Where(e => BelongsToChapter(e.chapter, chapter.id, firstChapterId) && reachable.Contains(e.id)))
                Check(dialogue.id, dialogue.text_id, "Dialogue");
            foreach (DescriptionData description in bank.Descriptions.GetActive().Where(e => BelongsToChapter(e.chapter, chapter.id, firstChapterId) && reachable.Contains(e.id)))
                Check(description.id, description.text_id, "Description");
            // Random splits are checked through their prompt text id; the other kinds use their
            // own text_id.
            foreach (RiskData risk in bank.Risks.GetActive().Where(e => BelongsToChapter(e.chapter, chapter.id, firstChapterId) && reachable.Contains(e.id)))
                Check(risk.id, risk.prompt_text_id, "Random prompt");
            foreach (ChoiceCaseData cc in bank.ChoiceCases.GetActive().Where(e => BelongsToChapter(e.chapter, chapter.id, firstChapterId) && reachable.Contains(e.id)))
                Check(cc.id, cc.text_id, "ChoiceCase");
            foreach (RiskCaseData rc in bank.RiskCases.GetActive().Where(e => BelongsToChapter(e.chapter, chapter.id, firstChapterId) && reachable.Contains(e.id)))
                Check(rc.id, rc.text_id, "Random outcome");

            // This local helper captures langBank, defaultLang, chapter and report, so it only
            // works inside this method.
            void Check(string elementId, string textId, string kind)
            {
                // An empty text id is reported with the wording for "no words yet", and the method
                // returns before any bank lookup.
                if (string.IsNullOrEmpty(textId))
                {
                    // Plain English: nothing to read on screen — the reader
                    // sees a blank page.
                    report.Warning("MISSING_TEXT_ID", $"This {kind.ToLowerInvariant()} has no words written in it yet, so the reader never sees it.", elementId, chapter.id);
                    return;
                }
                LanguageBankData entry = langBank.Get(textId);
                // An entry that is missing, inactive or only whitespace all count the same. For
                // example, text "   " is reported just like a missing entry.
                if (entry == null || !entry.active || string.IsNullOrWhiteSpace(entry.text))
                    // Text ID exists but has no words in the default
                    // language, same blank-page effect as above.
                    report.Warning("MISSING_TEXT_ID", $"This {kind.ToLowerInvariant()} has no words in {defaultLang}, so the reader never sees it.", elementId, chapter.id);
            }
        }

        static void CheckReachableGlobals(string chapterId, string firstChapterId, HashSet<string> reachable, ValidationReport report, BankManager bank)
        {
            // Empty ids are never valid, and an inactive global counts as unknown.
            bool HasValidGlobal(string id) => !string.IsNullOrEmpty(id) && bank.Globals.Get(id) != null && bank.Globals.Get(id).active;

            void ReportMissingGlobal(string elementId, string globalId, string kind)
            {
                // Broken global references are errors, while most other findings in this engine
                // are warnings.
                report.Error("MISSING_GLOBAL_REFERENCE", $"{kind} '{elementId}' references unknown global '{globalId}'.", elementId, chapterId);
            }

            foreach (ActionData action in bank.Actions.GetActive().Where(e => BelongsToChapter(e.chapter, chapterId, firstChapterId) && reachable.Contains(e.id)))
            {
                // The action's own global is checked only when it is set. Operation values are
                // looked up only when is_global is true.
                if (!string.IsNullOrEmpty(action.global) && !HasValidGlobal(action.global)) ReportMissingGlobal(action.id, action.global, "Action");
                foreach (ActionOperationData op in bank.ActionOperations.GetByParent(action.id))
                    if (op.active && op.is_global && !string.IsNullOrEmpty(op.value) && !HasValidGlobal(op.value)) ReportMissingGlobal(action.id, op.value, "ActionOperation");
            }
            foreach (EvaluateCaseData ec in bank.EvaluateCases.GetActive().Where(e => BelongsToChapter(e.chapter, chapterId, firstChapterId) && reachable.Contains(e.id)))
            {
                // Else cases are skipped, so their conditions are never validated.
                if (ec.is_else) continue;
                foreach (EvaluateConditionData cond in bank.EvaluateConditions.GetByParent(ec.id))
                    if (cond.active)
                    {
                        // Key-event conditions are resolved against element positions instead of
                        // globals.
                        if (cond.key_event)
                        {
                            // a key event reference points at an element, not
                            // a global — a missing target just means the
                            // condition can never be true; warning, not an
                            // error like a broken global ref.
                            ElementPositionData target = string.IsNullOrEmpty(cond.global) ? null : bank.ElementPositions?.Get(cond.global);
                            // An empty target id, a null position bank, a missing position and an
                            // inactive position all lead to the same warning.
                            if (target == null || !target.active)
                                report.Warning("MISSING_KEY_EVENT_TARGET", "This History Check asks about a moment that is no longer in the story, so it is never true.", ec.id, chapterId);
                        }
                        else if (!string.IsNullOrEmpty(cond.global) && !HasValidGlobal(cond.global))
                            ReportMissingGlobal(ec.id, cond.global, "EvaluateCondition");
                    }
            }
            foreach (ChoiceCaseData cc in bank.ChoiceCases.GetActive().Where(e => BelongsToChapter(e.chapter, chapterId, firstChapterId) && reachable.Contains(e.id)))
            {
                // The gate's target and value are examined only when gate_global is set.
                if (!string.IsNullOrEmpty(cc.gate_global))
                {
                    if (cc.gate_key_event)
                    {
                        // Unlike the condition branch above, this needs no empty check, because
                        // gate_global is already known to be non-empty here.
                        ElementPositionData target = bank.ElementPositions?.Get(cc.gate_global);
                        if (target == null || !target.active)
                            report.Warning("MISSING_KEY_EVENT_TARGET", "This Show If asks about a moment that is no longer in the story, so the option always shows.", cc.id, chapterId);
                    }
                    else
                    {
                        // gate_global is always checked as a global. gate_value is checked only
                        // when gate_is_global marks it as one.
                        if (!HasValidGlobal(cc.gate_global)) ReportMissingGlobal(cc.id, cc.gate_global, "ChoiceCase.gate");
                        if (cc.gate_is_global && !string.IsNullOrEmpty(cc.gate_value) && !HasValidGlobal(cc.gate_value)) ReportMissingGlobal(cc.id, cc.gate_value, "ChoiceCase.gate");
                    }
                }
                // Gate conditions are checked whether or not gate_global is set.
                foreach (ChoiceGateConditionData gc in bank.ChoiceGateConditions.GetByParent(cc.id))
                    if (gc.active && !string.IsNullOrEmpty(gc.global) && !HasValidGlobal(gc.global)) ReportMissingGlobal(cc.id, gc.global, "ChoiceGateCondition");
            }
            foreach (RiskCaseData rc in bank.RiskCases.GetActive().Where(e => BelongsToChapter(e.chapter, chapterId, firstChapterId) && reachable.Contains(e.id)))
            {
                // mod and global are checked independently, so one random outcome can produce two
                // errors.
                if (!string.IsNullOrEmpty(rc.mod) && !HasValidGlobal(rc.mod)) ReportMissingGlobal(rc.id, rc.mod, "RiskCase.mod");
                if (!string.IsNullOrEmpty(rc.global) && !HasValidGlobal(rc.global)) ReportMissingGlobal(rc.id, rc.global, "RiskCase.global");
            }
        }

        /// <summary>
        /// Forks here are reader choices, random splits and evaluates.
        /// </summary>
        static void CheckForksWithNoOptions(string chapterId, string firstChapterId, HashSet<string> reachable, ValidationReport report, BankManager bank)
        {
            void Check(string forkId, string kind)
            {
                // This reachability test sits inside the helper, so all three fork kinds below go
                // through it.
                if (!reachable.Contains(forkId)) return;
                // Whether a fork has options is decided entirely by ForkComputer. This method only
                // reports when that answer is no.
                if (ForkComputer.ForkHasRealCases(forkId)) return;
                // Plain English: a choice, random split, or check was laid
                // down on the rail but no options/outcomes were written for
                // it, so the story runs straight past it and the reader
                // never sees it.
                report.Warning("FORK_NO_OPTIONS", $"This {kind} has no options written in yet, so the story runs straight past it.", forkId, chapterId);
            }
            // Choices and evaluates are collected from the chapter with no reachability filter
            // here; the helper applies it.
            foreach (ChoiceData choice in bank.Choices.GetActive().Where(e => BelongsToChapter(e.chapter, chapterId, firstChapterId)))
                Check(choice.id, "reader choice");
            foreach (RiskData risk in bank.Risks.GetActive().Where(e => BelongsToChapter(e.chapter, chapterId, firstChapterId)))
                Check(risk.id, "random split");
            foreach (EvaluateData check in bank.Evaluates.GetActive().Where(e => BelongsToChapter(e.chapter, chapterId, firstChapterId)))
                Check(check.id, "check on the playthrough");
        }

        // Every ending needs somewhere to go — with more than one chapter it's
        // the whole point (chapter 1's ending picks chapter 2). With a single
        // chapter there's nothing to wire it to, so this only runs with more
        // than one.
        static void CheckEocLinks(string chapterId, string firstChapterId, HashSet<string> reachable, ValidationReport report, BankManager bank)
        {
            // Only endings that are active, in this chapter and reachable from the chapter's flow
            // are examined.
            List<EocData> endings = bank.Eocs.GetActive()
                .Where(e => BelongsToChapter(e.chapter, chapterId, firstChapterId) && reachable.Contains(e.id))
                .ToList();

            // Endings that lead back into an already-read chapter are severed.
            HashSet<string> severed = ChapterLoops.SeveredEndings();

            // The severed set is rebuilt on every call, once per chapter, and checked before link
            // targets.
            foreach (EocData ending in endings)
            {
                // A named ending shows its name in quotes, while an unnamed one falls back to its
                // bare id.
                string label = string.IsNullOrEmpty(ending.name) ? ending.id : $"\"{ending.name}\"";
                // A severed ending gets CHAPTER_LOOP only, never also EOC_LEADS_NOWHERE, because
                // of the else-if.
                if (severed.Contains(ending.id))
                    report.Warning("CHAPTER_LOOP",
                        $"The ending {label} leads back to a chapter the reader has already read, so the story stops there instead. Point it at a different chapter to open it up.",
                        ending.id, chapterId);
                else if (string.IsNullOrEmpty(bank.GetChapterLinkTarget(ending.id)))
                    report.Warning("EOC_LEADS_NOWHERE",
                        $"The ending {label} isn't wired to a chapter, so the story goes back to page one there. Wire it on the Chapters board if it should lead somewhere.",
                        ending.id, chapterId);
            }
        }

        static void CheckOrphans(string chapterId, ValidationReport report, BankManager bank)
        {
            // Every active position in the project is scanned, regardless of chapter or
            // reachability. The chapterId passed in is used only as the report label.
            foreach (ElementPositionData pos in bank.ElementPositions.GetActive())
            {
                // Turns are exempt from needing a sheet, so only non-turn elements with an empty
                // sheet_id are reported.
                if (string.IsNullOrEmpty(pos.sheet_id) && pos.type != "turn")
                    report.Warning("ORPHANED_ELEMENT", $"Element '{pos.id}' ({pos.type}) is not assigned to a sheet.", pos.id, chapterId);
            }
        }

        static void CheckUnreachableBeginnings(string chapterId, string firstChapterId, ValidationReport report, BankManager bank)
        {
            foreach (BeginningData begin in bank.Beginnings.GetActive().Where(b => BelongsToChapter(b.chapter, chapterId, firstChapterId)))
            {
                // This computes a fresh reachability pass from each Beginning, independent of the
                // chapter-wide set.
                HashSet<string> reachable = ExportReachability.ReachableFrom(begin.id);
                // reachable always contains the Beginning itself;
                // anything else means its downstream goes somewhere
                if (reachable.Count <= 1)
                    report.Warning("UNREACHABLE_BEGINNING", $"Beginning '{begin.id}' reaches no downstream elements.", begin.id, chapterId);
            }
        }

        /// <summary>
        /// Here reachable is the union across all chapters, and chapterId only labels the warnings.
        /// </summary>
        static void CheckUnusedGlobals(string chapterId, HashSet<string> reachable, ValidationReport report, BankManager bank)
        {
            HashSet<string> referenced = new HashSet<string>();
            // This gathers every global id named by a reachable action or by its global-flagged
            // operations.
            foreach (ActionData action in bank.Actions.GetActive().Where(e => reachable.Contains(e.id)))
            {
                if (!string.IsNullOrEmpty(action.global)) referenced.Add(action.global);
                foreach (ActionOperationData op in bank.ActionOperations.GetByParent(action.id))
                    if (op.active && op.is_global && !string.IsNullOrEmpty(op.value)) referenced.Add(op.value);
            }
            foreach (EvaluateCaseData ec in bank.EvaluateCases.GetActive().Where(e => reachable.Contains(e.id)))
                foreach (EvaluateConditionData cond in bank.EvaluateConditions.GetByParent(ec.id))
                    if (cond.active && !cond.key_event && !string.IsNullOrEmpty(cond.global)) referenced.Add(cond.global);
            foreach (RiskCaseData rc in bank.RiskCases.GetActive().Where(e => reachable.Contains(e.id)))
            {
                if (!string.IsNullOrEmpty(rc.mod)) referenced.Add(rc.mod);
                if (!string.IsNullOrEmpty(rc.global)) referenced.Add(rc.global);
            }
            foreach (ChoiceCaseData cc in bank.ChoiceCases.GetActive().Where(e => reachable.Contains(e.id)))
            {
                // Key-event gates are excluded for the same reason; gate conditions still count
                // either way.
                if (!cc.gate_key_event && !string.IsNullOrEmpty(cc.gate_global)) referenced.Add(cc.gate_global);
                if (!cc.gate_key_event && cc.gate_is_global && !string.IsNullOrEmpty(cc.gate_value)) referenced.Add(cc.gate_value);
                foreach (ChoiceGateConditionData gc in bank.ChoiceGateConditions.GetByParent(cc.id))
                    if (gc.active && !string.IsNullOrEmpty(gc.global)) referenced.Add(gc.global);
            }

            // A global that is referenced only by unreachable or inactive elements is still
            // reported as unused.
            foreach (GlobalVariableData global in bank.Globals.GetActive())
            {
                if (!referenced.Contains(global.id))
                    report.Warning("UNUSED_GLOBAL", $"Global '{global.id}' ({global.description}) is not referenced by any reachable element.", global.id, chapterId);
            }
        }

        static void CheckMissingTranslations(ChapterConfigData chapter, ValidationReport report, BankManager bank)
        {
            // The list is trimmed and lower-cased. For example, "English; French;" becomes
            // ["english", "french"].
            List<string> langs = (chapter.supported_languages ?? "")
                .Split(';')
                .Select(s => s.Trim().ToLower())
                .Where(s => !string.IsNullOrEmpty(s))
                .ToList();

            // With zero or one supported language there is nothing to compare, so the check
            // returns.
            if (langs.Count <= 1) return;

            // The configured default is lower-cased but not trimmed. Without one, the first listed
            // language is used.
            string defaultLang = !string.IsNullOrEmpty(chapter.default_language)
                ? chapter.default_language.ToLower()
                : langs[0];

            // Without a default bank, no language is checked at all, not even for a missing bank.
            CSVBank<LanguageBankData> defaultBank = bank.GetLanguageBank(defaultLang);
            if (defaultBank == null) return;

            // Presence is judged by id alone. An entry with empty text in another language still
            // counts as translated.
            HashSet<string> defaultIds = defaultBank.GetActive().Select(e => e.id).ToHashSet();

            foreach (string lang in langs)
            {
                // This comparison uses the normalized names, so "English" as the default matches
                // "english" in the list.
                if (lang == defaultLang) continue;

                CSVBank<LanguageBankData> langBank = bank.GetLanguageBank(lang);
                if (langBank == null)
                {
                    // Plain English: the project says this language is
                    // supported (supported_languages) but its translation
                    // file is missing entirely.
                    report.Warning("MISSING_TRANSLATION", $"Language bank for '{lang}' not found.", "", chapter.id);
                    continue;
                }

                HashSet<string> langIds = langBank.GetActive().Select(e => e.id).ToHashSet();
                // Each missing id gets its own warning. Ids that exist only in the other language
                // are not reported. Because this runs per chapter, chapters sharing a language
                // list repeat the same warnings.
                foreach (string missingId in defaultIds.Where(id => !langIds.Contains(id)))
                    // Plain English: same as above but only for that specific
                    // line — one word/sentence left untranslated in this
                    // language.
                    report.Warning("MISSING_TRANSLATION", $"Language '{lang}' is missing translation for text_id '{missingId}'.", "", chapter.id);
            }
        }

        static void CheckRiskWeightZero(string chapterId, string firstChapterId, HashSet<string> reachable, ValidationReport report, BankManager bank)
        {
            // Only reachable outcomes in this chapter are weighed.
            foreach (RiskCaseData rc in bank.RiskCases.GetActive().Where(e => BelongsToChapter(e.chapter, chapterId, firstChapterId) && reachable.Contains(e.id)))
            {
                // The comparison is exact, so 0.0001 or a negative weight does not trigger it.
                if (rc.weight == 0f)
                    // Plain English: this random outcome has chance 0, so it
                    // can never be the result and the path behind it is
                    // unreachable.
                    report.Warning("RISK_WEIGHT_ZERO", $"Random outcome '{rc.id}' has weight 0 — it will never be selected.", rc.id, chapterId);
            }
        }

        static void CheckLongDialogue(ChapterConfigData chapter, string firstChapterId, HashSet<string> reachable, ValidationReport report, BankManager bank)
        {
            // The limit is measured in UTF-16 code units via string.Length, not in displayed
            // characters.
            const int CHAR_THRESHOLD = 200;
            // The default language is derived the same way as in CheckReachableTextIds, so both
            // checks read the same bank.
            string defaultLang = string.IsNullOrEmpty(chapter.default_language)
                ? (chapter.supported_languages ?? "english").Split(';').FirstOrDefault(s => s != "") ?? "english"
                : chapter.default_language;
            CSVBank<LanguageBankData> langBank = bank.GetLanguageBank(defaultLang);
            if (langBank == null) return;

            foreach (DialogueData dialogue in bank.Dialogues.GetActive().Where(e =>
                         BelongsToChapter(e.chapter, chapter.id, firstChapterId) && reachable.Contains(e.id)))
            {
                // Missing text is left to CheckReachableTextIds; here, dialogues without usable
                // text are simply skipped.
                if (string.IsNullOrEmpty(dialogue.text_id)) continue;
                LanguageBankData entry = langBank.Get(dialogue.text_id);
                if (entry == null || string.IsNullOrEmpty(entry.text)) continue;
                // A 201-character line warns, while one of exactly 200 characters does not.
                if (entry.text.Length > CHAR_THRESHOLD)
                    // Plain English: longer lines may not fit a default-sized
                    // speech bubble.
                    report.Warning("LONG_DIALOGUE",
                        $"Dialogue '{dialogue.id}' has {entry.text.Length} chars — may overflow default bubble width.",
                        dialogue.id, chapter.id);
            }
        }

        static void CheckUnusedLanguageEntries(ChapterConfigData chapter, HashSet<string> scannedLanguages, ValidationReport report, BankManager bank)
        {
            // The language is derived as in the other default-language checks. Two chapters
            // resolving to "english" share one scan.
            string defaultLang = string.IsNullOrEmpty(chapter.default_language)
                ? (chapter.supported_languages ?? "english").Split(';').FirstOrDefault(s => s != "") ?? "english"
                : chapter.default_language;
            CSVBank<LanguageBankData> langBank = bank.GetLanguageBank(defaultLang);
            // The bank check runs before Add, so a language whose bank is missing is not marked as
            // scanned. HashSet.Add returns false for a repeat, which ends the call.
            if (langBank == null || !scannedLanguages.Add(defaultLang)) return;

            // Collect every text id used by an active element, in any chapter.
            HashSet<string> usedTextIds = new HashSet<string>();
            // Text ids are gathered from every chapter, so a line used anywhere in the project
            // counts as used.
            foreach (FrameData frame in bank.Frames.GetActive())
                if (!string.IsNullOrEmpty(frame.text_id)) usedTextIds.Add(frame.text_id);
            // Every active element kind that carries text contributes here, including choice and
            // evaluate prompts and choice options, which the reachable-text check does not visit.
            foreach (DialogueData dialogue in bank.Dialogues.GetActive())
                if (!string.IsNullOrEmpty(dialogue.text_id)) usedTextIds.Add(dialogue.text_id);
            foreach (DescriptionData description in bank.Descriptions.GetActive())
                if (!string.IsNullOrEmpty(description.text_id)) usedTextIds.Add(description.text_id);
            foreach (RiskData risk in bank.Risks.GetActive())
                if (!string.IsNullOrEmpty(risk.prompt_text_id)) usedTextIds.Add(risk.prompt_text_id);
            foreach (ChoiceData choice in bank.Choices.GetActive())
                if (!string.IsNullOrEmpty(choice.prompt_text_id)) usedTextIds.Add(choice.prompt_text_id);
            foreach (EvaluateData check in bank.Evaluates.GetActive())
                if (!string.IsNullOrEmpty(check.prompt_text_id)) usedTextIds.Add(check.prompt_text_id);
            foreach (ChoiceCaseData choiceCase in bank.ChoiceCases.GetActive())
                if (!string.IsNullOrEmpty(choiceCase.text_id)) usedTextIds.Add(choiceCase.text_id);
            foreach (RiskCaseData riskCase in bank.RiskCases.GetActive())
                if (!string.IsNullOrEmpty(riskCase.text_id)) usedTextIds.Add(riskCase.text_id);
            foreach (ChoiceOptionData option in bank.ChoiceOptions.GetActive())
                if (!string.IsNullOrEmpty(option.text_id)) usedTextIds.Add(option.text_id);

            // Reachability plays no part here: an entry used only by an unreachable active element
            // still counts as used, while one used only by inactive elements does not.
            foreach (LanguageBankData entry in langBank.GetActive())
            {
                // The warning carries the chapter that first read this bank, even though usage was
                // gathered project-wide.
                if (!usedTextIds.Contains(entry.id))
                    // Plain English: a line of writing that no element uses,
                    // likely a leftover from a deleted element.
                    report.Warning("UNUSED_LANGUAGE_ENTRY", $"Language entry '{entry.id}' is not referenced by any element.", entry.id, chapter.id);
            }
        }
    }
}
