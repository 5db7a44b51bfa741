// Stand-in for the Win32 event-hook library that watches windows coming to the foreground: the
// program that plays the host raises the events with WinEventHook.Raise.
using System;
using System.Collections.Generic;

namespace Autodesk.AutoCAD.MacroRecorderMgd.DialogReactors
{
    public enum WinEventType
    {
        EVENT_SYSTEM_FOREGROUND = 0x0003,
    }

    public class WinEventHookArgs : EventArgs
    {
        public WinEventHookArgs(WinEventType eventType, IntPtr hwnd)
        {
            this.eventType = eventType;
            this.hwnd = hwnd;
        }

        public WinEventType eventType { get; }
        public IntPtr hwnd { get; }
    }

    public delegate void WinEventHookHandler(WinEventHook sender, WinEventHookArgs e);

    public sealed class WinEventHook : IDisposable
    {
        private static readonly List<WinEventHook> s_hooks = new List<WinEventHook>();
        private readonly Dictionary<WinEventType, WinEventHookHandler> m_handlers = new Dictionary<WinEventType, WinEventHookHandler>();

        public WinEventHook()
        {
            s_hooks.Add(this);
        }

        public int ProcId { get; set; }

        public bool Enabled { get; set; }

        public void AttachHandler(WinEventHookHandler handler, WinEventType eventType, bool attach)
        {
            m_handlers.TryGetValue(eventType, out WinEventHookHandler current);
            m_handlers[eventType] = attach ? current + handler : current - handler;
        }

        public void Dispose()
        {
            m_handlers.Clear();
            s_hooks.Remove(this);
        }

        /// <summary>
        /// Delivers the event to every enabled hook attached to it.
        /// </summary>
        public static void Raise(WinEventType eventType, IntPtr hwnd)
        {
            foreach (WinEventHook hook in s_hooks.ToArray())
                if (hook.Enabled && hook.m_handlers.TryGetValue(eventType, out WinEventHookHandler handler))
                    handler?.Invoke(hook, new WinEventHookArgs(eventType, hwnd));
        }
    }
}
