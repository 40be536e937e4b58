/*
 * Handles the New, Open, Save, Save As and window-close commands for the single paper held in
 * Paper.CurrentPieceOfPaper. Initialize must run before the file commands, which use the stored
 * form and dialogs. Before the paper is replaced or the window closes, a nonzero
 * PieceOfPaperQueue.Pointer is taken as unsaved changes and the user is asked to save. After a
 * save, the same check decides whether to go on. A successful save or open clears the queue and
 * adds one entry, and the full path in Settings.CurrentFilename is kept in step with the form
 * title.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Paper
{
	static class ActionsForFile
	{
		/// <summary>
		/// Short file name used in the title and the save message, kept apart from the full path in
		/// Settings.CurrentFilename; only AssignCurrentFullFilename sets it.
		/// </summary>
		static String CurrentFilename = "";
		public static System.Windows.Forms.Form MainForm;
		public static System.Windows.Forms.SaveFileDialog SaveFileDialogSaveFileAs;
		public static System.Windows.Forms.OpenFileDialog OpenFileDialogOpenXml;

		/// <summary>
		/// Stores the main form and the two file dialogs for the later commands; nothing here
		/// checks them for null, so this call has to come first.
		/// </summary>
		public static void Initialize(System.Windows.Forms.Form MainForm,
			System.Windows.Forms.SaveFileDialog SaveFileDialogSaveFileAs, System.Windows.Forms.OpenFileDialog OpenFileDialogOpenXml)
		{
			ActionsForFile.MainForm = MainForm;
			ActionsForFile.SaveFileDialogSaveFileAs = SaveFileDialogSaveFileAs;
			ActionsForFile.OpenFileDialogOpenXml = OpenFileDialogOpenXml;
		}

		/// <summary>
		/// The old full path is kept in Settings.PreviousFilename, and the current path becomes
		/// empty, which FileSave reads as a request to ask for a name through Save As.
		/// </summary>
		public static void AssignNullCurrentFullFilename()
		{
			Settings.PreviousFilename = Settings.CurrentFilename;
			Settings.CurrentFilename = "";
			MainForm.Text = Settings.UntitledFilename + " - " + Settings.ApplicationName;
		}

		/// <summary>
		/// An empty path yields the untitled name through GetCleanFilename, so putting back a saved
		/// empty name restores an untitled paper correctly.
		/// </summary>
		public static void AssignCurrentFullFilename(String FullFilename)
		{
			Settings.CurrentFilename = FullFilename;
			CurrentFilename = GetCleanFilename(FullFilename);
			MainForm.Text = CurrentFilename + " - " + Settings.ApplicationName;
		}

		/// <summary>
		/// Returns only the last path segment, for example "docs/plan.xml" gives "plan.xml".
		/// </summary>
		private static String GetCleanFilename(String FullFilePath)
		{
			// An untitled paper has no file name to put back after a failed open or save
			if (FullFilePath.Length == 0) return Settings.UntitledFilename;
			FileInfo fileInf = new FileInfo(FullFilePath);
			return fileInf.Name;
		}

		/// <summary>
		/// Callers save on Yes, stop on Cancel and go on without saving on No.
		/// </summary>
		private static System.Windows.Forms.DialogResult ShowSaveChangesDialog()
		{
			string tempFilename = Settings.CurrentFilename;
			if (tempFilename == "")
			{
				tempFilename = Settings.UntitledFilename;
			}
			return System.Windows.Forms.MessageBox.Show("Do You want to save changes in `"
				+ tempFilename + "` ?", "Save File?", System.Windows.Forms.MessageBoxButtons.YesNoCancel,
				System.Windows.Forms.MessageBoxIcon.Question);
		}

		/// <summary>
		/// An existing paper object is emptied in place rather than replaced. The prompt appears
		/// only when the paper has nodes and the queue pointer is above zero.
		/// </summary>
		public static void FileNew()
		{
			// Before closing current file - ask Save changes ?
			if (Paper.CurrentPieceOfPaper != null)
			{
				if (Paper.CurrentPieceOfPaper.GetRealCountOfNodes() > 0 && PieceOfPaperQueue.Pointer > 0)
				{
					System.Windows.Forms.DialogResult Dr = ShowSaveChangesDialog(); // MessageBox with three choices
					if (Dr == System.Windows.Forms.DialogResult.Cancel)
					{
						return;
					}
					else if (Dr == System.Windows.Forms.DialogResult.Yes)
					{
						FileSave(false);
						if (PieceOfPaperQueue.Pointer > 0) return; // not saved: the paper stays
					}
				}
				// and delete current paper
				Paper.CurrentPieceOfPaper.DeleteAllNodes();
			}
			else
			{
				Paper.CurrentPieceOfPaper = new PieceOfPaper();
			}
			// New file
			ActionsForFile.AssignNullCurrentFullFilename();
			PieceOfPaperQueue.Clear();
			// The scroll origin is reset to 0,0 before the screen is moved and redrawn.
			GraphicScreen.ZeroX = 0;
			GraphicScreen.ZeroY = 0;
			GraphicScreen.MoveScreenToZeroXY();
			GraphicScreen.RenderScreen();
			// Added after Clear, so the queue starts from a single entry; FileClose treats that
			// state, with the pointer at zero, as having nothing to save.
			PieceOfPaperQueue.Add();
		}

		/// <summary>
		/// Saves under the current path, or goes through Save As when the paper is untitled. A
		/// failure shows a message and leaves the queue untouched, so callers that check Pointer
		/// afterwards see the same unsaved state.
		/// </summary>
		public static void FileSave(bool ShowMessageBoxAfterSave)
		{
			bool wasSchematicView = false;
			// Schematic zoom is switched to normal for the save and restored afterwards;
			// exceptions from the save are caught inside, so the restore still runs.
			if (Paper.IsSchematicView)
			{
				GraphicScreen.ZoomToNormal();
				wasSchematicView = true;
			}
			// Save current on its file or do FileSaveAs
			if (Settings.CurrentFilename == "")
			{
				FileSaveAs(false);
			}
			else
			{
				try
				{
					string SaveStatus = XmlDataLayer.SavePaperToFile(Settings.CurrentFilename,
						GraphicScreen.ZeroX, GraphicScreen.ZeroY, false);
					// An empty status string means success; any other text is the error shown to
					// the user.
					if (SaveStatus.Length == 0)
					{
						PieceOfPaperQueue.Clear();
						PieceOfPaperQueue.Add();
						if (ShowMessageBoxAfterSave)
						{
							System.Windows.Forms.MessageBox.Show("`" + ActionsForFile.CurrentFilename
								+ "` saved successful.", "Info", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
						}
					}
					else
					{
						System.Windows.Forms.MessageBox.Show(SaveStatus);
					}
				}
				catch (Exception Ex)
				{
					System.Windows.Forms.MessageBox.Show(Ex.Message);
				}
			}
			if (wasSchematicView)
			{
				GraphicScreen.ZoomToSchematic();
			}
		}

		/// <summary>
		/// CopyImagesLocal is passed through to the data layer unchanged; cancelling the dialog
		/// leaves the name, the queue and the paper as they were.
		/// </summary>
		public static void FileSaveAs(bool CopyImagesLocal)
		{
			bool wasSchematicView = false;
			if (Paper.IsSchematicView)
			{
				GraphicScreen.ZoomToNormal();
				wasSchematicView = true;
			}
			if (SaveFileDialogSaveFileAs.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				try
				{
					// The new name is assigned before saving; on an error status the previous name
					// is put back.
					string TempFilename = Settings.CurrentFilename;
					ActionsForFile.AssignCurrentFullFilename(SaveFileDialogSaveFileAs.FileName);
					string SaveStatus = XmlDataLayer.SavePaperToFile(SaveFileDialogSaveFileAs.FileName,
						GraphicScreen.ZeroX, GraphicScreen.ZeroY, CopyImagesLocal);
					if (SaveStatus.Length == 0)
					{
						PieceOfPaperQueue.Clear();
						PieceOfPaperQueue.Add();
					}
					else
					{
						ActionsForFile.AssignCurrentFullFilename(TempFilename);
						System.Windows.Forms.MessageBox.Show(SaveStatus);
					}
				}
				catch (Exception Ex)
				{
					System.Windows.Forms.MessageBox.Show(Ex.Message);
				}
			}
			if (wasSchematicView)
			{
				GraphicScreen.ZoomToSchematic();
			}
		}

		/// <summary>
		/// The save prompt works as in FileNew, then the user picks a file; cancelling either
		/// dialog, or a failed save, keeps the current paper.
		/// </summary>
		public static void FileOpen()
		{
			// Before closing current file - ask Save changes ?
			if (Paper.CurrentPieceOfPaper.GetRealCountOfNodes() > 0 && PieceOfPaperQueue.Pointer > 0)
			{
				System.Windows.Forms.DialogResult Dr = ShowSaveChangesDialog(); // MessageBox with three choices
				if (Dr == System.Windows.Forms.DialogResult.Cancel)
				{
					return;
				}
				else if (Dr == System.Windows.Forms.DialogResult.Yes)
				{
					FileSave(false);
					if (PieceOfPaperQueue.Pointer > 0) return; // not saved: the paper stays
				}
			}
			if (OpenFileDialogOpenXml.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				OpenFileWithoutDialog(OpenFileDialogOpenXml.FileName);
			}
		}

		/// <summary>
		/// Makes the loaded paper current only when it has at least one node; otherwise the old
		/// paper stays and its name is restored. Returns false only when an exception is thrown, so
		/// an empty or faulty file still returns true after any error message.
		/// </summary>
		public static bool OpenFileWithoutDialog(String Filename)
		{
			String OldFilename = Settings.CurrentFilename;
			PieceOfPaper OldPaper = Paper.CurrentPieceOfPaper;
			try
			{
				// The name is set before loading; the checks below put OldFilename back whenever
				// the paper object did not change.
				AssignCurrentFullFilename(Filename);
				PieceOfPaper cp = XmlDataLayer.GetNodesFromFile(Filename);
				if (cp.CountOfNodes > 0)
				{
					Paper.CurrentPieceOfPaper = cp;
					Paper.CurrentPieceOfPaper.AssignAllDependentCoordinatesForAllLinks();
					// The saved scroll origin is applied only when reading it left
					// XmlDataLayer.lastError empty; otherwise the view keeps its position.
					int[] ZeroXY = XmlDataLayer.GetZeroXYFromFile(Filename);
					if (XmlDataLayer.lastError.Length == 0)
					{
						GraphicScreen.ZeroX = ZeroXY[0];
						GraphicScreen.ZeroY = ZeroXY[1];
						GraphicScreen.MoveScreenToZeroXY();
					}
					PieceOfPaperQueue.Clear();
					PieceOfPaperQueue.Add();
					GraphicScreen.RenderScreen();
				}
				// Checked whether or not nodes were loaded, so an error left by the data layer is
				// shown in both cases.
				if (XmlDataLayer.lastError.Length > 0) // Was Error
				{
					System.Windows.Forms.MessageBox.Show(XmlDataLayer.lastError, "Error",
						System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
				}
				if (Paper.CurrentPieceOfPaper == OldPaper) // Nothing opened: the old paper keeps its name
				{
					AssignCurrentFullFilename(OldFilename);
				}
				return true;
			}
			catch (Exception Ex)
			{
				if (Paper.CurrentPieceOfPaper == OldPaper) AssignCurrentFullFilename(OldFilename);
				string ErrString = "Error opening file " + Filename;
				System.Windows.Forms.MessageBox.Show(ErrString + Ex.Message, "Error",
					System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
				return false;
			}
		}

		/// <summary>
		/// Runs while the form closes and sets e.Cancel to keep it open. There is no prompt when
		/// the paper has no nodes, or when the queue holds only its single starting entry with the
		/// pointer at zero. Answering No closes without saving.
		/// </summary>
		public static void FileClose(System.Windows.Forms.FormClosingEventArgs e)
		{
			if (Paper.CurrentPieceOfPaper.GetRealCountOfNodes() == 0)
			{
				return;
			}
			if (PieceOfPaperQueue.Pointer == 0 && PieceOfPaperQueue.Queue.Count == 1)
			{
				return;
			}
			System.Windows.Forms.DialogResult Dr = ShowSaveChangesDialog(); // MessageBox with three choices
			if (Dr == System.Windows.Forms.DialogResult.Yes)
			{
				FileSave(false);
				// not saved: the window stays open with the changes
				e.Cancel = PieceOfPaperQueue.Pointer > 0 || PieceOfPaperQueue.Queue.Count > 1;
			}
			else if (Dr == System.Windows.Forms.DialogResult.Cancel)
			{
				e.Cancel = true;
				return;
			}
		}

	}
}
