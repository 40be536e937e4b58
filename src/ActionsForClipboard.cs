/*
 * Moves selected nodes between the current paper and the system clipboard as XML text from
 * XmlDataLayer. In schematic view each operation switches to normal zoom first and back at the
 * end, so the XML is written and read at normal zoom. Paste tries, in order, XML nodes, a URI, an
 * existing file path and plain text. It uses the clipboard's file drop list only when there is no
 * text. Copy and paste retry clipboard access up to ten times, 100 ms apart, since another process
 * can hold the clipboard briefly.
 */
using System;
using System.Windows.Forms;

using Paper.Properties;
using System.Collections.Specialized;
using System.IO;
using System.Threading;

namespace Paper
{
    static class ActionsForClipboard
    {
        /// <summary>
        /// Вырезать в буфер выделенные вершины
        /// </summary>
        public static void CutToClipboard()
        {
            if (Paper.CurrentPieceOfPaper.GetCountOfSelectedNodes() > 0)
            {
                bool isSchematicView = false;
                if (Paper.IsSchematicView)
                {
                    isSchematicView = true;
                    GraphicScreen.ZoomToNormalByMouse(false);
                }

                // Cut sets the text once, without the retry loop; the selected nodes are deleted
                // only after the XML has been put on the clipboard, and a failure is shown.
                try
                {
                    Clipboard.SetText(XmlDataLayer.GetNodesInXmlFromPaper(true, false));
                    Paper.CurrentPieceOfPaper.DeleteAllSelectedNodes();
                    PieceOfPaperQueue.Add();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Error");
                }

                if (isSchematicView)
                {
                    GraphicScreen.ZoomToSchematicByMouse(false);
                }
                GraphicScreen.RenderScreen();
            }
        }

        /// <summary>
        /// Копировать в буфер обмена выделенные вершины
        /// </summary>
        public static void CopyToClipboard()
        {
            if (Paper.CurrentPieceOfPaper.GetCountOfSelectedNodes() > 0)
            {
                bool isSchematicView = false;
                if (Paper.IsSchematicView)
                {
                    isSchematicView = true;
                    GraphicScreen.ZoomToNormalByMouse(false);
                }

                string s = XmlDataLayer.GetNodesInXmlFromPaper(true, false);
                // At most ten attempts with 100 ms sleeps, so a locked clipboard can block the
                // calling thread for about a second. If every attempt fails, the copy does
                // nothing.
                for (int i = 0; i < 10; i++)
                {
                    try
                    {
                        Clipboard.SetText(s);
                        break;
                    }
                    catch
                    {
                        System.Threading.Thread.Sleep(100);
                        continue;
                    }
                }

                if (isSchematicView)
                {
                    GraphicScreen.ZoomToSchematicByMouse(false);
                }
            }
        }

        /// <summary>
        /// попытаться проанализировать текст из буфера как xml контент вершин, и вставить его в текущий лист,
        /// либо как список адресов либо как адрес вставить сам текст
        /// </summary>
        public static void PasteFromClipboard()
        {
            // piece starts as an empty PieceOfPaper, so the node-count check below also works when
            // the text is empty or not valid XML.
            PieceOfPaper piece = new PieceOfPaper();
            bool isSchematicView = false;
            if (Paper.IsSchematicView)
            {
                isSchematicView = true;
                GraphicScreen.ZoomToNormalByMouse(false);
            }

            string text = string.Empty;
            int i;
            // Same retry pattern as copying; text stays empty if every attempt fails.
            for (i = 0; i < 10; i++)
            {
                try
                {
                    text = Clipboard.GetText();
                    break;
                }
                catch
                {
                    System.Threading.Thread.Sleep(100);
                    continue;
                }
            }
            // The file drop list is read now but used only when the clipboard holds no text.
            StringCollection clipboardFileDropList = null;
            if (Clipboard.ContainsFileDropList())
            {
                clipboardFileDropList = Clipboard.GetFileDropList();
            }
            
            if (text.Length > 0)
            {
                try
                {
                    piece = XmlDataLayer.GetNodesFromString(text);
                    // Pasted nodes are moved to the mouse position converted from panel to paper
                    // coordinates.
                    piece.MoveTo(GraphicScreen.PanelMouseX - GraphicScreen.ZeroX,
                        GraphicScreen.PanelMouseY - GraphicScreen.ZeroY);
                }
                catch { }
            }
            // A null result, or XML with no nodes, falls through to the plain-text cases.
            if (piece != null && piece.CountOfNodes > 0)
            {
                Paper.AddPieceOfPaper(piece);
                PieceOfPaperQueue.Add();
            }
            else if (text.Length > 0)
            {
                // The current state is recorded before this change and recorded again at the end
                // of the method.
                PieceOfPaperQueue.Add();

                bool wasAdded = false;
                try
                {
                    // The Uri constructor throws for text that is not an absolute URI, which leads
                    // to the fallback below. An absolute Windows path such as C:\a.txt parses as a
                    // file Uri and goes to DropFileToPaper.
                    Uri uri = new Uri(text);
                    if (!uri.IsFile)
                    {
                        GraphicScreen.DropHyperlinkToPaper(uri.ToString(), uri.ToString());
                        wasAdded = true;
                    }
                    else
                    {
                        GraphicScreen.DropFileToPaper(uri.ToString());
                        wasAdded = true;
                    }
                }
                catch { }

                if (!wasAdded)
                {
                    if (System.IO.File.Exists(text))
                    {
                        GraphicScreen.DropFileToPaper(text);
                    }
                    else
                    {
                        // Any other text becomes a new node at the mouse position, styled with the
                        // defaults of the Node(x, y, text) constructor.
                        Paper.CurrentPieceOfPaper.AddNode(
                           new Node(GraphicScreen.PanelMouseX - GraphicScreen.ZeroX,
                           GraphicScreen.PanelMouseY - GraphicScreen.ZeroY,
                           text));
                    }
                }
            }
            else if (clipboardFileDropList != null && clipboardFileDropList.Count > 0)
            {
                PieceOfPaperQueue.Add();
                // The StringCollection is copied into an array for DropFilesToPaper.
                string[] filenames = new string[clipboardFileDropList.Count];
                for (int j = 0; j < clipboardFileDropList.Count; j++)
                {
                    filenames[j] = clipboardFileDropList[j];
                }
                GraphicScreen.DropFilesToPaper(filenames);
            }

            if (isSchematicView)
            {
                GraphicScreen.ZoomToSchematicByMouse(false);
            }
            // Geometry for every link is recomputed after the zoom is restored; then the state is
            // recorded and the screen redrawn.
            Paper.CurrentPieceOfPaper.AssignAllDependentCoordinatesForAllLinks();
            PieceOfPaperQueue.Add();
            GraphicScreen.RenderScreen();
        }
    }
}
