namespace PageTurnEditor.Data
{
    /// <summary>What a card is; element_positions.csv holds it in snake case (end_of_chapter).</summary>
    public enum ElementType
    {
        Beginning,
        Frame,
        Dialogue,
        Description,
        Sound,
        Action,
        Choice,
        ChoiceCase,
        Risk,
        RiskCase,
        Evaluate,
        EvaluateCase,
        Turn,
        Homecoming,
        EndOfChapter
    }
}
