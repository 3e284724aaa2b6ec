/*
 * Finds endings that lead back into a chapter already on the reader's path: a depth-first walk
 * from the first active chapter follows each ending's chapter link and keeps the current path as a
 * stack.
 */
using System.Collections.Generic;
using System.Linq;
using PageTurnEditor.Data.Banks;
using PageTurnEditor.Export;

namespace PageTurnEditor.Flow
{
    public static class ChapterLoops
    {
        /// <summary>
        /// Walking from the first active chapter along ending links, the endings whose target
        /// chapter is already on the reader's path, their own chapter included.
        /// </summary>
        public static HashSet<string> SeveredEndings()
        {
            var severed = new HashSet<string>();
            BankManager bank = BankManager.Instance;
            string first = bank.ChapterConfig.GetActive().FirstOrDefault()?.id;
            if (first != null) Walk(bank, first, new List<string> { first }, severed);
            return severed;
        }

        static void Walk(BankManager bank, string chapterId, List<string> path, HashSet<string> severed)
        {
            foreach (EocData ending in bank.Eocs.GetActive().Where(e => ValidationEngine.BelongsToChapter(e.chapter, chapterId, path[0])))
            {
                string target = bank.GetChapterLinkTarget(ending.id);
                if (string.IsNullOrEmpty(target)) continue;
                // E.g. links ch1 to ch2, ch2 to ch3, ch3 to ch2: at path [ch1, ch2, ch3], ch3's
                // ending targets ch2, so it is severed and not walked, which ends the recursion.
                if (path.Contains(target))
                {
                    severed.Add(ending.id);
                    continue;
                }
                // Popped after the call, so sibling endings see only their own ancestors and a
                // chapter reached by two separate branches is no loop.
                path.Add(target);
                Walk(bank, target, path, severed);
                path.RemoveAt(path.Count - 1);
            }
        }
    }
}
