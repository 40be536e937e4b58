/*
 * The undo history. Each record is the current paper as XmlDataLayer writes it, taken after a
 * change; a record equal to the current one adds nothing. Pointer is the index of the current
 * record in Queue. A new record drops the records that Undo left ahead of the pointer, and when
 * Settings.UndoSteps is above 0 the oldest records go so that at most that many steps can be
 * undone. Undo and Redo move the pointer and put the paper of that record back.
 */
using System.Collections.Generic;

namespace Paper
{
    static class PieceOfPaperQueue
    {
        public static List<string> Queue = new List<string>();
        public static int Pointer = -1;

        public static void Clear()
        {
            Queue.Clear();
            Pointer = -1;
        }

        public static void Add()
        {
            string record = XmlDataLayer.GetNodesInXmlFromPaper(false, false);
            if (Pointer >= 0 && Queue[Pointer] == record)
            {
                return;
            }
            Queue.RemoveRange(Pointer + 1, Queue.Count - Pointer - 1);
            Queue.Add(record);
            if (Settings.UndoSteps > 0 && Queue.Count > Settings.UndoSteps + 1)
            {
                Queue.RemoveAt(0);
            }
            Pointer = Queue.Count - 1;
        }

        public static void Undo()
        {
            if (Pointer > 0)
            {
                Pointer--;
                PutPaperBack();
            }
        }

        public static void Redo()
        {
            if (Pointer < Queue.Count - 1)
            {
                Pointer++;
                PutPaperBack();
            }
        }

        static void PutPaperBack()
        {
            Paper.CurrentPieceOfPaper = XmlDataLayer.GetNodesFromString(Queue[Pointer]);
            Paper.CurrentPieceOfPaper.AssignAllDependentCoordinatesForAllLinks();
            Paper.CurrentHoverNodeIndex = -1;
            Paper.CurrentHoverLinkIndex = -1;
            Paper.CurrentEditedNodeIndex = -1;
            GraphicScreen.RenderScreen();
        }
    }
}
