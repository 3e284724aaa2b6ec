using PageTurnEditor.Data.Banks;

namespace PageTurnEditor.Flow
{
    public static class ForkComputer
    {
        /// <summary>
        /// Whether the fork's outgoing connections lead to an active case element; the else case
        /// of a check is no real option.
        /// </summary>
        public static bool ForkHasRealCases(string forkId)
        {
            BankManager bank = BankManager.Instance;
            ElementPositionData fork = bank.ElementPositions.Get(forkId);
            if (fork == null) return false;
            foreach (string id in fork.OutgoingIds)
            {
                ElementPositionData target = bank.ElementPositions.Get(id);
                if (target == null || !target.active || target.type == null || !target.type.EndsWith("_case")) continue;
                EvaluateCaseData evaluateCase = bank.EvaluateCases.Get(id);
                if (evaluateCase == null || !evaluateCase.is_else) return true;
            }
            return false;
        }
    }
}
