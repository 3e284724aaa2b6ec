using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using PageTurnEditor.Data.Banks;

namespace PageTurnEditor.Data
{
    /// <summary>
    /// The story's elements, made from the bank's element_positions rows and written back to them.
    /// </summary>
    public class StoryRegistry
    {
        readonly BankManager bank;
        readonly List<Element> elements = new List<Element>();

        public StoryRegistry(BankManager bank)
        {
            this.bank = bank;
            foreach (ElementPositionData row in bank.ElementPositions.GetActive())
            {
                elements.Add(new Element
                {
                    id = row.id,
                    elementType = (ElementType)Enum.Parse(typeof(ElementType), row.type.Replace("_", ""), true),
                    position = new Vector2(row.position_x, row.position_y),
                    sheetId = row.sheet_id,
                    outgoingConnections = row.OutgoingIds.ToList(),
                    pairedTurnId = row.paired_turn_id,
                    suspended = row.suspended,
                    writerX = row.writer_x,
                    writerY = row.writer_y,
                    branchId = row.branch_id
                });
            }
        }

        /// <summary>The elements on the canvas (not suspended).</summary>
        public List<Element> GetAllElements() => elements.Where(e => !e.suspended).ToList();

        public List<Element> GetAllElementsEverywhere() => new List<Element>(elements);

        public Element GetElement(string id) => elements.Find(e => e.id == id);

        /// <summary>
        /// Makes &lt;type&gt;_&lt;n&gt;, n one past the highest in use for that type. A null sheet
        /// leaves the element on no sheet.
        /// </summary>
        public Element CreateElementAt(ElementType type, Vector2 position, string sheetId, string chapter)
        {
            int n = elements.Where(e => e.elementType == type).Select(e => Element.TurnIdNumber(e.id)).DefaultIfEmpty(0).Max() + 1;
            var element = new Element { id = TypeName(type) + "_" + n, elementType = type, position = position, sheetId = sheetId, chapter = chapter };
            elements.Add(element);
            WriteRow(element);
            return element;
        }

        /// <summary>Takes the element out of the story; its position row is deactivated.</summary>
        public void RemoveElement(string id)
        {
            elements.RemoveAll(e => e.id == id);
            bank.ElementPositions.Deactivate(id);
        }

        /// <summary>
        /// Writes every element back into element_positions.csv, and gives a new turn its
        /// turns.csv row.
        /// </summary>
        public void Save()
        {
            foreach (Element e in elements)
            {
                WriteRow(e);
                if (e.elementType == ElementType.Turn && bank.Turns.Get(e.id) == null)
                    bank.Turns.Update(new TurnData { id = e.id, chapter = e.chapter });
            }
            bank.ElementPositions.Save();
            bank.Turns.Save();
        }

        void WriteRow(Element e)
        {
            ElementPositionData row = bank.ElementPositions.Get(e.id) ?? new ElementPositionData { id = e.id };
            row.active = true;
            row.type = TypeName(e.elementType);
            row.sheet_id = e.sheetId;
            row.position_x = e.position.x;
            row.position_y = e.position.y;
            row.paired_turn_id = e.pairedTurnId;
            row.suspended = e.suspended;
            row.outgoing = string.Join(";", e.outgoingConnections);
            row.writer_x = e.writerX;
            row.writer_y = e.writerY;
            row.branch_id = e.branchId;
            bank.ElementPositions.Update(row);
        }

        static string TypeName(ElementType type) => Regex.Replace(type.ToString(), "(?<!^)([A-Z])", "_$1").ToLowerInvariant();
    }
}
