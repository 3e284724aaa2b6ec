/*
 * Upgrades whiteboard-era sheets in place, at most once per project name in a row, by rewriting
 * each qualifying sheet's x positions along a single flow line. Elements are grouped by sheet, and
 * each sheet that passes IsLegacySheet is restacked. The positions file is copied once, before the
 * first sheet is rewritten. RestackSheet follows each root's first-successor chain into a main
 * line of beats; at a fork, WalkForkBranches collects each branch's members and returns the merge
 * node where the main line continues. Beats and branch members then get evenly spaced x values,
 * and y is left as it was.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using PageTurnEditor.Data;
using PageTurnEditor.Data.Banks;

namespace PageTurnEditor.Flow
{
    /// <summary>
    /// One-time upgrade of stories authored by the old whiteboard layout tool.
    ///
    /// Old-era markers for a sheet: two or more members, zero writer edits
    /// anywhere (no writer y, writer x still 0) and no hand-set branch ids.
    /// Such a sheet is re-laid out along the flow x axis, with fork branches
    /// spread between the fork and the next beat. The original positions are
    /// backed up once to element_positions.pre-writer.csv before anything is
    /// overwritten.
    /// </summary>
    public static class LegacyFlowMigrator
    {
        /// <summary>
        /// Holds only the most recently checked project name, so a different project is checked
        /// right away, and returning to an earlier project after another one checks it again.
        /// </summary>
        static string _checkedProject;

        public static void EnsureMigrated(StoryRegistry registry)
        {
            // Each project is checked at most once per session.
            string project = ProjectFolderManager.CurrentProjectName;
            if (string.IsNullOrEmpty(project) || project == _checkedProject) return;

            // Recorded before Migrate runs, so a migration that throws is not retried for the same
            // project on every call.
            _checkedProject = project;
            try
            {
                Migrate(registry);
            }
            catch (Exception e)
            {
                // Any exception, including a duplicate element id inside RestackSheet, ends up
                // here; sheets restacked before the failure keep their new positions.
                Debug.LogError($"[LegacyFlowMigrator] Migration failed (story left as loaded): {e}");
            }
        }

        static void Migrate(StoryRegistry registry)
        {
            // Groups elements by sheet id. Elements with no sheet id never take part in any
            // restack.
            var bySheet = new Dictionary<string, List<Element>>();
            foreach (var el in registry.GetAllElementsEverywhere())
            {
                if (string.IsNullOrEmpty(el.sheetId)) continue;
                if (!bySheet.TryGetValue(el.sheetId, out var list))
                    bySheet[el.sheetId] = list = new List<Element>();
                list.Add(el);
            }

            // Set true after the first backup attempt even if that attempt returned early or
            // failed, so the copy is tried at most once per run and only when at least one legacy
            // sheet exists.
            bool backedUp = false;
            int restacked = 0;
            foreach (var kv in bySheet)
            {
                if (!IsLegacySheet(kv.Value)) continue;
                if (!backedUp)
                {
                    BackupOriginalPositions();
                    backedUp = true;
                }
                if (RestackSheet(kv.Key, kv.Value)) restacked++;
            }
            // Links are only pruned when some sheet was actually restacked; otherwise the story
            // stays exactly as loaded.
            if (restacked > 0)
            {
                PruneStaleHomecomingLinks(registry);
                Debug.Log($"[LegacyFlowMigrator] Restacked {restacked} whiteboard-era sheet(s) for the writer view.");
            }
        }

        /// Any active homecoming link whose host element no longer lists the
        /// homecoming id among its outgoing connections is deactivated.
        static void PruneStaleHomecomingLinks(StoryRegistry registry)
        {
            // Without a bank manager or a link bank there is nothing to prune.
            var links = BankManager.Instance?.HomecomingLinks;
            if (links == null) return;
            // Iterates a copy of the active set, so the loop does not depend on any change that
            // Deactivate makes to that set.
            foreach (var link in new List<HomecomingLinkData>(links.GetActive()))
            {
                var host = registry.GetElement(link.source_id);
                // Links whose host element can't be found are kept; only a host that exists but
                // lacks the homecoming id as an outgoing connection triggers deactivation.
                if (host == null || host.outgoingConnections.Contains(link.homecoming_id)) continue;
                links.Deactivate(link.Id);
                Debug.Log($"[LegacyFlowMigrator] Deactivated stale homecoming link {link.source_id} → {link.homecoming_id} (not in the story's persisted canon).");
            }
        }

        static bool IsLegacySheet(List<Element> els)
        {
            // A sheet with zero or one element has nothing to spread out, so it never counts as
            // legacy.
            if (els.Count < 2) return false;
            // Any writer edit or branch id means the sheet is modern and left alone.
            foreach (var e in els)
            {
                if (e.HasWriterY || e.writerX != 0f || !string.IsNullOrEmpty(e.branchId)) return false;
            }
            return true;
        }

        static void BackupOriginalPositions()
        {
            try
            {
                var path = BankManager.Instance?.BasePath;
                // With no base path there is no known positions file, so the backup is skipped
                // silently.
                if (string.IsNullOrEmpty(path)) return;
                string src = Path.Combine(path, "element_positions.csv");
                string dst = Path.Combine(path, "element_positions.pre-writer.csv");
                // The backup is only created if it doesn't exist yet, so a later run never
                // overwrites the first copy of the pre-migration positions.
                if (File.Exists(src) && !File.Exists(dst))
                    File.Copy(src, dst);
            }
            catch (Exception e)
            {
                // A failed backup only logs a warning; the caller goes on to restack regardless.
                Debug.LogWarning($"[LegacyFlowMigrator] Could not back up element_positions.csv: {e.Message}");
            }
        }

        static bool RestackSheet(string sheetId, List<Element> members)
        {
            // Throws on duplicate ids within a sheet; EnsureMigrated catches the exception and
            // logs the failure.
            var byId = members.ToDictionary(e => e.id);
            // Flow graph limited to this sheet: edges to elements on other sheets are dropped.
            // Since every kept target is in byId, NextOf simply picks the first entry.
            var outs = new Dictionary<string, List<string>>();
            var incoming = new Dictionary<string, int>();
            foreach (var e in members)
            {
                var l = new List<string>();
                foreach (var id in e.outgoingConnections)
                {
                    if (!byId.ContainsKey(id)) continue;
                    if (id == e.pairedTurnId) continue;   // weave pair — no flow
                    l.Add(id);
                }
                outs[e.id] = l;
            }
            foreach (var l in outs.Values)
                foreach (var id in l) incoming[id] = incoming.TryGetValue(id, out int c) ? c + 1 : 1;

            var roots = members.Where(e => e.elementType == ElementType.Beginning || e.IsTurnDestinationHalf).ToList();
            // A sheet with no Beginning and no turn destination half has no place to start, so it
            // is left untouched.
            if (roots.Count == 0) return false;
            // A Beginning element wins as the primary root. Otherwise the turn destination with
            // the highest turn id number is used, and its x becomes the start of the flow axis.
            var primary = roots.FirstOrDefault(r => r.elementType == ElementType.Beginning)
                ?? roots.OrderByDescending(r => Element.TurnIdNumber(r.id)).First();

            var chain = new List<Element> { primary };
            // The remaining roots follow in left-to-right order, so their chains come after the
            // primary chain on the main line.
            chain.AddRange(roots.Where(r => r != primary).OrderBy(r => r.position.x));

            var main = new List<Element>();
            var branches = new Dictionary<string, List<Element>>();
            var visited = new HashSet<string>();

            foreach (var seed in chain)
            {
                Element curr = seed;
                // visited.Add returns false on an id already placed, which stops cycles and keeps
                // two chains from claiming the same element.
                while (curr != null && visited.Add(curr.id))
                {
                    main.Add(curr);
                    // At a fork the walk jumps to the merge node. When the branches never merge,
                    // WalkForkBranches returns null and this chain ends.
                    curr = curr.IsFork ? WalkForkBranches(curr, byId, outs, incoming, branches, visited)
                                       : NextOf(curr, outs, byId);
                }
            }
            foreach (var e in members.OrderBy(m => m.position.x))
            {
                // Unreached elements are appended in x order, unless they are cases or already
                // belong to a branch, so they still get flow positions after the chains.
                if (visited.Contains(e.id) || e.IsCase || branches.Values.Any(b => b.Contains(e))) continue;
                main.Add(e);
            }

            // Assign flow x's: beats are spread evenly over 20 units starting
            // at the primary root's x, branch members between their fork and
            // the next beat.
            float x0 = primary.position.x;
            int last = main.Count - 1;
            // Also covers an empty main line, when last is -1.
            if (last <= 0) return false;          // single beat — nothing spread yet
            // The step divides 20 units among all beats. Example: 5 beats give s = 4, so the beats
            // land at x0, x0+4, x0+8, x0+12 and x0+16.
            float s = 20f / (last + 1);
            for (int i = 0; i < main.Count; i++)
            {
                float x = x0 + i * s;
                SetFlow(main[i], x);
                if (main[i].IsFork)
                {
                    var bs = outs[main[i].id];
                    // len is the longest branch of this fork, at least 1. Every branch is spaced
                    // by s/(len+1), so all of them end before the next beat.
                    int len = 1;
                    foreach (var id in bs)
                        if (branches.TryGetValue(id, out var b) && b.Count > len) len = b.Count;
                    foreach (var id in bs)
                    {
                        if (byId.TryGetValue(id, out var bh)) SetFlow(bh, x);   // branch head at the fork's x
                        if (branches.TryGetValue(id, out var b))
                            for (int k = 0; k < b.Count; k++)
                            {
                                // Example: s = 4 and len = 3 give a step of 1, so members of a
                                // 3-long branch sit at x+1, x+2 and x+3. The next beat is at x+4.
                                SetFlow(b[k], x + (k + 1) * s / (len + 1));
                                b[k].branchId = id;   // chain membership for the per-branch marking
                            }
                    }
                }
            }
            return true;
        }

        /// <summary>Walks a fork's branches; returns the merge node if one is detected.</summary>
        static Element WalkForkBranches(Element fork, Dictionary<string, Element> byId, Dictionary<string, List<string>> outs,
            Dictionary<string, int> incoming, Dictionary<string, List<Element>> branches, HashSet<string> visited)
        {
            // The first merge found is kept. A different merge found on a later branch only logs a
            // warning and does not replace it.
            Element merge = null;
            foreach (var bid in outs[fork.id])
            {
                if (!byId.TryGetValue(bid, out var head)) continue;
                // The branch head is marked visited but not added to the list; RestackSheet places
                // it at the fork's own x.
                visited.Add(bid);
                var list = new List<Element>();
                var nxt = NextOf(head, outs, byId);
                while (nxt != null)
                {
                    // A Homecoming element, or any element with more than one in-sheet
                    // predecessor, ends the branch as its merge. The merge is not marked visited,
                    // so the main walk adds it as the next beat.
                    bool isMerge = nxt.elementType == ElementType.Homecoming || (incoming.TryGetValue(nxt.id, out int inc) && inc > 1);
                    if (isMerge)
                    {
                        if (merge != null && merge.id != nxt.id)
                            Debug.LogWarning($"[LegacyFlowMigrator] Fork {fork.id}: branches merge at different nodes ({merge.id} vs {nxt.id}) — the cardinal model supports one merge per fork; verify this sheet.");
                        else
                            merge = nxt;
                        break;
                    }
                    // An element already placed elsewhere cuts the branch short, so no element
                    // ends up in two branches or in a branch and the main line.
                    if (!visited.Add(nxt.id)) break;
                    list.Add(nxt);
                    // End-of-chapter and turn elements are included in the branch and then end it.
                    if (IsBranchTerminal(nxt)) break;
                    nxt = NextOf(nxt, outs, byId);
                }
                // Every valid branch head gets an entry, even if empty. A branch that only ever
                // reaches already-visited elements has no members to place.
                branches[bid] = list;
            }
            return merge;
        }

        static bool IsBranchTerminal(Element e)
        {
            return e.elementType == ElementType.EndOfChapter || e.elementType == ElementType.Turn;
        }

        /// <summary>
        /// Only the first surviving successor is followed; further outgoing links from a non-fork
        /// element are ignored in the layout.
        /// </summary>
        static Element NextOf(Element e, Dictionary<string, List<string>> outs, Dictionary<string, Element> byId)
        {
            foreach (var id in outs[e.id])
                if (byId.TryGetValue(id, out var t)) return t;
            return null;
        }

        /// <summary>
        /// Only x changes, so the vertical layout from the old tool is kept.
        /// </summary>
        static void SetFlow(Element e, float x) => e.position = new Vector2(x, e.position.y);
    }
}
