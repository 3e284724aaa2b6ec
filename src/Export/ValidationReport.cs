/*
 * Collects what a validation run finds: Error and Warning both go through Add, which appends one
 * Entry flagged as error or not, so Entries keeps report order and keeps duplicates.
 */
using System.Collections.Generic;

namespace PageTurnEditor.Export
{
    /// <summary>
    /// What a validation run found, in the order it was found.
    /// </summary>
    public class ValidationReport
    {
        public class Entry
        {
            /// <summary>
            /// True for entries from Error, false for those from Warning.
            /// </summary>
            public bool isError;
            public string code, message, elementId, chapterId;
        }

        public readonly List<Entry> Entries = new List<Entry>();

        public void Error(string code, string message, string elementId, string chapterId) => Add(true, code, message, elementId, chapterId);

        public void Warning(string code, string message, string elementId, string chapterId) => Add(false, code, message, elementId, chapterId);

        void Add(bool isError, string code, string message, string elementId, string chapterId)
        {
            Entries.Add(new Entry { isError = isError, code = code, message = message, elementId = elementId, chapterId = chapterId });
        }
    }
}
