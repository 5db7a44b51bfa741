/*
 * Watches foreground-window changes through a WinEventHook and treats a newly foregrounded window
 * as a modal dialog when it has a border or caption, no minimize or maximize box, and an owner
 * that is visible but disabled. Modal dialogs are kept in m_windowStack. A nested dialog pushes
 * its handle, and bringing an earlier stacked dialog back to the front pops every dialog above it;
 * any non-modal foreground window unwinds the whole stack. Each push calls ModalDialogWillAppear
 * and each pop calls ModalDialogWillDismiss, which turn them into record start and end events for
 * a ModalDialogNode. EnableLowLevelMonitor must run before events arrive, and
 * DisableLowLevelMonitor drops the hook and the tracked dialogs.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

using AcMrDr = Autodesk.AutoCAD.MacroRecorderMgd.DialogReactors;
namespace Autodesk.AutoCAD.MacroRecorder
{
internal class ModalDialogEventSource : EventSource, IDisposable
{
    /// <summary>
    /// Created on first EnableLowLevelMonitor; disposed and set to null by DisableLowLevelMonitor
    /// or Dispose.
    /// </summary>
    AcMrDr.WinEventHook                                         m_winEventHook;
    /// <summary>
    /// Classification of the latest accepted foreground window, compared with the previous value to
    /// detect transitions.
    /// </summary>
    private DialogStatus                                        m_dialogStatus;

    /// <summary>
    /// Handles of the tracked modal dialogs in order of appearance; the last entry is the innermost
    /// dialog.
    /// </summary>
    private List<IntPtr>                                        m_windowStack;

    /// <summary>
    /// Set after ModalDialogWillAppear deletes an earlier dialog's nodes; while true, PeekEvent
    /// discards events until a command-line end event arrives.
    /// </summary>
    private bool                                                m_canIgnoreNextNodes;

    /// <summary>
    /// Count of appearances that were not recorded and whose dismissals are still pending. While it
    /// is nonzero, each further appearance increments it and each dismissal decrements it, so
    /// dialogs nested inside a skipped one are skipped too and no FireRecordEnd is sent for them.
    /// </summary>
    private int                                                 m_nModalDialogSkipCount;
    // Track whether Dispose has been called.
    private bool                                                m_disposed = false;
    public enum DialogStatus
    {
        None                                                       = 0,
        Modal,
    };
    [Flags]
    internal enum WinCmdFlag
    {
        /// <summary>
        /// GetWindow command that returns the owner window.
        /// </summary>
        GW_OWNER                                                   = 4,
    };
    [Flags]
    internal enum WinStyle
    {
        None                                                       = 0,
        /// <summary>
        /// WS_CAPTION contains the WS_BORDER bit plus one more, so a caption test through
        /// isStyleSet needs both bits.
        /// </summary>
        WS_CAPTION                                                 = 0x00C00000,
        WS_BORDER                                                  = 0x00800000,
        WS_MINIMIZEBOX                                             = 0x00020000,
        WS_MAXIMIZEBOX                                             = 0x00010000,
        WS_VISIBLE                                                 = 0x10000000,
        WS_DISABLED                                                = 0x08000000
    };
    [Flags]
    internal enum WinStyleIndex
    {
        /// <summary>
        /// Index passed to GetWindowLong to read the window style.
        /// </summary>
        GWL_STYLE                                                  = -16,
    };

    public ModalDialogEventSource()
    {
        m_dialogStatus                                             = DialogStatus.None;
        m_windowStack                                              = new List<IntPtr>();
        m_canIgnoreNextNodes                                       = false;
    }

    [DllImport("User32.dll")]
    private static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);
    
    [DllImport("User32.dll")]
    private static extern int GetWindowTextLength(IntPtr hWnd);
    
    [DllImport("User32.dll")]
    private static extern long GetWindowLong(IntPtr hWnd, int nIndex);

    [DllImport("User32.dll")]
    private static extern IntPtr GetWindow(IntPtr hWnd, uint flags);

     // Implement IDisposable.
    // Do not make this method virtual.
    // A derived class should not be able to override this method.
    public void Dispose() 
    {
        // A second Dispose call does nothing.
        if (m_disposed)
            return;
        
        m_disposed = true;

        if (m_winEventHook != null)
        {
            m_winEventHook.Dispose();
            m_winEventHook = null;
        }
    }
    /// <summary>
    /// Returns the window title, or null when GetWindowTextLength reports zero; the buffer gets one
    /// extra slot for the terminating null.
    /// </summary>
    private static string GetWindowText(IntPtr h) 
    {
        int length = GetWindowTextLength(h);
        if (length > 0)
        {
            StringBuilder text = new StringBuilder(length + 1);
            ModalDialogEventSource.GetWindowText(h, text, length + 1);
            return text.ToString();
        }
        return null;
    }

    /// <summary>
    /// True only when every bit of style is set; for example, testing WS_CAPTION against a style
    /// with only WS_BORDER gives false.
    /// </summary>
    private static bool isStyleSet(WinStyle styles, WinStyle style) { return (styles & style) == style; }

    // Event Delegate Implementation
    private void ModalDialogEventForeground(AcMrDr.WinEventHook sender, AcMrDr.WinEventHookArgs e)
    {
        //Update _dialogStatus
        //Check for unprocessed dialogs, when current dialog closed
        if (e.eventType != AcMrDr.WinEventType.EVENT_SYSTEM_FOREGROUND)
            return;
        DialogStatus  prevDialogStatus                             = m_dialogStatus;
        // A zero style means it could not be read, so the event is ignored and the state stays as
        // it was.
        WinStyle      dialogWindowStyle                            = (WinStyle)GetWindowLong(e.hwnd, (int)WinStyleIndex.GWL_STYLE);
        if (dialogWindowStyle == WinStyle.None)
            return;
        //if window is not normal window system attempts to send foreground notifications to
        //these windows on closure further locking the original dialog
        if (isStyleSet(dialogWindowStyle, WinStyle.WS_BORDER) == false && isStyleSet(dialogWindowStyle, WinStyle.WS_CAPTION) == false)
            m_dialogStatus                                         = DialogStatus.None;
        else if (isStyleSet(dialogWindowStyle, WinStyle.WS_MAXIMIZEBOX) == true || isStyleSet(dialogWindowStyle, WinStyle.WS_MINIMIZEBOX) == true)
            m_dialogStatus                                         = DialogStatus.None;
        else
        {
            // A window without an owner is ignored and leaves the state unchanged.
            IntPtr          ownerWindow                            = GetWindow(e.hwnd, (uint)WinCmdFlag.GW_OWNER);
            if (ownerWindow == System.IntPtr.Zero)
                return;

            WinStyle        ownerWindowStyle                       = (WinStyle)GetWindowLong(ownerWindow, (int)WinStyleIndex.GWL_STYLE);
            if (ownerWindowStyle == WinStyle.None)
                return;

            // A visible owner that is disabled is taken as the sign of a modal dialog running over
            // it.
            if (isStyleSet(ownerWindowStyle, WinStyle.WS_VISIBLE) == true && isStyleSet(ownerWindowStyle, WinStyle.WS_DISABLED) == true)
                m_dialogStatus                                     = DialogStatus.Modal;
            else
                m_dialogStatus                                     = DialogStatus.None;
        }

        // IntPtr.Zero when no dialog is tracked.
        IntPtr          topWindow                                  = m_windowStack.Count > 0 ? m_windowStack[m_windowStack.Count - 1] : IntPtr.Zero;
        // Nothing to do when the window is still non-modal, or is still modal and the tracked top
        // dialog has come back to the front.
        if (m_dialogStatus == prevDialogStatus && (m_dialogStatus == DialogStatus.None || e.hwnd == topWindow))
            return;

        if (m_dialogStatus == DialogStatus.Modal)
        {
            // A handle already in the stack means the dialogs above it closed, so they are popped
            // innermost first. When the handle is already the top entry, the loop removes nothing.
            int index                                              = m_windowStack.IndexOf(e.hwnd);
            int       pos;
            if (index >= 0)
            {
                for (pos                                           = m_windowStack.Count - 1; pos > index; pos--)
                {
                    // The dismissal is raised before the handle is removed, and it carries the
                    // args of the window now in front, not of the one closing.
                    ModalDialogWillDismiss(e);
                    m_windowStack.RemoveAt(pos);
                }
            }
            else
            {
                // A dialog not yet tracked is pushed before ModalDialogWillAppear runs, so the
                // first dialog sees a stack count of 1.
                m_windowStack.Add(e.hwnd);
                ModalDialogWillAppear(e);
            }
            return;
        }
        // A non-modal window came to the front, so every tracked dialog counts as closed and is
        // dismissed innermost first.
        while (m_windowStack.Count > 0)
        {
            ModalDialogWillDismiss(e);
            int pos                                                = m_windowStack.Count - 1;
            m_windowStack.RemoveAt(pos);
        }
    }

    private void ModalDialogWillAppear(AcMrDr.WinEventHookArgs e)
    {
        if (IsDesirableEvent() == false)
            return;

        // Already inside a skipped dialog: counting this one as well makes its later dismissal be
        // absorbed too.
        if (m_nModalDialogSkipCount > 0)
        {
            m_nModalDialogSkipCount++;
            return;
        }

        // A CMDACTIVE value of 0 means no command is running.
        bool noCommandActive                                       = Convert.ToInt32(Application.GetSystemVariable("CMDACTIVE")) == 0;
        // The dialog is skipped while the macro task dialog is shown, when it is nested (stack
        // count above 1), or when no command is running. The counter rises so that the matching
        // dismissal is absorbed.
        if ((RecorderServices.Instance().TaskDialogUtilities.IsDisplayMacroTaskDialog || m_windowStack.Count > 1) || noCommandActive == true)
        {
            m_nModalDialogSkipCount++;
            if (noCommandActive == true)
                m_canIgnoreNextNodes                               = false;
            return;
        }

        // The dialog is skipped when the active node is the macro node itself.
        if (Util.GetActiveNode(Util.curDoc()) is IMacroNode)
        {
            m_nModalDialogSkipCount++;
           return;
        }
        RecordEventArgs args                                       = new RecordEventArgs();
        string dialogTitle                                         = GetWindowText(e.hwnd);
        if (dialogTitle == null)
            dialogTitle                                            = "";

        ModalDialogNode node                                       = new ModalDialogNode(dialogTitle);
        args.Node                                                  = node;
        // Starts recording the node; after this the node is expected to sit in the tree, because
        // its Parent is used below.
        FireRecordStart(args);
        // When an earlier dialog sibling exists and a command-line node lies between it and the
        // new node, the earlier dialog and every node after it up to the new node are deleted.
        INode previousDialogNode                                   = Util.FindPreviousSibling<IModalDialogNode>(node);
        if (previousDialogNode == null)
            return;
        bool foundCommandLine                                      = false;
        // Walks forward from the earlier dialog and stops on reaching the new node.
        for (INode sibling                                         = previousDialogNode; sibling != null && sibling != node; sibling = Util.FindNextSibling(sibling))
        {
            if (sibling is ICommandLineNode)
            {
                foundCommandLine                                   = true;
                break;
            }
        }
        if (foundCommandLine == false)
            return;

        // Always removes at childIndex, so later siblings shift down into that slot, and the loop
        // stops after removing the one just before node. Example: [A, D1, C, N] with D1 at 1;
        // children[2] is C, so D1 is removed giving [A, C, N]; now children[2] is N, so C is
        // removed, leaving [A, N].
        INode parent                                               = node.Parent;
        int childIndex                                             = parent.Children.IndexOf(previousDialogNode);
        bool done                                                  = false;
        while (done == false)
        {
            done                                                   = parent.Children[childIndex + 1] == node;
            Util.print("\n" + LocalResources.REMOVE_DIALOG);
            parent.Children.RemoveAt(childIndex);
        }
        // From here PeekEvent drops incoming events until the command line ends.
        m_canIgnoreNextNodes                                       = true;
    }

    private void ModalDialogWillDismiss(AcMrDr.WinEventHookArgs e)
    {
        if (IsDesirableEvent() == false)
            return;

        // The dismissal of a skipped dialog only consumes the counter and ends no recording.
        if (m_nModalDialogSkipCount > 0)
        {
            m_nModalDialogSkipCount--;
            return;
        }

        RecordEventArgs args                                       = new RecordEventArgs();
        args.Node                                                  = null;
        // Ends the open dialog recording; no node is passed.
        FireRecordEnd(args);
    }

    public override PeekEventStatus PeekEvent(IList<EventData> events)
    {
        // When not ignoring, the batch is removed if the active node is a modal dialog node, and
        // otherwise the loop moves on. When ignoring, the first command-line event, or a macro
        // command input carrying a command node, stops the scan, and any other event removes the
        // batch.
        foreach (EventData ed in events)
        {
            if (m_canIgnoreNextNodes == false)
            {
                INode n = Util.GetActiveNode(Util.curDoc());
                if (n is IModalDialogNode == true)
                    return PeekEventStatus.EventRemoved;
                else
                    continue;
            }

            if (ed.Sender is CommandLineEventSource || (ed.Sender is MacroCommandInputEventSource && ed.Args.Node is ICommandNode))
            {
                // A start event stops the scan but keeps the ignore mode; only an end event clears
                // it.
                if (ed.EventType != RecordEventType.EventEnd)
                    break;
                m_canIgnoreNextNodes                               = false;
                break;
            }
            else
                return PeekEventStatus.EventRemoved;
        }
        return base.PeekEvent(events);
    }
    // Add the appropriate event's delegate to the collection
    public override void EnableLowLevelMonitor()
    {
        if (m_winEventHook == null)
        {
            // The hook is reused across enable calls and given the current process id.
            m_winEventHook                                         = new AcMrDr.WinEventHook();
            m_winEventHook.ProcId                                  = Process.GetCurrentProcess().Id;
        }
        // The last argument is true to attach; DisableLowLevelMonitor passes false to detach.
        m_winEventHook.AttachHandler(ModalDialogEventForeground, AcMrDr.WinEventType.EVENT_SYSTEM_FOREGROUND, true);
        m_winEventHook.Enabled                                     = true;
    }
    // Remove the appropriate event's delegate from the collection
    public override void DisableLowLevelMonitor()
    {
        if (m_winEventHook == null)
            return;
        m_winEventHook.AttachHandler(ModalDialogEventForeground, AcMrDr.WinEventType.EVENT_SYSTEM_FOREGROUND, false);
        m_winEventHook.Enabled                                     = false;
        // Disposed, so the next EnableLowLevelMonitor builds a fresh hook.
        m_winEventHook.Dispose();
        m_winEventHook                                             = null;

        // Resets the status and stack so that handles from before a disable are not matched later.
        m_dialogStatus                                             = DialogStatus.None;
        m_windowStack.Clear();
    }
}
}
