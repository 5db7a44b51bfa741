// Stand-in for the Win32 event-hook library the action recorder uses to watch dialogs: events are
// delivered by calling WinEventHook.Raise instead of by the operating system.
using System;
using System.Collections.Generic;

namespace Autodesk.AutoCAD.MacroRecorderMgd.DialogReactors
{
    public enum WinEventType
    {
        EVENT_SYSTEM_FOREGROUND = 0x0003
    }

    public class WinEventHookArgs : EventArgs
    {
        private readonly WinEventType m_eventType;
        private readonly IntPtr m_hwnd;

        public WinEventHookArgs(WinEventType eventType, IntPtr hwnd)
        {
            m_eventType = eventType;
            m_hwnd = hwnd;
        }

        public WinEventType eventType
        {
            get { return m_eventType; }
        }

        public IntPtr hwnd
        {
            get { return m_hwnd; }
        }
    }

    public delegate void WinEventHookHandler(WinEventHook sender, WinEventHookArgs e);

    public sealed class WinEventHook : IDisposable
    {
        private static readonly object s_lock = new object();
        private static readonly List<WinEventHook> s_liveHooks = new List<WinEventHook>();

        private readonly Dictionary<WinEventType, WinEventHookHandler> m_handlers =
            new Dictionary<WinEventType, WinEventHookHandler>();
        private int m_procId;
        private bool m_enabled;
        private bool m_disposed;

        public WinEventHook()
        {
            lock (s_lock)
            {
                s_liveHooks.Add(this);
            }
        }

        public int ProcId
        {
            get { return m_procId; }
            set { m_procId = value; }
        }

        public bool Enabled
        {
            get { return m_enabled; }
            set { m_enabled = value; }
        }

        public void AttachHandler(WinEventHookHandler handler, WinEventType eventType, bool attach)
        {
            lock (s_lock)
            {
                if (m_disposed)
                {
                    throw new ObjectDisposedException(nameof(WinEventHook));
                }

                WinEventHookHandler current;
                m_handlers.TryGetValue(eventType, out current);
                current = attach ? current + handler : current - handler;
                if (current == null)
                {
                    m_handlers.Remove(eventType);
                }
                else
                {
                    m_handlers[eventType] = current;
                }
            }
        }

        public void Dispose()
        {
            lock (s_lock)
            {
                m_disposed = true;
                m_handlers.Clear();
                s_liveHooks.Remove(this);
            }
        }

        public static void Raise(WinEventType eventType, IntPtr hwnd)
        {
            List<WinEventHook> hooks;
            lock (s_lock)
            {
                hooks = new List<WinEventHook>(s_liveHooks);
            }

            WinEventHookArgs args = new WinEventHookArgs(eventType, hwnd);
            foreach (WinEventHook hook in hooks)
            {
                WinEventHookHandler handler = null;
                lock (s_lock)
                {
                    if (hook.m_enabled && !hook.m_disposed)
                    {
                        hook.m_handlers.TryGetValue(eventType, out handler);
                    }
                }
                if (handler != null)
                {
                    handler(hook, args);
                }
            }
        }
    }
}
