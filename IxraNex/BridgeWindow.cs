using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Torbelio.Sap2000;

namespace IxraNex
{
    /// <summary>
    /// Keeps the embedded chat page and its status inside SAP2000, and folds into a narrow strip when the engineer wants less space.
    /// </summary>
    internal sealed class BridgeWindow : Form
    {
        private static UndoHistory _history;
        private readonly ISapAdapter _sap;
        private readonly Settings _settings;
        private readonly BridgeServer _server;
        private readonly SideDock _dock;
        private readonly UndoHistory _undo;
        private Label _status;
        private Label _code;
        private ListBox _sites;
        private TextBox _log;
        private Panel _asking;
        private Label _askingText;
        private string _pendingOrigin;
        private CheckBox _pause;
        private Panel _details;
        private Button _detailsButton;
        private Panel _content;
        private Microsoft.Web.WebView2.WinForms.WebView2 _browser;
        private FoldedStrip _strip;
        private bool _browserStarted;
        private bool _done;
        private string _pairingScript;
        private Panel _undoBar;
        private Label _undoText;
        private Button _undoButton;
        private Button _redoButton;
        private Button _listButton;
        private Button _goButton;
        private Button _cancelButton;
        private ContextMenuStrip _undoList;
        private int _undoTarget = -1;
        /// <summary>
        /// This field is also read inside lambdas that the listener triggers. Every write happens
        /// on the UI thread, after a build or an undo.
        /// </summary>
        private volatile string _openTitle;
        private bool _working;
        /// <summary>
        /// The server reads this from its own thread through LivePaused, without marshalling. The
        /// checkbox handler writes it on the UI thread.
        /// </summary>
        private volatile bool _livePaused;
        private const int DetailsHeight = 330;
        private const int Grip = 5;
        private const int UndoBarHeight = 52;
        private const int UndoAskHeight = 96;
        private const int WmNcHitTest = 0x84;
        private const int HtLeft = 10;

        internal BridgeWindow(object sapModel)
        {
            // The adapter is created before anything else, because Health, Listen and every
            // service call go through it.
            _sap = new DynamicAdapter(sapModel);
            _settings = Settings.Load();
            // The history is static, so it outlives this window. A window opened again in the same
            // SAP2000 process reuses the same on-disk steps instead of starting a new folder,
            // which is why Done unsubscribes from its events.
            _undo = _history ?? (_history = NewHistory());

            var main = SapMainWindow();
            // Without a SAP2000 window, _dock stays null and the panel runs as a floating window;
            // every dock call below checks for that.
            if (main != IntPtr.Zero)
                _dock = new SideDock(this, _settings, main);

            _server = new BridgeServer(_settings)
            {
                OnHealth = () => OnUi(Health),
                OnBuild = request => OnUi(() => { Busy(); return Working(() => Built(request)); }),
                OnUpdate = request => OnUi(() => { Busy(); return Working(() => PatchService.Run(_sap, request, _openTitle, _undo)); }),
                OnRead = () => OnUi(() => Working(Read)),
                OnAnalyze = request => OnUi(() => { Busy(); return Working(() => AnalysisService.Run(_sap, request)); }),
                LivePaused = () => _livePaused,
            };
            _server.Note += line => Post(() => Say(line));
            _server.OriginRefused += origin => Post(() => Asked(origin));
            _undo.Changed += UndoChanged;
            _undo.Problem += UndoProblem;
            Build();
        }

        /// <summary>
        /// Listener threads call this. The work is marshalled to the UI thread and waits for the
        /// reply. Before the handle exists, or after the window is disposed, the request fails with
        /// an exception instead of blocking a listener on a window that will never pump.
        /// </summary>
        private T OnUi<T>(Func<T> work)
        {
            if (IsDisposed || !IsHandleCreated)
                throw new InvalidOperationException("The IxraNex window is closed.");
            if (!InvokeRequired) return work();
            try { return (T)Invoke(work); }
            catch (System.Reflection.TargetInvocationException e) when (e.InnerException != null)
            {
                // Rethrows the real exception with its own stack, so the server sees SapBusy and
                // similar errors, not the wrapper.
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                // Never reached. It is only there because Throw() is not known to end the block.
                throw;
            }
        }

        /// <summary>
        /// From a listener thread: a message still queued when the window is being destroyed must be dropped, never thrown on the thread that is already waiting for the window.
        /// </summary>
        private void Post(Action work)
        {
            try
            {
                if (IsDisposed || !IsHandleCreated) return;
                if (InvokeRequired) BeginInvoke(work); else work();
            }
            catch { /* closing, or SAP2000 is going away */ }
        }

        /// <summary>
        /// Builds the model and remembers the title of what is now open.
        /// </summary>
        private BuildReply Built(BuildRequest request)
        {
            // BuildService gets the title of the previous model. The new title is stored only if
            // Run returned without throwing.
            var reply = BuildService.Run(_sap, request, _undo, _openTitle);
            _openTitle = request.Model?.Title;
            return reply;
        }

        /// <summary>
        /// Every caller runs on the UI thread, so this flag is not a cross-thread lock. It catches
        /// a second change or undo that arrives while the first is still on the stack. The flag is
        /// cleared in finally, so a failed change never leaves it stuck.
        /// </summary>
        private T Working<T>(Func<T> work)
        {
            if (_working) throw new SapBusy("The model is being changed or undone right now. Ask again in a moment.");
            _working = true;
            try { return work(); }
            finally { _working = false; }
        }

        private SapSnapshot Read()
        {
            var snapshot = Reader.Run(_sap);
            snapshot.Title = _openTitle;
            return snapshot;
        }

        private HealthSap Health()
        {
            var info = _sap.GetProgramInfo();
            return new HealthSap
            {
                Attached = true,
                How = "running inside SAP2000",
                Version = info?.Version,
                ModelFilename = _sap.GetModelFilename(),
            };
        }

        private static IntPtr SapMainWindow()
        {
            return SideDock.FindSap();
        }

        /// <summary>
        /// While a SAP2000 window or dialog waits for an answer, the main window is disabled and the model cannot be changed.
        /// </summary>
        private static void Busy()
        {
            // No SAP2000 window found means no check at all. Read and health requests skip this
            // check, so they still work while a dialog is open.
            var main = SapMainWindow();
            if (main != IntPtr.Zero && !IsWindowEnabled(main))
                throw new SapBusy("A SAP2000 window or dialog is open, so nothing was changed. Close it (OK or Cancel) and ask again.");
        }

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool IsWindowEnabled(IntPtr window);

        // ------------------------------------------------------------------
        // layout
        // ------------------------------------------------------------------

        private void Build()
        {
            Text = "IxraNex";
            if (_dock == null)
            {
                // No window to lay alongside — the bridge still runs, in its own window.
                StartPosition = FormStartPosition.CenterScreen;
                ClientSize = new Size(560, 640);
                MinimumSize = new Size(460, 440);
            }
            else
            {
                FormBorderStyle = FormBorderStyle.None;
                ShowInTaskbar = false;
                StartPosition = FormStartPosition.Manual;
                BackColor = Color.FromArgb(170, 170, 170);   // the grip between this panel and SAP2000
                Padding = new Padding(Grip, 0, 0, 0);
            }

            _status = new Label
            {
                AutoSize = false,
                Dock = DockStyle.Fill,
                Font = new Font(Font.FontFamily, 9f, FontStyle.Bold),
                TextAlign = System.Drawing.ContentAlignment.MiddleLeft,
                Padding = new Padding(6, 0, 0, 0),
                AutoEllipsis = true,
            };

            _detailsButton = HeaderButton("Link ▾", 64, 9f);
            _detailsButton.Click += (s, e) => ShowDetails(!_details.Visible);
            new ToolTip().SetToolTip(_detailsButton, "Pairing code, allowed websites and the log");

            var header = new Panel { Dock = DockStyle.Top, Height = 32 };
            // The button added last docks first. Fold therefore sits at the far right, Link to its
            // left, and the status takes the rest.
            header.Controls.Add(_status);
            header.Controls.Add(_detailsButton);
            if (_dock != null)
            {
                var fold = HeaderButton("›", 34, 13f);
                fold.Click += (s, e) => Fold(true);
                new ToolTip().SetToolTip(fold, "Fold the panel to the side");
                header.Controls.Add(fold);
            }

            // The details area. It is folded away until there is something to say.
            var pane = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 8,
                AutoSize = false, Padding = new Padding(8, 0, 8, 4) };
            pane.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            pane.Controls.Add(Section("Pairing code, for another browser"));
            pane.RowStyles.Add(new RowStyle(SizeType.Absolute, 22));

            _code = new Label
            {
                Font = new Font(FontFamily.GenericMonospace, 16f, FontStyle.Bold),
                AutoSize = false,
                Height = 36,
                Dock = DockStyle.Fill,
                TextAlign = System.Drawing.ContentAlignment.MiddleLeft,
            };
            var copyCode = Small("Copy");
            copyCode.Click += (s, e) =>
            {
                Clipboard.SetText(_settings.Token);
                Say("pairing code copied");
            };
            var newCode = Small("New code");
            newCode.Click += (s, e) =>
            {
                // The new token is saved before it is shown and handed to the embedded tab, so a
                // failed save is logged while the old code is already gone.
                _settings.Token = Settings.NewToken();
                Remember();
                _code.Text = _settings.Token;
                RepairChatTab();
                Say("new pairing code — Torbelio must be told it again");
            };
            // Three cells: the code takes what the two buttons leave.
            var codeRow = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 3, RowCount = 1 };
            codeRow.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            codeRow.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            codeRow.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            codeRow.Controls.Add(_code, 0, 0);
            codeRow.Controls.Add(copyCode, 1, 0);
            codeRow.Controls.Add(newCode, 2, 0);
            pane.Controls.Add(codeRow);
            pane.RowStyles.Add(new RowStyle(SizeType.Absolute, 42));

            pane.Controls.Add(Section("Websites allowed to build here"));
            pane.RowStyles.Add(new RowStyle(SizeType.Absolute, 22));
            _sites = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
            _sites.Items.AddRange(_settings.Origins.Cast<object>().ToArray());
            var forget = Small("Remove");
            forget.Click += (s, e) =>
            {
                if (_sites.SelectedItem == null) return;
                var origin = _sites.SelectedItem.ToString();
                // The text of the list item is the key into Origins.
                _settings.Origins.Remove(origin);
                _sites.Items.Remove(origin);
                Remember();
                Say("removed " + origin);
            };
            var siteRow = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 1 };
            siteRow.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            siteRow.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            siteRow.Controls.Add(_sites, 0, 0);
            siteRow.Controls.Add(forget, 1, 0);
            pane.Controls.Add(siteRow);
            pane.RowStyles.Add(new RowStyle(SizeType.Absolute, 76));

            _pause = new CheckBox
            {
                Text = "Pause live changes from the website",
                Dock = DockStyle.Fill,
                AutoSize = false,
                Checked = false,
            };
            _pause.CheckedChanged += (s, e) =>
            {
                _livePaused = _pause.Checked;
                Say(_livePaused ? "live changes paused - the website will be told" : "live changes allowed again");
            };
            pane.Controls.Add(_pause);
            pane.RowStyles.Add(new RowStyle(SizeType.Absolute, 26));

            var makeRoom = new CheckBox
            {
                Text = "Make SAP2000 narrower, so this panel does not cover the model",
                Dock = DockStyle.Fill,
                AutoSize = false,
                Checked = _settings.PanelMakesRoom,
                // A floating panel has nothing to make room from.
                Enabled = _dock != null,
            };
            makeRoom.CheckedChanged += (s, e) =>
            {
                _settings.PanelMakesRoom = makeRoom.Checked;
                Remember();
                _dock?.Changed();
            };
            pane.Controls.Add(makeRoom);
            pane.RowStyles.Add(new RowStyle(SizeType.Absolute, 40));

            _log = new TextBox
            {
                Multiline = true,
                ReadOnly = true,
                ScrollBars = ScrollBars.Vertical,
                Dock = DockStyle.Fill,
                Font = new Font(FontFamily.GenericMonospace, 8.5f),
                BackColor = Color.White,
            };
            pane.Controls.Add(_log);
            // The log row gets what the fixed rows leave. 330 minus 4 of padding minus the fixed
            // 266 (22+42+22+76+26+40+38) leaves about 60 pixels.
            pane.RowStyles.Add(new RowStyle(SizeType.Percent, 100));

            var close = new Button
            {
                Text = "Stop and close",
                AutoSize = true,
                Padding = new Padding(10, 3, 10, 3),
                Anchor = AnchorStyles.Right,
            };
            close.Click += (s, e) => Close();

            var closeRow = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft };
            closeRow.Controls.Add(close);
            pane.Controls.Add(closeRow);
            pane.RowStyles.Add(new RowStyle(SizeType.Absolute, 38));

            _details = new Panel { Dock = DockStyle.Top, Height = DetailsHeight, Visible = false };
            _details.Controls.Add(pane);

            // A site is asking to build. Shown over the chat page, in SAP2000's own window.
            _askingText = new Label { Dock = DockStyle.Fill, TextAlign = System.Drawing.ContentAlignment.MiddleLeft,
                Padding = new Padding(6, 0, 0, 0) };
            var allowIt = Small("Allow");
            allowIt.Click += (s, e) => AllowPending();
            var ignoreIt = Small("Ignore");
            ignoreIt.Click += (s, e) => HideAsking();
            var askRow = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 3, RowCount = 1 };
            askRow.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            askRow.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            askRow.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            askRow.Controls.Add(_askingText, 0, 0);
            askRow.Controls.Add(allowIt, 1, 0);
            askRow.Controls.Add(ignoreIt, 2, 0);
            _asking = new Panel { Dock = DockStyle.Top, BackColor = Color.FromArgb(255, 244, 214), Visible = false, Height = 40 };
            _asking.Controls.Add(askRow);

            _browser = new Microsoft.Web.WebView2.WinForms.WebView2 { Dock = DockStyle.Fill };

            // Deliberately low: where undo is, what it last did, and nothing else.
            _undoText = new Label { Dock = DockStyle.Fill,
                TextAlign = System.Drawing.ContentAlignment.MiddleLeft,
                Padding = new Padding(6, 0, 0, 0) };
            _undoButton = Small("Undo");
            _undoButton.Click += (s, e) => AskUndo(_undo.Done - 1);
            _redoButton = Small("Redo");
            _redoButton.Click += (s, e) => AskUndo(_undo.Done + 1);
            _listButton = Small("List ▾");
            _listButton.Click += (s, e) => ShowUndoList();
            // A second button, not a tick box, so going back cannot be done by accident.
            _goButton = Small("Yes");
            _goButton.Click += (s, e) => GoUndo();
            _cancelButton = Small("Cancel");
            _cancelButton.Click += (s, e) => ShowUndo(null);
            _undoList = new ContextMenuStrip();
            var actions = new FlowLayoutPanel { AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink,
                WrapContents = false, Anchor = AnchorStyles.Right, Margin = new Padding(0, 0, 4, 0) };
            actions.Controls.AddRange(new Control[] { _undoButton, _redoButton, _listButton, _goButton, _cancelButton });
            var undoRow = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 1 };
            undoRow.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            undoRow.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            undoRow.Controls.Add(_undoText, 0, 0);
            undoRow.Controls.Add(actions, 1, 0);
            _undoBar = new Panel { Dock = DockStyle.Bottom, Height = UndoBarHeight,
                Padding = new Padding(0, 4, 0, 10) };
            _undoBar.Controls.Add(undoRow);
            ShowUndo(null);

            // The page and its message boxes. Folding hides all of it.
            _content = new Panel { Dock = DockStyle.Fill, BackColor = SystemColors.Control };
            _content.Controls.Add(_browser);
            _content.Controls.Add(_undoBar);
            _content.Controls.Add(_asking);
            _content.Controls.Add(_details);
            _content.Controls.Add(header);
            // Docking follows reverse z-order: the control added last (header) is placed first,
            // then details, the asking banner and the undo bar. Bringing the browser to the front
            // makes it dock last, so Fill gets only what the others leave.
            _browser.BringToFront();

            if (_dock != null)
            {
                _strip = new FoldedStrip { Dock = DockStyle.Fill, Visible = false };
                _strip.Click += (s, e) => Fold(false);
                new ToolTip().SetToolTip(_strip, "Open IxraNex");
                Controls.Add(_strip);
            }
            Controls.Add(_content);
            ShowFolded(_dock != null && _settings.PanelFolded);

            _code.Text = _settings.Token;

            // The server starts only once the window is shown. OnUi refuses requests until the
            // handle exists.
            Shown += (s, e) => { Listen(); EnsureBrowser(); _dock?.Changed(); };
            FormClosed += (s, e) => Done();
            // Handle recreation also raises HandleDestroyed while the window lives on. Done runs
            // once, from whichever of this and FormClosed comes first.
            HandleDestroyed += (s, e) => { if (!RecreatingHandle) Done(); };
            ResizeEnd += (s, e) =>
            {
                // Only the unfolded, docked width is stored, otherwise folding would save the
                // strip width as the panel width.
                if (_dock == null || _dock.Folded) return;
                _settings.PanelWidth = Width;
                Remember();
                _dock.Changed();
            };
        }

        private void ShowDetails(bool open)
        {
            _details.Visible = open;
            _detailsButton.Text = open ? "Link ▴" : "Link ▾";
        }

        private static Button HeaderButton(string text, int width, float size)
        {
            return new Button
            {
                Text = text,
                Dock = DockStyle.Right,
                Width = width,
                FlatStyle = FlatStyle.Flat,
                Font = new Font(DefaultFont.FontFamily, size, FontStyle.Bold),
                Cursor = Cursors.Hand,
                FlatAppearance = { BorderSize = 0 },
            } ;
        }

        // ------------------------------------------------------------------
        // docked beside the SAP2000 window
        // ------------------------------------------------------------------

        protected override CreateParams CreateParams
        {
            get
            {
                var parameters = base.CreateParams;
                // For a borderless top-level form, this handle becomes SAP2000's window as owner,
                // so the panel stays in front of it. _dock is set in the constructor before any
                // handle can be created.
                if (_dock != null) parameters.Parent = _dock.Sap;
                return parameters;
            }
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            _dock?.Attach();
        }

        // The left edge of the docked panel is a grip for resizing it.
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            // The default hit-test result comes first. Only the leftmost Grip pixels of a docked,
            // unfolded panel are turned into a left sizing border.
            if (m.Msg != WmNcHitTest || _dock == null || _dock.Folded) return;
            var position = m.LParam.ToInt64();
            // LParam packs the screen point as two signed 16-bit halves. The short casts keep
            // negative coordinates on monitors left of or above the primary one. For example,
            // 0xFFF60064 gives x 100 and y -10.
            var point = PointToClient(new Point((short)position, (short)(position >> 16)));
            if (point.X < Grip) m.Result = (IntPtr)HtLeft;
        }

        // Shown while the panel is folded: an arrow and the name, set along the strip.
        private sealed class FoldedStrip : Control
        {
            public FoldedStrip()
            {
                SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw
                    | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
                BackColor = Color.FromArgb(232, 236, 242);
                ForeColor = Color.FromArgb(40, 60, 90);
                Cursor = Cursors.Hand;
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                var graphics = e.Graphics;
                graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
                using (var line = new Pen(Color.FromArgb(170, 170, 170)))
                    graphics.DrawLine(line, 0, 0, 0, Height);
                using (var brush = new SolidBrush(ForeColor))
                using (var arrow = new Font(Font.FontFamily, 13f, FontStyle.Bold))
                using (var brand = new Font(Font.FontFamily, 9.5f, FontStyle.Bold))
                {
                    var mark = graphics.MeasureString("‹", arrow);
                    graphics.DrawString("‹", arrow, brush, (Width - mark.Width) / 2f, 6f);

                    // Set along the strip, rotated a quarter turn.
                    const string text = "IxraNex";
                    var size = graphics.MeasureString(text, brand);
                    // After a quarter turn, the text's height runs towards negative x. Starting at
                    // (Width + height) / 2 centres it across the strip: with a width of 30 and a
                    // height of 16, it spans x 7 to 23. A y of 40 keeps it below the arrow drawn
                    // at 6.
                    graphics.TranslateTransform((Width + size.Height) / 2f, 40f);
                    graphics.RotateTransform(90f);
                    graphics.DrawString(text, brand, brush, 0, 0);
                    graphics.ResetTransform();
                }
            }
        }

        // ------------------------------------------------------------------
        // folding
        // ------------------------------------------------------------------

        /// <summary>
        /// Folding is a preference, so it is remembered. The whole chat page comes back when the strip is clicked.
        /// </summary>
        private void Fold(bool folded)
        {
            _settings.PanelFolded = folded;
            Remember();
            // Unfolding works in the opposite order: the dock widens the window first, and only
            // then is the content shown, so it is never laid out at strip width.
            if (folded) ShowFolded(true);       // blank for the moment the window is about to shrink anyway
            _dock?.Changed();
            if (!folded) ShowFolded(false);
        }

        private void ShowFolded(bool folded)
        {
            _content.Visible = !folded;
            if (_strip != null) _strip.Visible = folded;
            if (_dock == null) return;
            // The left padding is what shows the grey back colour as the grip. Folded, the grip
            // goes and MinimumSize is dropped so the window can shrink to the strip.
            Padding = new Padding(folded ? 0 : Grip, 0, 0, 0);
            MinimumSize = folded ? Size.Empty : new Size(SideDock.MinWidth, 0);
        }

        // ------------------------------------------------------------------

        internal void Reveal()
        {
            if (_dock != null && _dock.Folded) Fold(false);
            Activate();
        }

        // ------------------------------------------------------------------
        // embedded browser
        // ------------------------------------------------------------------

        private async void EnsureBrowser()
        {
            if (_browserStarted) return;
            // Set before the first await, so a second call during start-up does nothing.
            _browserStarted = true;
            try
            {
                // A profile folder beside the settings keeps the page's localStorage between
                // SAP2000 sessions.
                var profile = System.IO.Path.Combine(Settings.Folder, "WebView2");
                var environment = await Microsoft.Web.WebView2.Core.CoreWebView2Environment.CreateAsync(null, profile);
                await _browser.EnsureCoreWebView2Async(environment);
                // The script must be registered before the first navigation, or the first page
                // load runs without the pairing.
                await PairTheChatTab();
                _browser.CoreWebView2.Navigate(ChatUrl());
            }
            catch (Exception ex)
            {
                Say("could not open the chat - " + ex.Message);
                ShowDetails(true);
            }
        }

        /// <summary>
        /// Hands the chat page the pairing code and port already stored, before the page's own scripts run, so the engineer does not have to copy the code across. The default port is not stored.
        /// </summary>
        private async System.Threading.Tasks.Task PairTheChatTab()
        {
            var itself = new Uri(ChatUrl()).GetLeftPart(UriPartial.Authority);
            var portSetting = _server.Port == Settings.DefaultPort
                ? "    localStorage.removeItem('torbelio.sap2000.bridge-port');" + "\n"
                : "    localStorage.setItem('torbelio.sap2000.bridge-port', "
                    + Json(_server.Port.ToString(System.Globalization.CultureInfo.InvariantCulture)) + ");" + "\n";
            var script = "(function () {" + "\n  if (location.origin !== " + Json(itself) + ") return;" + "\n  try {"
                + "\n    localStorage.setItem('torbelio.sap2000.bridge-token', " + Json(_settings.Token) + ");" + "\n"
                + portSetting
                + "  } catch (e) {" + "\n    /* storage blocked - the engineer types the code, as before */" + "\n  }" + "\n})();";
            // Each call registers a new script. The old one is removed first so two tokens are
            // never written on the same page load.
            if (_pairingScript != null)
            {
                _browser.CoreWebView2.RemoveScriptToExecuteOnDocumentCreated(_pairingScript);
                _pairingScript = null;
            }
            _pairingScript = await _browser.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(script);
        }

        // New code: the tab already shown was paired at its first page load, so it has to be paired afresh and then reloaded.
        private async void RepairChatTab()
        {
            if (!_browserStarted || _browser?.CoreWebView2 == null) return;
            try
            {
                await PairTheChatTab();
                // Reloading makes the document-created script run again with the new token.
                _browser.CoreWebView2.Reload();
            }
            catch (Exception ex) { Say("the chat tab kept the old pairing code - " + ex.Message); }
        }

        private static string Json(string value)
        {
            var text = new System.Text.StringBuilder("\"");
            var raw = value ?? "";
            for (var i = 0; i < raw.Length; i++)
            {
                var ch = raw[i];
                if (ch == '"' || ch == '\\') text.Append('\\').Append(ch);
                else if (ch < 0x20 || ch > 0x7e) text.Append("\\u").Append(((int)ch).ToString("x4"));
                else text.Append(ch);
            }
            return text.Append('"').ToString();
        }

        /// <summary>
        /// Where the chat page is. The first allowed site that looks local, otherwise the first.
        /// </summary>
        private string ChatUrl()
        {
            var origin = _settings.Origins.FirstOrDefault(o => o.IndexOf("localhost", StringComparison.OrdinalIgnoreCase) >= 0
                || o.IndexOf("127.0.0.1", StringComparison.Ordinal) >= 0)
                ?? _settings.Origins.FirstOrDefault()
                ?? "http://localhost:3111";
            // Trimming avoids a double slash when a stored origin ends in "/".
            return origin.TrimEnd('/') + "/embed/chat";
        }

        private static Label Section(string text)
        {
            return new Label
            {
                Text = text,
                Dock = DockStyle.Fill,
                ForeColor = Color.FromArgb(90, 90, 90),
                TextAlign = System.Drawing.ContentAlignment.BottomLeft,
            };
        }

        private static Button Small(string text)
        {
            return new Button { Text = text, AutoSize = true, Padding = new Padding(8, 3, 8, 3), Margin = new Padding(6, 6, 0, 6) };
        }

        private void Listen()
        {
            var error = _server.Start();
            if (error != null)
            {
                _status.ForeColor = Color.FromArgb(170, 40, 40);
                _status.Text = "● Not listening";
                Say(error);
                ShowDetails(true);
                return;
            }
            _status.ForeColor = Color.FromArgb(30, 120, 60);
            _status.Text = "● Listening · port " + _server.Port;
            new ToolTip().SetToolTip(_status, "Listening on http://127.0.0.1:" + _server.Port + " — this computer only");
            Say("IxraNex 2.10.0 is listening.");
            Say("Leave this window open. Closing it stops the link.");
            try
            {
                var info = _sap.GetProgramInfo();
                if (!string.IsNullOrWhiteSpace(info?.Version))
                    Say("SAP2000 " + info.Version);
            }
            catch (Exception ex)
            {
                Say("could not read the SAP2000 version - " + ex.Message);
            }
        }

        private void Done()
        {
            if (_done) return;
            _done = true;
            // The server is stopped first so no new request is marshalled in while the rest is
            // torn down.
            _server.Stop();
            _dock?.Dispose();
            _undo.Changed -= UndoChanged;
            _undo.Problem -= UndoProblem;
            Remember();
        }

        /// <summary>
        /// Undo steps are kept on disk, one folder per SAP2000 process. Folders left by processes that are gone are swept first.
        /// </summary>
        private static UndoHistory NewHistory()
        {
            var root = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Torbelio", "Undo");
            UndoHistory.Sweep(root, Alive);
            int id;
            using (var current = Process.GetCurrentProcess()) id = current.Id;
            // The start time after the pid gives a process that reuses an old pid a folder of its
            // own, for example "4120-yyyyMMdd-HHmmss".
            return new UndoHistory(System.IO.Path.Combine(root, id + "-" + DateTime.Now.ToString("yyyyMMdd-HHmmss")));
        }

        private static bool Alive(int pid)
        {
            // A process that cannot be opened or has exited counts as gone, so its folder may be
            // swept. A pid already reused by another process counts as alive.
            try { using (var p = Process.GetProcessById(pid)) return !p.HasExited; }
            catch { return false; }
        }

        // The history can change without the engineer asking.
        private void UndoChanged() => Post(() => ShowUndo(null));
        private void UndoProblem(string problem) => Post(() => { Say(problem); ShowUndo(problem); });

        private void ShowUndo(string problem)
        {
            if (_undoBar == null || _undoBar.IsDisposed) return;
            // Any refresh drops a pending question, so Yes cannot act on a target that was worked
            // out against an older list.
            _undoTarget = -1;
            var steps = _undo.Steps;
            var done = _undo.Done;
            // When Done equals Count, the last step is applied. When Done is 0, everything is
            // undone. Anything in between sits part-way back.
            _undoText.Text = problem != null ? problem
                : steps.Count == 0 ? "Changes from the website can be undone here."
                : done == steps.Count ? "Last change: " + Named(steps[done - 1])
                : done == 0 ? "Went back to before " + Named(steps[0])
                : "Went back to after " + Named(steps[done - 1]);
            _undoText.ForeColor = problem != null ? Color.FromArgb(170, 40, 40) : SystemColors.ControlText;
            _undoText.AutoEllipsis = problem == null;
            _undoBar.BackColor = SystemColors.Control;
            // A problem can be long, so the bar grows and the text wraps instead of being cut.
            _undoBar.Height = problem != null ? UndoAskHeight : UndoBarHeight;
            _undoButton.Visible = _redoButton.Visible = _listButton.Visible = true;
            _goButton.Visible = _cancelButton.Visible = false;
            _undoButton.Enabled = _undo.CanUndo;
            _redoButton.Enabled = _undo.CanRedo;
            _listButton.Enabled = steps.Count > 0;
        }

        private void ShowUndoList()
        {
            _undoList.Items.Clear();
            var steps = _undo.Steps;
            // Newest first. An applied step i targets i, which goes back to before it. An undone
            // step targets i + 1, which redoes up to and including it. With 5 steps and 3 done,
            // index 1 gives target 1 and index 3 gives target 4.
            for (var i = steps.Count - 1; i >= 0; i--)
            {
                var undone = i >= _undo.Done;
                var target = undone ? i + 1 : i;
                var item = new ToolStripMenuItem(Named(steps[i]) + (undone ? "   (undone)" : ""));
                if (undone) item.ForeColor = SystemColors.GrayText;
                item.Click += (s, e) => AskUndo(target);
                _undoList.Items.Add(item);
            }
            _undoList.Items.Add(new ToolStripSeparator());
            var forget = new ToolStripMenuItem("Forget this list");
            forget.Click += (s, e) => _undo.Clear();
            _undoList.Items.Add(forget);
            _undoList.Show(_listButton, new Point(_listButton.Width, 0), ToolStripDropDownDirection.AboveLeft);
        }

        private void AskUndo(int target)
        {
            var steps = _undo.Steps;
            // Done counts applied steps and ranges from 0 to Count. A target equal to Done would
            // change nothing.
            if (target < 0 || target > steps.Count || target == _undo.Done) return;
            var rewinding = target < _undo.Done;
            var count = Math.Abs(target - _undo.Done);
            // Going back names the first step it undoes; redo names the last step it brings back.
            // With Done 1 and target 4, the question is "Redo <steps[3]> and the 2 before it?".
            var question = rewinding
                ? "Go back to before " + Named(steps[target]) + (count > 1 ? " — that undoes " + count + " changes" : "") + "?"
                : "Redo " + Named(steps[target - 1]) + (count > 1 ? " and the " + (count - 1) + " before it" : "") + "?";
            question += " Anything changed since, also by hand, is lost, and the analysis results are cleared.";

            // Undo runs in the model that is open, not in the one it ran in. Name it, because the engineer may have been working on another one.
            var expected = _undo.ExpectedFile;
            var current = CurrentModelFile();
            // The check only runs when both file names are known; an empty name skips the warning.
            if (expected.Length > 0 && current.Length > 0
                && !string.Equals(expected, current, StringComparison.OrdinalIgnoreCase))
                question += " The model open now is «" + System.IO.Path.GetFileName(current) + "», not «"
                    + System.IO.Path.GetFileName(expected) + "»" + (_undo.Done == steps.Count ? " — it is saved first."
                    : " — save it first if you need it.");

            _undoTarget = target;
            _undoText.Text = question;
            _undoText.ForeColor = SystemColors.ControlText;
            _undoText.AutoEllipsis = false;
            _undoBar.BackColor = Color.FromArgb(255, 244, 214);
            _undoBar.Height = UndoAskHeight;
            _goButton.Text = rewinding ? "Go back" : "Redo";
            _undoButton.Visible = _redoButton.Visible = _listButton.Visible = false;
            _goButton.Visible = _cancelButton.Visible = true;
        }

        private void GoUndo()
        {
            // The target is taken before any work, so a refresh arriving during the undo cannot
            // change which step is gone to.
            var target = _undoTarget;
            if (target < 0) return;
            Cursor = Cursors.WaitCursor;
            UndoMove result;
            try
            {
                // Busy and Working are inside the try, so a refusal appears in the bar instead of
                // escaping the click handler.
                Busy();
                result = Working(() => _undo.GoTo(_sap, target, _openTitle));
            }
            catch (Exception ex)
            {
                Cursor = Cursors.Default;
                Say("undo refused - " + ex.Message);
                ShowUndo(ex.Message);
                return;
            }
            Cursor = Cursors.Default;
            if (!result.Ok)
            {
                Say("could not undo - " + result.Message);
                ShowUndo(result.Message);
                return;
            }
            // The title comes from the step that was gone to, so later reads and builds name the
            // model that is open now.
            _openTitle = result.Title;
            Say(result.Message);
            ShowUndo(null);
        }

        private static string Named(UndoStep step)
        {
            return step.At.ToString("HH:mm") + " " + step.What;
        }

        private string CurrentModelFile()
        {
            try { return _sap.GetModelFilename() ?? ""; } catch { return ""; }
        }

        private void Remember()
        {
            // Losing the pairing silently leaves the engineer with a code that no longer works.
            var written = _settings.Save();
            // Save returns an error message, or null when the file was written.
            if (written != null) Say("could not save settings - " + written);
        }

        private void Say(string line)
        {
            if (_log == null) return;      // a warning can come during construction, before the log exists
            _log.AppendText(DateTime.Now.ToString("HH:mm:ss") + "  " + line + Environment.NewLine);
        }

        private void Asked(string origin)
        {
            // Only the latest refused origin is kept; a new refusal replaces the one on the
            // banner.
            _pendingOrigin = origin;
            _askingText.Text = origin + " wants to build here.";
            _asking.Visible = true;
            Say("refused " + origin + " - not in the allowed list");
        }

        private void AllowPending()
        {
            if (string.IsNullOrEmpty(_pendingOrigin)) return;
            // The list box and settings are only touched when Allow returns true. The banner is
            // hidden either way.
            if (_settings.Allow(_pendingOrigin))
            {
                _sites.Items.Add(_pendingOrigin);
                Remember();
                Say("allowed " + _pendingOrigin + " - press Send to SAP2000 again");
            }
            HideAsking();
        }

        private void HideAsking()
        {
            _pendingOrigin = null;
            _asking.Visible = false;
        }

    }
}
