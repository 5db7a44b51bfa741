/*
 * Builds, shows and interprets task dialogs for recording and playing back action macros, with
 * command-line fallbacks when a dialog is not wanted. Each dialog is loaded by id from
 * AcadTaskDialogs.Source(). Where the text needs values, they go in a string dictionary. The
 * dialog is shown through the private Show, which picks an owner window and marks that a dialog is
 * on screen. The integer button result is cast to a per-dialog enum, and anything unexpected is
 * mapped to a fixed fallback. Some methods gate on CheckShowDialog, which also reads script state,
 * the EXPERT variable and DuringWPFLayoutUpdating; the others look only at the caller's bool.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Internal;
using System;
using System.Collections.Generic;
using Autodesk.Windows;
using System.Windows;
using System.Windows.Interop;

namespace Autodesk.AutoCAD.MacroRecorder
{
   	/// <summary>
   	/// Holds the two flags that coordinate dialog display with idle-time code. Every other member
   	/// is a dialog or prompt helper that reads or writes those flags only through Show and
   	/// CheckShowDialog.
   	/// </summary>
   	public class TaskDialogUtil
	{
        #region SEGFAULT WORKAROUND

		/// <summary>
		/// True only while Show is inside taskDlg.Show. Show restores the previous value
		/// afterwards, so with nested Show calls the flag stays true until the outermost one
		/// returns.
		/// </summary>
		private bool m_bDisplayingMacroTaskDialog = false;

		//A toolbar that was being displayed was currently updated its layout
		//and while doing that, a WPF-based dialog was attempted to be launched from
		//the Idle event loop. These while the toolbar was still updating its layout.
		private bool m_bDuringWPFLayoutUpdating = false;

        /// <summary>
        /// Other code reads this to tell that a task dialog is up; within this class only Show
        /// writes it.
        /// </summary>
        public bool IsDisplayMacroTaskDialog
        {
            get { return m_bDisplayingMacroTaskDialog; }

            set { m_bDisplayingMacroTaskDialog = value; }
        }

        /// <summary>
        /// Nothing in this class sets it; CheckShowDialog reads it, and while it is true every
        /// dialog that goes through that gate is suppressed.
        /// </summary>
        public bool DuringWPFLayoutUpdating
        {
            get { return m_bDuringWPFLayoutUpdating; }

            set { m_bDuringWPFLayoutUpdating = value; }
        }

		/// <summary>
		/// The fallback owner handle, used when no WPF window is given or none can be resolved.
		/// </summary>
		static IntPtr GetAcadMainWindowHandle()
		{
			return Autodesk.AutoCAD.ApplicationServices.Core.Application.MainWindow.Handle;
		}

		/// <summary>
		/// Returns the raw button id chosen in the dialog, which callers cast to their choice
		/// enums.
		/// </summary>
		int Show(TaskDialog taskDlg, Window window)
		{
			IntPtr owner      = IntPtr.Zero;
            if (window != null)
            {
				// FromVisual yields null when the window has no presentation source, for instance
				// before it is shown. The owner then stays zero and falls back to the main window.
				HwndSource hwndsrc = (HwndSource)PresentationSource.
									FromVisual(window);
				if (hwndsrc != null)
					owner = hwndsrc.Handle;
            }

			if (owner == IntPtr.Zero)
				owner = GetAcadMainWindowHandle();
				
			// The old value is saved rather than reset to false, so a dialog shown from inside
			// another dialog's idle handling does not clear the outer dialog's flag.
			bool bWasDisplaying   = IsDisplayMacroTaskDialog;
			IsDisplayMacroTaskDialog = true; //during task dialog show, idle events may get called- 
									//OPM has a handler that it should not 
									//execute..so a hack!!
			try
		    {
				return taskDlg.Show(owner);
			}
			finally 
			{
				// Runs even if taskDlg.Show throws, so the flag cannot stay stuck at true.
				IsDisplayMacroTaskDialog = bWasDisplaying; 
			}

		}


		/// <summary>
		/// Passing null means the main application window becomes the owner.
		/// </summary>
		int Show(TaskDialog taskDlg)
		{
			return Show(taskDlg, null);
		}

		#endregion

		/// <summary>
		/// Four checks in order, and any one vetoes the dialog: the caller's bSuggest, an active
		/// script, EXPERT of 2 or more, and a WPF layout update in progress. For example, with
		/// bSuggest true, no script and EXPERT = 2, the result is false and callers take their
		/// fallback.
		/// </summary>
		bool CheckShowDialog(bool bSuggest)
		{
			if (bSuggest == false)
				return false;

            if (Util.IsScriptActive)
            {
                return false;
            }

            // GetSystemVariable returns an object, so it is converted before the comparison;
            // EXPERT values 0 and 1 still allow the dialog.
            if (Convert.ToInt32(Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("EXPERT")) >= 2)
            {
                return false;
            }

			if (DuringWPFLayoutUpdating)
				return false;

			return true;
		}

        /// <summary>
        /// The command-line message is written whether or not the dialog passes CheckShowDialog.
        /// </summary>
        public void PlaybackComplete(bool showDialog)
        {
            
            //Send a message to the command line either way.
            WriteMessage(LocalResources.PLAYBACK_COMPLETE_MSG + "\n");

            if (CheckShowDialog(showDialog))
            {
                TaskDialog taskDlg = TaskDialog.CreateFromFile(AcadTaskDialogs.Source(),
                                                               AcadTaskDialogs.ActionRecorderPlaybackComplete);
                Show(taskDlg);
            }            
        }

        /// <summary>
        /// Show's int result is cast straight to this enum, so 1001 and 1002 must match the button
        /// ids in the dialog definition.
        /// </summary>
        public enum InconsistencyChoice
        {
            UseCurrentSettings = 1001,
            StopPlayback
        }

        /// <summary>
        /// When the dialog is suppressed, UseCurrentSettings is returned. The names are joined
        /// with ", " and appended to the dialog's content text, so an empty list appends nothing.
        /// </summary>
        public InconsistencyChoice Inconsistency(bool showDialog, List<string> nameList)
        {
            // Suppression returns UseCurrentSettings without building the dialog, so nameList is
            // not touched then.
            if (!CheckShowDialog(showDialog))
                return InconsistencyChoice.UseCurrentSettings;

            TaskDialog taskDlg = TaskDialog.CreateFromFile(AcadTaskDialogs.Source(),
                                                        AcadTaskDialogs.ActionRecorderInconsistency
                                                        );
           
            // Separators are only added once stringNames is non-empty. ["A","B","C"] gives "A, B,
            // C", but ["", "B"] gives "B" because the empty first name leaves the string empty.
            string stringNames = "";
            foreach (string name in nameList)
            {

                if (!String.IsNullOrEmpty(stringNames))
                    stringNames += ", ";

                stringNames += name;

            }

            taskDlg.ContentText += stringNames;

            // Any id other than 1001 or 1002, such as a close without choosing, falls back to
            // UseCurrentSettings.
            InconsistencyChoice result = (InconsistencyChoice)Show(taskDlg);

            if ((result == InconsistencyChoice.UseCurrentSettings) ||
                (result == InconsistencyChoice.StopPlayback))
                return result;
            else
                return InconsistencyChoice.UseCurrentSettings;
        }

		public enum PlaybackErrorChoice
		{
			ContinuePlayback = 1001,
			StopPlayback
		}
        /// <summary>
        /// Gated only by showDialog, not CheckShowDialog, so scripts and EXPERT do not suppress
        /// this dialog. With showDialog false the arguments are not checked and ContinuePlayback is
        /// returned.
        /// </summary>
        public PlaybackErrorChoice PlaybackError(bool showDialog, String macroName, List<String> commandPrompt, bool bfromOPM)
        {

            if (showDialog)
            {
				// When DebugUtil.Verify returns false, the method throws instead of showing a
				// dialog with a null name.
				if (!DebugUtil.Verify(macroName != null, "Invalid macro name."))
                    throw new ArgumentNullException("macroName", "Null or empty name parameter.");

				if (!DebugUtil.Verify(commandPrompt != null, "Invalid command prompt."))
                    throw new ArgumentNullException("commandPrompt", "Null or empty parameter.");            

                
                String dynUserMsg = null;

				// The OPM message is used as is. The other message is passed to String.Format with
				// macroName as argument 0.
				if (bfromOPM)
				{
					dynUserMsg = LocalResources.OPMERROR_PLAYBACK_ERROR;
				}
				else
				{
					dynUserMsg = LocalResources.COMMAND_PLAYBACK_ERROR;
					dynUserMsg = String.Format(dynUserMsg, macroName);
				}

                
                // Each prompt is prepended, so the list comes out reversed. ["P1","P2"] gives
                // "\tP2\n\tP1\n", and an empty list gives "".
                String prompts = "";

                for (int i = 0; i < commandPrompt.Count; i++)
                {
                    prompts = "\t" + commandPrompt[i] + "\n" + prompts;
                }
                
                // These key names are passed to CreateFromFile together with the dialog id.
                Dictionary<String, String> keyVals = new Dictionary<string, string>();

                keyVals.Add("ErrorInstruction", dynUserMsg);
                keyVals.Add("FormattedErrorString", prompts);

                TaskDialog taskDlg =
                    TaskDialog.CreateFromFile(AcadTaskDialogs.Source(),
                                              AcadTaskDialogs.ActionRecorderPlaybackError,
                                              keyVals);

				// Unexpected ids map to ContinuePlayback, the same result as when the dialog is
				// not shown.
				PlaybackErrorChoice result = (PlaybackErrorChoice)Show(taskDlg);
				if ((result == PlaybackErrorChoice.ContinuePlayback) ||
					(result == PlaybackErrorChoice.StopPlayback))
					return result;
				else
					return PlaybackErrorChoice.ContinuePlayback;
            }
            else
                return PlaybackErrorChoice.ContinuePlayback;
        }

		/// <summary>
		/// Values are 1001, 1002 and 1003 so the three buttons' ids cast directly.
		/// </summary>
		public enum NoObjectsSelectedChoice
		{
			SelectAndContinue = 1001,
			ContinueWithoutSelect,
			StopPlayback
		}
		
		/// <summary>
		/// macroName is not checked. A null would still go into the dictionary, since Dictionary
		/// allows null values.
		/// </summary>
		public NoObjectsSelectedChoice NoObjectsSelected(bool showDialog, String macroName)
        {

            if (showDialog)
            {
                Dictionary<String, String> strVal = new Dictionary<string, string>();

                strVal.Add("MacroName", macroName);

                TaskDialog taskDlg =
                    TaskDialog.CreateFromFile(AcadTaskDialogs.Source(),
                                              AcadTaskDialogs.ActionRecorderNoObjectsSelected,
                                              strVal
                                              );

				NoObjectsSelectedChoice result = (NoObjectsSelectedChoice)Show(taskDlg);

                if ((result == NoObjectsSelectedChoice.SelectAndContinue) ||
                    (result == NoObjectsSelectedChoice.ContinueWithoutSelect)||
					(result == NoObjectsSelectedChoice.StopPlayback))
					return result;
				else
					return NoObjectsSelectedChoice.SelectAndContinue;
            }
			else
				return NoObjectsSelectedChoice.SelectAndContinue;
        }


        /// <summary>
        /// The dialog path ignores status. The command-line path accepts only InvalidCharacters or
        /// NameTooLong and throws ArgumentException for any other status.
        /// </summary>
        public void InvalidName(bool showDialog, Window parent, MacroNameStatus status)
        {
            if (showDialog)
            {

                TaskDialog taskDlg =
                            TaskDialog.CreateFromFile(AcadTaskDialogs.Source(),
                                                      AcadTaskDialogs.ActionRecorderInvalidName);
				Show(taskDlg, parent);
                
                return;
            }
            else
            {
                //Send a message to the command line.    
                if (status == MacroNameStatus.InvalidCharacters)
                    WriteMessage(LocalResources.INVALID_CHAR_MSG + "\n");
                else if (status == MacroNameStatus.NameTooLong)
                    WriteMessage(LocalResources.NAME_TOO_LONG_MG + "\n");
                else
                    throw new ArgumentException("Invalid MacroNameStatus", "status");
            }
        }


        /// <summary>
        /// When suppressed this does nothing at all, not even a command-line message.
        /// </summary>
        public void ValueTypeMismatch(bool showDialog)
        {
            if (showDialog)
            {
                TaskDialog taskDlg =
                            TaskDialog.CreateFromFile(AcadTaskDialogs.Source(),
                                                      AcadTaskDialogs.ActionRecorderValueTypeMismatch);
                Show(taskDlg);
                
                return;
            }
            else
            {
                //No CommandLine menu- do nothing, since we skip
                //non-numeric variables in the macro.
                return;
            }
        }

		public enum NameAlreadyExistsChoice
		{
			Replace = 1001,
			Cancel
		}


        /// <summary>
        /// The EXPERT check comes before showDialog, so with EXPERT 2 or more the name is replaced
        /// silently on both the dialog and command-line paths.
        /// </summary>
        public NameAlreadyExistsChoice NameAlreadyExists(bool showDialog, Window parent, String macroName)
        {
			if (Convert.ToInt32(Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("EXPERT")) >= 2)
			return NameAlreadyExistsChoice.Replace;

            if (showDialog)
            {
				if (!DebugUtil.Verify(macroName != null, "Invalid macro name"))                    
                    throw new ArgumentNullException("macroName", "Null or empty name parameter.");

	            

                Dictionary<String, String> strVal = new Dictionary<string, string>();

                // The same macroName fills both keys.
                strVal.Add("ObjectName", macroName);
                strVal.Add("NewlyCreatedName", macroName);

                TaskDialog taskDlg =
                            TaskDialog.CreateFromFile(AcadTaskDialogs.Source(),
                                                      AcadTaskDialogs.ActionRecorderNameAlreadyExists,
                                                      strVal
                                                      );
                
				NameAlreadyExistsChoice result = (NameAlreadyExistsChoice)Show(taskDlg, parent);
				// Unexpected ids map to Cancel, so an unclear answer never replaces the existing
				// macro.
				if ((result == NameAlreadyExistsChoice.Cancel) ||
					(result == NameAlreadyExistsChoice.Replace))
					return result;
				else
					return NameAlreadyExistsChoice.Cancel;
            }
            else
            {
                //Send a message to the command line.
                WriteMessage(LocalResources.NAME_ALREADY_EXIST + "\n");
                

                // The command-line path asks Yes/No with default No. Only an explicit Yes
                // replaces; No, Cancel or an unrecognised answer all give Cancel.
                TaskDialogUtil.YesNoCancelResult result = PromptForYesNo(LocalResources.NAME_OVERWRITE_MSG,
                                                                        TaskDialogUtil.YesNoCancelResult.No);

                if (result == TaskDialogUtil.YesNoCancelResult.Yes)
                    return NameAlreadyExistsChoice.Replace;
                else
                    return NameAlreadyExistsChoice.Cancel;
            }
        }


        /// <summary>
        /// Gated only by showDialog; when suppressed, the conflict is reported on the command line
        /// instead.
        /// </summary>
        public void ConflictWithCommandName(bool showDialog, Window parent)
        {
            if (showDialog)
            {
                TaskDialog taskDlg =
                            TaskDialog.CreateFromFile(AcadTaskDialogs.Source(),
                                                      AcadTaskDialogs.ActionRecorderConflictWithCommandName);
                
                Show(taskDlg, parent);
                return;
            }
            else
            {
                //Send a message to the command line.
                WriteMessage(LocalResources.NAME_CONFLICT_COMMAND_MSG + "\n");
            }
        }


        /// <summary>
        /// The null check applies only when showing; with showDialog false nothing is shown or
        /// written.
        /// </summary>
        public void UserMessage(bool showDialog, String userMessage)
        {
            if (showDialog)
            {
                if (!DebugUtil.Verify(userMessage != null, "Invalid user message"))
                    throw new ArgumentNullException("userMessage", "Null or empty name parameter.");


                Dictionary<String, String> strVal = new Dictionary<string, string>();

                strVal.Add("DynamicTextFromInsertUserMessageDialog", userMessage);

                TaskDialog taskDlg =
                            TaskDialog.CreateFromFile(AcadTaskDialogs.Source(),
                                                      AcadTaskDialogs.ActionRecorderUserMessage,
                                                      strVal
                                                      );

                Show(taskDlg);

                return;
            }            
        }

        /// <summary>
        /// Like UserMessage, nothing is reported when showDialog is false.
        /// </summary>
        public void UnableToAccessDefaultFolder(bool showDialog)
        {
            if (showDialog)
            {
                TaskDialog taskDlg =
                            TaskDialog.CreateFromFile(AcadTaskDialogs.Source(),
                                                      AcadTaskDialogs.ActionRecorderUnableToAccessDefaultFolder);

                
                Show(taskDlg);
                return;
            }            
        }

		/// <summary>
		/// The two values are not consecutive, so a result is kept only if Show returns exactly
		/// 1001 or 2.
		/// </summary>
		public enum ConfirmDeletionOfActionMacroChoice
		{
			DeleteFile = 1001,
			Cancel= 2
		}

		/// <summary>
		/// Delegates with a null parent, so the main application window owns the dialog.
		/// </summary>
		public ConfirmDeletionOfActionMacroChoice ConfirmDeletionOfActionMacro(bool showDialog, String macroName)
		{
			return ConfirmDeletionOfActionMacro(showDialog,
												macroName,
												null);
		}

        public ConfirmDeletionOfActionMacroChoice ConfirmDeletionOfActionMacro(bool showDialog, String macroName, Window parent)
        {            
            if (showDialog)
            {
				if (!DebugUtil.Verify(macroName != null, "Invalid macro name"))                    
                    throw new ArgumentNullException("macroName", "Null or empty name parameter.");
                

                Dictionary<String, String> strVal = new Dictionary<string, string>();

                strVal.Add("ActionMacroName", macroName);
                
                TaskDialog taskDlg =
                            TaskDialog.CreateFromFile(AcadTaskDialogs.Source(),
                                                      AcadTaskDialogs.ActionRecorderConfirmDeletionOfActionMacro,
                                                      strVal
                                                      );

				// Any other id becomes Cancel, so deletion happens only on the explicit 1001
				// button.
				ConfirmDeletionOfActionMacroChoice result = (ConfirmDeletionOfActionMacroChoice)Show(taskDlg, parent);
                if ( (result == ConfirmDeletionOfActionMacroChoice.Cancel) ||
					(result == ConfirmDeletionOfActionMacroChoice.DeleteFile))
					return result;
				else
					return ConfirmDeletionOfActionMacroChoice.Cancel;
            }
			else
				return ConfirmDeletionOfActionMacroChoice.Cancel;
        }


        /// <summary>
        /// Null parent again falls back to the main window.
        /// </summary>
        public ConfirmDeletionOfActionMacroChoice ConfirmMultipleDeletion(bool showDialog)
        {
			return ConfirmMultipleDeletion(showDialog, null);            
        }

        /// <summary>
        /// Same result mapping as the single-macro confirmation, but the dialog takes no fields.
        /// </summary>
        public ConfirmDeletionOfActionMacroChoice ConfirmMultipleDeletion(bool showDialog, Window parent)
        {
            if (showDialog)
            {
                                
                TaskDialog taskDlg =
                            TaskDialog.CreateFromFile(AcadTaskDialogs.Source(),
                                                      AcadTaskDialogs.ActionRecorderConfirmMultipleDeletion
                                                      );

                
                ConfirmDeletionOfActionMacroChoice result = (ConfirmDeletionOfActionMacroChoice)Show(taskDlg, parent);
				if ((result == ConfirmDeletionOfActionMacroChoice.Cancel) ||
					(result == ConfirmDeletionOfActionMacroChoice.DeleteFile))
					return result;
				else
					return ConfirmDeletionOfActionMacroChoice.Cancel;
            }
			else
				return ConfirmDeletionOfActionMacroChoice.Cancel;
        }

		/// <summary>
		/// As with the macro deletion choice, Delete is 1001 and Cancel is 2.
		/// </summary>
		public enum ConfirmDeletionOfItemChoice
		{
			Delete = 1001,
			Cancel = 2
		}
		

		public ConfirmDeletionOfItemChoice ConfirmDeletionOfItem(bool showDialog, String itemLabel)
		{
			// Unlike the macro deletion methods, this goes through CheckShowDialog, so scripts,
			// EXPERT 2 or more, or a layout update also yield Cancel.
			if (CheckShowDialog(showDialog)) //This caller is sensitive to the showDialog contract
				                             //if not true, then return Cancel
			{
				
				Dictionary<String, String> strVal = new Dictionary<string, string>();

				// itemLabel is not null-checked before use.
				strVal.Add("NodeType", itemLabel);
                 
				TaskDialog taskDlg =
							TaskDialog.CreateFromFile(AcadTaskDialogs.Source(),
													  AcadTaskDialogs.ActionRecorderConfirmDeletionOfItem,
													  strVal
													  );



				ConfirmDeletionOfItemChoice result = (ConfirmDeletionOfItemChoice)Show(taskDlg);
				if ((result == ConfirmDeletionOfItemChoice.Cancel) ||
					(result == ConfirmDeletionOfItemChoice.Delete))
					return result;
				else
					return ConfirmDeletionOfItemChoice.Cancel;
			}
			else
				return ConfirmDeletionOfItemChoice.Cancel;
		}

         

        /// <summary>
        /// Gated by CheckShowDialog, so during a script the error goes to the command line instead
        /// of a dialog.
        /// </summary>
        public void Error(bool showDialog, Window parent, String errorStr)
        {
            if (CheckShowDialog(showDialog))
            {
				if (!DebugUtil.Verify(errorStr != null, "Invalid error string"))
                    throw new ArgumentNullException("errorStr", "Null or empty parameter.");
                
                Dictionary<String, String> keyVals = new Dictionary<string, string>();

                keyVals.Add("Error", errorStr);
                
                TaskDialog taskDlg =
                            TaskDialog.CreateFromFile(AcadTaskDialogs.Source(),
                                                      AcadTaskDialogs.ActionRecorderError,
                                                      keyVals
                                                      );
                Show(taskDlg, parent);
                
                return;
            }
            else
            {
                //Send a message to the command line.
                WriteMessage("{0}", errorStr);
            }
        }

		public enum ChooseValue
		{
			EnterKey = 1001,
			DefaultValue
		}

		/// <summary>
		/// Every path that does not show the dialog returns EnterKey.
		/// </summary>
		public ChooseValue ValueNotRecorded(bool showDialog, String command, String prompt, String defValue)
		{
			if (CheckShowDialog(showDialog)) //This caller is sensitive to the showDialog contract
				                             //if not true, then return EnterKey
			{
				// All three strings must be non-empty. For example, an empty defValue returns
				// EnterKey without showing anything.
				if (DebugUtil.Verify(!String.IsNullOrEmpty(command) &&
					!String.IsNullOrEmpty(prompt) &&
					!String.IsNullOrEmpty(defValue)) == false)
					return ChooseValue.EnterKey;

				Dictionary<String, String> strVal = new Dictionary<string, string>();

				strVal.Add("CommandName", command);
				strVal.Add("CommandPromptandValue", prompt);
				strVal.Add("CurrentValue", defValue);

				TaskDialog taskDlg =
					TaskDialog.CreateFromFile(AcadTaskDialogs.Source(),
											  AcadTaskDialogs.ActionRecorderValueNotRecorded,
											  strVal
											  );

				// Unexpected ids also become EnterKey.
				ChooseValue result = (ChooseValue)Show(taskDlg);
				if ((result == ChooseValue.EnterKey) ||
					(result == ChooseValue.DefaultValue))
					return result;
				else
					return ChooseValue.EnterKey;
			}
			else
				return ChooseValue.EnterKey;
		}

        /// <summary>
        /// Null parent means the main window owns the error dialog.
        /// </summary>
        public void Error(bool showDialog, String errorStr)
        {
            Error(showDialog, null, errorStr);
        }
		/// <summary>
		/// When gated off this returns silently, without a command-line message.
		/// </summary>
		public void FileNameAlreadyExists(bool showDialog, Window parent, String filename, String fullpath)
		{
			if (!CheckShowDialog(showDialog))
				return;

			// Both arguments are checked only after the gate passes.
			if (!DebugUtil.Verify(filename != null, "Invalid file name"))
				throw new ArgumentNullException("filename", "Null or empty parameter.");

			if (!DebugUtil.Verify(fullpath != null, "Invalid file name"))
				throw new ArgumentNullException("fullpath", "Null or empty parameter.");
            
			Dictionary<String, String> keyVals = new Dictionary<string, string>();

			keyVals.Add("FileName", filename);
			keyVals.Add("FullPath", fullpath);
            
			TaskDialog taskDlg =
						TaskDialog.CreateFromFile(AcadTaskDialogs.Source(),
												AcadTaskDialogs.ActionRecorderFileNameAlreadyExists,
												keyVals
												);
			Show(taskDlg, parent);
		}


		/// <summary>
		/// Gated by CheckShowDialog, so it is silent during scripts or with EXPERT 2 or more.
		/// </summary>
		public void ConflictWithExistingMacroName(bool showDialog, String macroName)
		{
			if (!CheckShowDialog(showDialog))
				return;

			if (!DebugUtil.Verify(macroName != null, "Invalid macro name"))                    
                throw new ArgumentNullException("macroName", "Null or empty name parameter.");
                

			Dictionary<String, String> keyVals = new Dictionary<string, string>();

			keyVals.Add("ActionMacroName", macroName);
            
			TaskDialog taskDlg =
						TaskDialog.CreateFromFile(AcadTaskDialogs.Source(),
												  AcadTaskDialogs.ActionRecorderConflictWithExistingMacroName,
												  keyVals
												  );
			Show(taskDlg);
		}
        /// <summary>
        /// Messages are dropped when no document is active. The extra "\n" here adds to the one
        /// most callers already append, so those messages end with two newlines.
        /// </summary>
        private void WriteMessage(String message, params Object[] items)
        {

            if (Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument == null)
                return;

            // message is used as the format string with items as its arguments.
            Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(message + "\n", items);
        }

        /// <summary>
        /// These start at 0 and are never cast from a dialog result; only PromptForYesNo produces
        /// them.
        /// </summary>
        public enum YesNoCancelResult
        {
            Yes = 0,
            No,
            Cancel
        }

        /// <summary>
        /// def must be Yes or No. It sets the keyword default and is also returned when the reply
        /// matches neither keyword.
        /// </summary>
        private YesNoCancelResult PromptForYesNo(String question, YesNoCancelResult def)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if (doc == null)
            {
                // Unlike WriteMessage, which just skips output, this throws when no document is
                // active.
                throw new System.InvalidOperationException("No Document");
            }
            Editor edr = doc.Editor;

            PromptKeywordOptions pko = new PromptKeywordOptions("");
            // The keyword list is the space-separated "Yes No".
            pko.SetMessageAndKeywords(question, "Yes No");

            if (YesNoCancelResult.No == def)
            {
                pko.Keywords.Default = "No";
            }
            else if (YesNoCancelResult.Yes == def)
            {
                pko.Keywords.Default = "Yes";
            }
            else //must be yes, no, cancel
            {
                // Cancel is rejected as a default because it is not one of the two keywords.
                throw new System.InvalidOperationException("Invalid Parameter");
            }

            PromptResult pr = edr.GetKeywords(pko);

            // Keywords are compared ordinally and exactly. Any other status, or a string that is
            // neither keyword, falls through to def, while only PromptStatus.Cancel gives Cancel.
            if (pr.Status == PromptStatus.Keyword)
            {
                if (0 == String.Compare(pr.StringResult, "Yes", StringComparison.Ordinal))
                {
                    return YesNoCancelResult.Yes;
                
                }
                else if (0 == String.Compare(pr.StringResult, "No", StringComparison.Ordinal))
                {
                    return YesNoCancelResult.No;
                
                }
            }
            else if (pr.Status == PromptStatus.Cancel)
            {
                return YesNoCancelResult.Cancel;
            }
            //if we didnt hit either of the above, use default
            return def;
        }

        /// <summary>
        /// 1001 and 1002 must match the two button ids of this dialog.
        /// </summary>
        public enum CommandNotRecordedOnDYNMODEChoice
        {
            TurnOffDYNMODE = 1001,
            ContinueNoRecording
        }

		/// <summary>
		/// The fallbacks differ by path: when CheckShowDialog vetoes the dialog the result is
		/// TurnOffDYNMODE, but an unexpected button id from a shown dialog gives
		/// ContinueNoRecording.
		/// </summary>
		public CommandNotRecordedOnDYNMODEChoice CommandNotRecordedOnDYNMODE(bool showDialog)
		{
			if (CheckShowDialog(showDialog)) //This caller is sensitive to the showDialog contract
											 //if not true, then return TurnOffDYMODE
			{
				TaskDialog taskDlg =
							TaskDialog.CreateFromFile(AcadTaskDialogs.Source(),
													  AcadTaskDialogs.ActionRecorderCommandNotRecordedOnDYNMODE);



				CommandNotRecordedOnDYNMODEChoice result = (CommandNotRecordedOnDYNMODEChoice)Show(taskDlg);
				if ((result == CommandNotRecordedOnDYNMODEChoice.TurnOffDYNMODE) ||
					(result == CommandNotRecordedOnDYNMODEChoice.ContinueNoRecording))
					return result;
				else
					return CommandNotRecordedOnDYNMODEChoice.ContinueNoRecording;
			}
			else
				return CommandNotRecordedOnDYNMODEChoice.TurnOffDYNMODE; 
				//Cancel is no option for CommandNotRecordedOnDYNMODE, since DYNMODE
				//must be switched off.
		}


    }
}
