using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace GameItemTracker.Classes
{
    /// <summary>
    /// Keeps a window at the bottom of the Z order, behind the game, whenever it is shown or
    /// activated.
    /// </summary>
    public class WindowSinker
    {
        private static readonly IntPtr HWND_BOTTOM = new(1);
        private const uint SWP_NOSIZE = 0x0001;
        private const uint SWP_NOMOVE = 0x0002;
        private const uint SWP_NOACTIVATE = 0x0010;

        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint flags);

        private readonly Window _window;

        public WindowSinker(Window window)
        {
            _window = window;
        }

        public void Sink()
        {
            _window.Loaded += (s, e) => SendToBottom();
            _window.Activated += (s, e) => SendToBottom();
        }

        private void SendToBottom()
        {
            SetWindowPos(new WindowInteropHelper(_window).Handle, HWND_BOTTOM, 0, 0, 0, 0, SWP_NOSIZE | SWP_NOMOVE | SWP_NOACTIVATE);
        }
    }
}
