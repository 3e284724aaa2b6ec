using System.Collections.Generic;
using System.Linq;
using PageTurnEditor.Data;
using PageTurnEditor.Data.Banks;

namespace PageTurnEditor.Export
{
    /// <summary>
    /// What the reader can get to, read from the open bank's element_positions rows.
    /// </summary>
    public static class ExportReachability
    {
        /// <summary>
        /// The id and every active element reached from it along outgoing connections and, from
        /// the first turn of a pair, across the page turn to its pair.
        /// </summary>
        public static HashSet<string> ReachableFrom(string id)
        {
            var reached = new HashSet<string> { id };
            var positions = BankManager.Instance.ElementPositions;
            var pending = new Stack<string>(reached);
            while (pending.Count > 0)
            {
                ElementPositionData pos = positions.Get(pending.Pop());
                if (pos == null || !pos.active) continue;
                var next = pos.OutgoingIds.ToList();
                if (pos.type == "turn" && !string.IsNullOrEmpty(pos.paired_turn_id) && Element.TurnIdCompare(pos.id, pos.paired_turn_id) < 0)
                    next.Add(pos.paired_turn_id);
                foreach (string nextId in next)
                {
                    ElementPositionData target = positions.Get(nextId);
                    if (target != null && target.active && reached.Add(nextId)) pending.Push(nextId);
                }
            }
            return reached;
        }

        /// <summary>Everything reachable from the chapter's active beginnings.</summary>
        public static HashSet<string> ReachableInChapter(string chapterId)
        {
            BankManager bank = BankManager.Instance;
            string firstChapterId = bank.ChapterConfig.GetActive().FirstOrDefault()?.id ?? "";
            var reached = new HashSet<string>();
            foreach (BeginningData begin in bank.Beginnings.GetActive())
                if (ValidationEngine.BelongsToChapter(begin.chapter, chapterId, firstChapterId))
                    reached.UnionWith(ReachableFrom(begin.id));
            return reached;
        }
    }
}
