/*
 * Docks a WinForms panel beside, or over, the right edge of the SAP2000 main window and keeps it
 * there. Attach installs a location-change hook on SAP2000's thread, and each location event for
 * the main window or its cached MDI client makes Place recompute the panel's bounds from the
 * visible frame and the screen's working area. Changed switches between MakeRoom, which saves
 * SAP2000's placement and shrinks it so the panel fits beside it, and GiveBack, which restores
 * that placement only if the window still has the fitted rectangle. Dispose removes the hook and
 * then gives the space back.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Torbelio.Sap2000;

namespace IxraNex
{
    /// <summary>
    /// Keeps the panel against the right edge of the SAP2000 window, full height, following
    /// it when it moves. When asked to, it shrinks SAP2000 to make room for the panel and
    /// gives the old placement back afterwards.
    /// </summary>
    internal sealed class SideDock : IDisposable
    {
        public const int FoldedWidth = 30;
        public const int DefaultWidth = 440;
        public const int MinWidth = 340;

        private readonly Form _panel;
        private readonly Settings _settings;
        private readonly nint _sap;
        /// <summary>
        /// Kept in a field because the native hook holds only a function pointer; a delegate
        /// created inline could be garbage-collected while the hook still calls it.
        /// </summary>
        private readonly WinEventProc _moved;
        private nint _hook;
        /// <summary>
        /// Cached handle of the largest MDI client, looked up again by DrawingArea once it is zero
        /// or no longer a window.
        /// </summary>
        private nint _drawingArea;
        /// <summary>
        /// Placement saved before the first MakeRoom. It is null while SAP2000 has not been resized
        /// here, so GiveBack has nothing to undo.
        /// </summary>
        private Placement? _before;
        /// <summary>
        /// Rectangle SAP2000 actually had after the last MakeRoom, read back rather than computed.
        /// StillFitted compares against it to tell whether the user has moved the window since.
        /// </summary>
        private Rectangle _fitted;

        private const int GwlHwndParent = -8;
        private const uint GwOwner = 4u;
        private const uint EventObjectLocationChange = 32779u;
        private const uint WinEventOutOfContext = 0u;
        private const int ObjIdWindow = 0;
        private const int DwmwaExtendedFrameBounds = 9;
        private const int SwRestore = 9;
        private const uint SwpNoZOrder = 4u;
        private const uint SwpNoActivate = 16u;
        private const uint SwpNoOwnerZOrder = 512u;

        [DllImport("user32.dll", EntryPoint = "EnumWindows")]
        private static extern bool EnumWindows(EachWindow each, nint data);

        [DllImport("user32.dll", EntryPoint = "EnumChildWindows")]
        private static extern bool EnumChildWindows(nint parent, EachWindow each, nint data);

        [DllImport("user32.dll", EntryPoint = "GetWindowThreadProcessId")]
        private static extern uint GetWindowThreadProcessId(nint window, out uint process);

        [DllImport("user32.dll", EntryPoint = "GetWindowText", CharSet = CharSet.Unicode)]
        private static extern int GetWindowText(nint window, StringBuilder text, int size);

        [DllImport("user32.dll", EntryPoint = "GetClassName", CharSet = CharSet.Unicode)]
        private static extern int GetClassName(nint window, StringBuilder name, int size);

        [DllImport("user32.dll", EntryPoint = "IsWindow")]
        private static extern bool IsWindow(nint window);

        [DllImport("user32.dll", EntryPoint = "GetWindow")]
        private static extern nint GetWindow(nint window, uint relation);

        [DllImport("user32.dll", EntryPoint = "IsWindowVisible")]
        private static extern bool IsWindowVisible(nint window);

        [DllImport("user32.dll", EntryPoint = "IsIconic")]
        private static extern bool IsIconic(nint window);

        [DllImport("user32.dll", EntryPoint = "IsZoomed")]
        private static extern bool IsZoomed(nint window);

        [DllImport("user32.dll", EntryPoint = "ShowWindow")]
        private static extern bool ShowWindow(nint window, int command);

        [DllImport("user32.dll", EntryPoint = "GetWindowRect")]
        private static extern bool GetWindowRect(nint window, out Rect rect);

        [DllImport("user32.dll", EntryPoint = "GetClientRect")]
        private static extern bool GetClientRect(nint window, out Rect rect);

        [DllImport("user32.dll", EntryPoint = "ClientToScreen")]
        private static extern bool ClientToScreen(nint window, ref Point point);

        [DllImport("user32.dll", EntryPoint = "SetWindowPos")]
        private static extern bool SetWindowPos(nint window, nint after, int x, int y, int width, int height, uint flags);

        [DllImport("user32.dll", EntryPoint = "GetWindowPlacement")]
        private static extern bool GetWindowPlacement(nint window, ref Placement placement);

        [DllImport("user32.dll", EntryPoint = "SetWindowPlacement")]
        private static extern bool SetWindowPlacement(nint window, ref Placement placement);

        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtrW")]
        private static extern nint SetWindowLongPtr(nint window, int index, nint value);

        [DllImport("user32.dll", EntryPoint = "SetWinEventHook")]
        private static extern nint SetWinEventHook(uint first, uint last, nint module, WinEventProc proc, uint process, uint thread, uint flags);

        [DllImport("user32.dll", EntryPoint = "UnhookWinEvent")]
        private static extern bool UnhookWinEvent(nint hook);

        [DllImport("dwmapi.dll", EntryPoint = "DwmGetWindowAttribute")]
        private static extern int DwmGetWindowAttribute(nint window, int attribute, out Rect value, int size);

        public SideDock(Form panel, Settings settings, nint sap)
        {
            _panel = panel;
            _settings = settings;
            _sap = sap;
            _moved = new WinEventProc(Moved);
        }

        /// <summary>The visible SAP2000 main window of this process, or zero.</summary>
        public static nint FindSap()
        {
            // Only windows of this process are considered, because the plugin runs inside
            // SAP2000's own process.
            uint me = (uint)Process.GetCurrentProcess().Id;
            nint found = IntPtr.Zero;
            EnumWindows((window, _) =>
            {
                uint process;
                GetWindowThreadProcessId(window, out process);
                if (process != me || !IsWindowVisible(window))
                {
                    return true;
                }
                var title = new StringBuilder(256);
                // Titles longer than the 256-character buffer are truncated, which is harmless
                // because only the prefix is tested.
                GetWindowText(window, title, title.Capacity);
                if (!title.ToString().StartsWith("SAP2000", StringComparison.Ordinal))
                {
                    return true;
                }
                found = window;
                // Returning false stops the enumeration at the first match, so when several
                // visible windows qualify, the first one enumerated wins.
                return false;
            }, IntPtr.Zero);
            return found;
        }

        public nint Sap
        {
            get { return _sap; }
        }

        public bool Folded
        {
            get { return _settings.PanelFolded; }
        }

        /// <summary>The panel's width: a thin rail when folded, otherwise the chosen width,
        /// kept between the minimum and 70% of the screen.</summary>
        public int Width
        {
            get
            {
                if (Folded)
                {
                    return FoldedWidth;
                }
                int chosen = _settings.PanelWidth > 0 ? _settings.PanelWidth : DefaultWidth;
                // Example: a working area 1920 wide gives 1344, so a chosen 440 stays 440. A
                // 400-wide area gives 280, which the inner Max raises to 340, so the result is 340
                // whatever was chosen. A PanelWidth of 0 or less means 440 is used.
                int most = (int)(Screen.FromHandle(_sap).WorkingArea.Width * 0.7);
                return Math.Max(MinWidth, Math.Min(chosen, Math.Max(MinWidth, most)));
            }
        }

        public void Attach()
        {
            if (!IsWindow(_sap))
            {
                return;
            }
            // The hook is installed only once, so Attach can be called again just to re-place the
            // panel.
            if (_hook == IntPtr.Zero)
            {
                uint process;
                uint thread = GetWindowThreadProcessId(_sap, out process);
                // The hook is limited to SAP2000's process and thread and to the single
                // location-change event. Out-of-context callbacks arrive through the message loop
                // of the thread that installed the hook.
                _hook = SetWinEventHook(EventObjectLocationChange, EventObjectLocationChange, IntPtr.Zero, _moved, process, thread, WinEventOutOfContext);
            }
            Place();
        }

        public void Dispose()
        {
            if (_hook != IntPtr.Zero)
            {
                UnhookWinEvent(_hook);
                _hook = IntPtr.Zero;
            }
            // Runs after unhooking, so restoring SAP2000's placement cannot trigger another Place.
            GiveBack();
        }

        public void Changed()
        {
            // The resize is done before Place so that Place measures SAP2000's new frame and the
            // panel lands beside it.
            if (_settings.PanelMakesRoom)
            {
                MakeRoom();
            }
            else
            {
                GiveBack();
            }
            Place();
        }

        private void Moved(nint hook, uint happened, nint window, int what, int child, uint thread, uint time)
        {
            // Location events also come for the caret, cursor and other non-window objects; only
            // the window itself counts.
            if (what != ObjIdWindow)
            {
                return;
            }
            if (window != _sap && window != _drawingArea)
            {
                return;
            }
            Place();
        }

        /// <summary>Right of SAP2000 when the screen has room there, otherwise inside the
        /// right edge of its drawing area.</summary>
        public void Place()
        {
            if (_panel.IsDisposed || !IsWindow(_sap))
            {
                return;
            }
            // Setting GWL_HWNDPARENT on a top-level window changes its owner, which keeps the
            // panel above SAP2000 and hides it along with SAP2000. This runs before the minimized
            // check, so ownership is fixed even then.
            if (_panel.IsHandleCreated && GetWindow(_panel.Handle, GwOwner) != _sap)
            {
                SetWindowLongPtr(_panel.Handle, GwlHwndParent, _sap);
            }
            // A minimized window reports an off-screen rectangle, so the panel is left where it
            // is.
            if (IsIconic(_sap))
            {
                return;
            }
            int width = Width;
            Rectangle frame = Frame(_sap);
            Rectangle screen = Screen.FromHandle(_sap).WorkingArea;
            Rectangle bounds;
            // Example: a working area ending at 1920, a visible frame ending at 1480 and a width
            // of 440 give exactly 1920, so the panel goes beside the frame. After MakeRoom this
            // case holds by construction.
            if (frame.Right + width <= screen.Right)
            {
                bounds = new Rectangle(frame.Right, frame.Top, width, frame.Height);
            }
            else
            {
                Rectangle area = DrawingArea();
                bounds = new Rectangle(area.Right - width, area.Top, width, area.Height);
            }
            // Bounds are assigned only when they differ, so repeated location events for an
            // unchanged frame do not move or re-lay out the panel.
            if (_panel.Bounds != bounds)
            {
                _panel.Bounds = bounds;
            }
        }

        private Rectangle DrawingArea()
        {
            if (_drawingArea == IntPtr.Zero || !IsWindow(_drawingArea))
            {
                _drawingArea = FindDrawingArea();
            }
            if (_drawingArea != IntPtr.Zero && IsWindowVisible(_drawingArea))
            {
                Rect rect;
                GetWindowRect(_drawingArea, out rect);
                Rectangle area = rect.ToRectangle();
                // An MDI client that is hidden or 200 pixels or smaller on either side is ignored,
                // and SAP2000's whole client area is used instead.
                if (area.Width > 200 && area.Height > 200)
                {
                    return area;
                }
            }
            Rect client;
            GetClientRect(_sap, out client);
            var origin = new Point(0, 0);
            ClientToScreen(_sap, ref origin);
            // A client rectangle always starts at 0,0, so Right and Bottom are its width and
            // height; ClientToScreen supplies the screen origin.
            return new Rectangle(origin.X, origin.Y, client.Right, client.Bottom);
        }

        /// <summary>The largest MDI client inside SAP2000.</summary>
        private nint FindDrawingArea()
        {
            nint best = IntPtr.Zero;
            int bestSize = 0;
            // EnumChildWindows also visits descendants, so an MDI client nested below the main
            // window is found. Zero is returned when none matches.
            EnumChildWindows(_sap, (window, _) =>
            {
                var className = new StringBuilder(256);
                GetClassName(window, className, className.Capacity);
                if (className.ToString().IndexOf("MDICLIENT", StringComparison.OrdinalIgnoreCase) < 0)
                {
                    return true;
                }
                Rect rect;
                GetWindowRect(window, out rect);
                // Area is used to rank candidates, so the biggest MDI client wins.
                int size = (rect.Right - rect.Left) * (rect.Bottom - rect.Top);
                if (size > bestSize)
                {
                    best = window;
                    bestSize = size;
                }
                return true;
            }, IntPtr.Zero);
            return best;
        }

        /// <summary>The visible frame of a window, without the invisible resize borders.</summary>
        private static Rectangle Frame(nint window)
        {
            Rect rect;
            GetWindowRect(window, out rect);
            Rectangle outer = rect.ToRectangle();
            Rect extended;
            // A zero HRESULT means the DWM returned the frame bounds without the invisible resize
            // borders.
            if (DwmGetWindowAttribute(window, DwmwaExtendedFrameBounds, out extended, Marshal.SizeOf(typeof(Rect))) == 0)
            {
                Rectangle visible = extended.ToRectangle();
                // The DWM rectangle is used only if it lies inside the outer one and trims at most
                // 40 pixels per axis. Example: outer 100..1500 and visible 107..1493 differ by 14
                // wide, so the visible one is returned.
                if (outer.Contains(visible) && outer.Width - visible.Width <= 40 && outer.Height - visible.Height <= 40)
                {
                    return visible;
                }
            }
            return outer;
        }

        private void MakeRoom()
        {
            if (!IsWindow(_sap) || IsIconic(_sap))
            {
                return;
            }
            // The placement is saved only on the first call, or after the user moved SAP2000 away
            // from the fitted rectangle. Later calls therefore keep the original placement instead
            // of the shrunken one.
            if (!_before.HasValue || !StillFitted())
            {
                _before = GetPlacement(_sap);
            }
            if (IsZoomed(_sap))
            {
                // A maximized window is restored first so SetWindowPos can size it. The saved
                // placement still records it as maximized, so GiveBack brings that state back.
                ShowWindow(_sap, SwRestore);
            }
            Rectangle screen = Screen.FromHandle(_sap).WorkingArea;
            Rect rect;
            GetWindowRect(_sap, out rect);
            Rectangle outer = rect.ToRectangle();
            Rectangle visible = Frame(_sap);
            int leftBorder = visible.Left - outer.Left;
            int topBorder = visible.Top - outer.Top;
            int rightBorder = outer.Right - visible.Right;
            int bottomBorder = outer.Bottom - visible.Bottom;
            // The invisible borders are added back so the visible frame fills the working area
            // minus the panel. Example: area 0,0 1920x1040, borders 7 left, 7 right, 0 top, 7
            // bottom and width 440 give -7,0 1494x1047. The visible frame is then 0..1480.
            var target = new Rectangle(screen.Left - leftBorder, screen.Top - topBorder,
                screen.Width - Width + leftBorder + rightBorder, screen.Height + topBorder + bottomBorder);
            SetWindowPos(_sap, IntPtr.Zero, target.X, target.Y, target.Width, target.Height,
                SwpNoZOrder | SwpNoActivate | SwpNoOwnerZOrder);
            Rect fitted;
            GetWindowRect(_sap, out fitted);
            // Read back after SetWindowPos because the window may not take exactly the requested
            // size.
            _fitted = fitted.ToRectangle();
        }

        private void GiveBack()
        {
            if (!_before.HasValue)
            {
                return;
            }
            Placement placement = _before.Value;
            // Cleared before the checks so the placement is used at most once, even when the
            // window is gone or was moved.
            _before = null;
            // If the user maximized, minimized or moved SAP2000 after it was fitted, that choice
            // is left alone.
            if (!IsWindow(_sap) || !StillFitted())
            {
                return;
            }
            SetWindowPlacement(_sap, ref placement);
        }

        /// <summary>Whether SAP2000 is still where it was put to make room.</summary>
        private bool StillFitted()
        {
            // A maximized or minimized window no longer has the fitted size, whatever its
            // rectangle.
            if (IsZoomed(_sap) || IsIconic(_sap))
            {
                return false;
            }
            Rect rect;
            GetWindowRect(_sap, out rect);
            return rect.ToRectangle() == _fitted;
        }

        private static Placement GetPlacement(nint window)
        {
            // GetWindowPlacement requires Length to hold the structure size before the call.
            var placement = new Placement { Length = Marshal.SizeOf(typeof(Placement)) };
            GetWindowPlacement(window, ref placement);
            return placement;
        }

        /// <summary>
        /// Mirrors the Win32 RECT layout of left, top, right and bottom edges, not position and
        /// size.
        /// </summary>
        private struct Rect
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;

            public Rectangle ToRectangle()
            {
                return Rectangle.FromLTRB(Left, Top, Right, Bottom);
            }
        }

        private delegate bool EachWindow(nint window, nint data);

        /// <summary>
        /// Field order mirrors WINDOWPLACEMENT. Normal holds the restored bounds, and ShowCmd holds
        /// the show state to come back to.
        /// </summary>
        private struct Placement
        {
            public int Length;
            public int Flags;
            public int ShowCmd;
            public Point MinPosition;
            public Point MaxPosition;
            public Rect Normal;
        }

        private delegate void WinEventProc(nint hook, uint happened, nint window, int what, int child, uint thread, uint time);
    }
}
