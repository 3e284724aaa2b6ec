using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace PageTurnEditor.Data
{
    /// <summary>
    /// One card of the story, as laid out on the canvas.
    /// </summary>
    public class Element
    {
        public string id;
        public ElementType elementType;
        /// <summary>Position in data space.</summary>
        public Vector2 position;
        public string sheetId;
        public string chapter;
        public List<string> outgoingConnections = new List<string>();
        public string pairedTurnId;
        /// <summary>Off the canvas for now; kept in the story.</summary>
        public bool suspended;
        public float writerX;
        public float? writerY;
        public string branchId;

        public bool HasWriterY => writerY.HasValue;

        public bool IsFork => elementType == ElementType.Choice || elementType == ElementType.Risk || elementType == ElementType.Evaluate;

        public bool IsCase => elementType == ElementType.ChoiceCase || elementType == ElementType.RiskCase || elementType == ElementType.EvaluateCase;

        /// <summary>The turn of a pair that sorts second: the page the reader turns to.</summary>
        public bool IsTurnDestinationHalf => elementType == ElementType.Turn && !string.IsNullOrEmpty(pairedTurnId) && TurnIdCompare(id, pairedTurnId) > 0;

        /// <summary>The number that ends an id (turn_12 gives 12), or -1 when there is none.</summary>
        public static int TurnIdNumber(string id)
        {
            Match m = Regex.Match(id ?? "", @"\d+$");
            return m.Success ? int.Parse(m.Value) : -1;
        }

        /// <summary>Orders turn ids by their number, then ordinally.</summary>
        public static int TurnIdCompare(string a, string b)
        {
            int byNumber = TurnIdNumber(a).CompareTo(TurnIdNumber(b));
            return byNumber != 0 ? byNumber : string.CompareOrdinal(a, b);
        }
    }
}
