// Stand-in for XNA 3.1's Microsoft.Xna.Framework Game, GameTime, GameWindow and GameServiceContainer (written from the game's call sites).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SD = System.Drawing;

namespace Microsoft.Xna.Framework
{
    // Run() opens a Windows Forms window of the preferred back-buffer size, creates the device, calls
    // Initialize (which calls LoadContent), then Update and Draw at a fixed step until Exit() or the window closes.
    public class Game : IDisposable
    {
        internal GraphicsDeviceManager graphicsManager;
        GameForm form;
        bool exitRequested, mouseVisible, disposed;

        public Game()
        {
            Services = new GameServiceContainer();
            Content = new ContentManager(Services);
            Window = new GameWindow(this);
            TargetElapsedTime = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60);
            IsFixedTimeStep = true;
        }

        public GameServiceContainer Services { get; private set; }
        public ContentManager Content { get; set; }
        public GameWindow Window { get; private set; }
        public GraphicsDevice GraphicsDevice { get { return graphicsManager == null ? null : graphicsManager.GraphicsDevice; } }
        public TimeSpan TargetElapsedTime { get; set; }
        public bool IsFixedTimeStep { get; set; }
        /// <summary>
        /// This is true whenever the window exists and is not minimized, while XNA's IsActive
        /// follows whether the game window has focus.
        /// </summary>
        public bool IsActive { get { return form != null && !form.IsDisposed && form.WindowState != FormWindowState.Minimized; } }
        public bool IsMouseVisible { get { return mouseVisible; } set { mouseVisible = value; if (form != null) form.SetCursorVisible(value); } }
        internal Form Form { get { return form; } }

        public void Run()
        {
            exitRequested = false;
            if (graphicsManager == null) new GraphicsDeviceManager(this);
            form = new GameForm();
            form.Text = Window.Title;
            ResizeWindow(graphicsManager.PreferredBackBufferWidth, graphicsManager.PreferredBackBufferHeight);
            form.FormClosed += delegate { exitRequested = true; };
            form.SetCursorVisible(mouseVisible);
            try
            {
                Input.Keyboard.Attach(form);
                Input.Mouse.Attach(form);
                graphicsManager.CreateDevice();
                form.Show();
                Application.DoEvents();
                Initialize();

                Stopwatch clock = Stopwatch.StartNew();
                TimeSpan last = TimeSpan.Zero, lastUpdate = TimeSpan.Zero, pending = TimeSpan.Zero, total = TimeSpan.Zero;
                while (!exitRequested && !form.IsDisposed)
                {
                    Application.DoEvents();
                    if (exitRequested || form.IsDisposed) break;
                    TimeSpan now = clock.Elapsed;
                    pending += now - last; last = now;
                    TimeSpan step = IsFixedTimeStep ? TargetElapsedTime : pending;
                    if (pending < step || step <= TimeSpan.Zero) { Thread.Sleep(1); continue; }
                    TimeSpan real = now - lastUpdate;
                    lastUpdate = now;
                    GameTime time = null;
                    for (int n = 0; pending >= step && n < 5 && !exitRequested; n++)
                    {
                        pending -= step; total += step;
                        time = new GameTime(now, n == 0 ? real : TimeSpan.Zero, total, step, n > 0);
                        Update(time);
                    }
                    if (pending > step) pending = TimeSpan.Zero;
                    if (exitRequested || form.IsDisposed) break;
                    Draw(time);
                    GraphicsDevice.Present(form);
                }
                UnloadContent();
            }
            finally
            {
                if (form != null && !form.IsDisposed) { form.Close(); form.Dispose(); }
            }
            Dispose();
        }

        public void Exit() { exitRequested = true; }

        /// <summary>
        /// Only LoadContent is called here; XNA's Game.Initialize also initializes the game's
        /// Components, which this stub does not have.
        /// </summary>
        protected virtual void Initialize() { LoadContent(); }
        protected virtual void LoadContent() { }
        protected virtual void UnloadContent() { }
        /// <summary>
        /// Empty here, whereas XNA's base Update also updates the enabled game components.
        /// </summary>
        protected virtual void Update(GameTime gameTime) { }
        /// <summary>
        /// Empty here, whereas XNA's base Draw also draws the visible game components.
        /// </summary>
        protected virtual void Draw(GameTime gameTime) { }

        // A window as big as the screen has no border and sits at the screen's corner.
        internal void ResizeWindow(int width, int height)
        {
            if (form == null || form.IsDisposed) return;
            SD.Rectangle screen = Screen.PrimaryScreen.Bounds;
            bool whole = width >= screen.Width || height >= screen.Height;
            form.FormBorderStyle = whole ? FormBorderStyle.None : FormBorderStyle.FixedSingle;
            form.ClientSize = new SD.Size(width, height);
            if (whole) { form.StartPosition = FormStartPosition.Manual; form.Location = screen.Location; }
        }

        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
        protected virtual void Dispose(bool disposing)
        {
            if (disposed || !disposing) return;
            disposed = true;
            if (graphicsManager != null) graphicsManager.Dispose();
            if (form != null && !form.IsDisposed) { form.Close(); form.Dispose(); }
        }
    }

    public class GameTime
    {
        public TimeSpan TotalRealTime { get; private set; }
        public TimeSpan ElapsedRealTime { get; private set; }
        public TimeSpan TotalGameTime { get; private set; }
        public TimeSpan ElapsedGameTime { get; private set; }
        public bool IsRunningSlowly { get; private set; }
        public GameTime() { }
        public GameTime(TimeSpan totalRealTime, TimeSpan elapsedRealTime, TimeSpan totalGameTime, TimeSpan elapsedGameTime)
            : this(totalRealTime, elapsedRealTime, totalGameTime, elapsedGameTime, false) { }
        public GameTime(TimeSpan totalRealTime, TimeSpan elapsedRealTime, TimeSpan totalGameTime, TimeSpan elapsedGameTime, bool isRunningSlowly)
        {
            TotalRealTime = totalRealTime; ElapsedRealTime = elapsedRealTime; TotalGameTime = totalGameTime; ElapsedGameTime = elapsedGameTime; IsRunningSlowly = isRunningSlowly;
        }
    }

    public class GameWindow
    {
        readonly Game game;
        string title = DefaultTitle();
        internal GameWindow(Game game) { this.game = game; }
        static string DefaultTitle()
        {
            var a = System.Reflection.Assembly.GetEntryAssembly();
            if (a == null) return "Game";
            var t = (System.Reflection.AssemblyTitleAttribute[])a.GetCustomAttributes(typeof(System.Reflection.AssemblyTitleAttribute), false);
            return t.Length > 0 && t[0].Title.Length > 0 ? t[0].Title : a.GetName().Name;
        }
        public string Title { get { return title; } set { title = value; if (game.Form != null) game.Form.Text = value; } }
        /// <summary>
        /// Stored but ignored here: the window keeps a fixed border, while XNA lets the user resize
        /// it when this is true.
        /// </summary>
        public bool AllowUserResizing { get; set; }
        public IntPtr Handle { get { return game.Form == null ? IntPtr.Zero : game.Form.Handle; } }
        public Rectangle ClientBounds
        {
            get
            {
                if (game.Form == null) return new Rectangle(0, 0, 0, 0);
                SD.Point p = game.Form.PointToScreen(SD.Point.Empty);
                return new Rectangle(p.X, p.Y, game.Form.ClientSize.Width, game.Form.ClientSize.Height);
            }
        }
    }

    public class GameServiceContainer : IServiceProvider
    {
        readonly Dictionary<Type, object> services = new Dictionary<Type, object>();
        /// <summary>
        /// A second provider for the same type replaces the first here, where XNA's AddService
        /// throws ArgumentException.
        /// </summary>
        public void AddService(Type type, object provider) { services[type] = provider; }
        public void RemoveService(Type type) { services.Remove(type); }
        public object GetService(Type type) { object o; return services.TryGetValue(type, out o) ? o : null; }
    }

    // The game's window: shows the last presented frame and takes the keys (arrows, Tab) as input.
    class GameForm : Form
    {
        internal SD.Bitmap Frame;
        bool cursorVisible = true, cursorHidden, inside;

        public GameForm()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.Opaque, true);
            KeyPreview = true;
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            BackColor = SD.Color.Black;
            MouseEnter += delegate { inside = true; UpdateCursor(); };
            MouseLeave += delegate { inside = false; UpdateCursor(); };
        }

        internal void SetCursorVisible(bool visible) { cursorVisible = visible; UpdateCursor(); }
        void UpdateCursor()
        {
            bool hide = inside && !cursorVisible;
            if (hide == cursorHidden) return;
            cursorHidden = hide;
            if (hide) Cursor.Hide(); else Cursor.Show();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            SD.Bitmap f = Frame;
            if (f == null) { e.Graphics.Clear(SD.Color.Black); return; }
            lock (f) e.Graphics.DrawImageUnscaled(f, 0, 0);
        }
        protected override bool IsInputKey(Keys keyData) { return true; }
        protected override bool ProcessDialogKey(Keys keyData) { return false; }
    }
}
