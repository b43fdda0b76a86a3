// Stand-in for XNA 3.1's Microsoft.Xna.Framework GraphicsDeviceManager and its device-settings event (written from the game's call sites).
using System;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    // Multisampling is recorded but ignored, and the game always runs in a window; full screen, as on a real adapter,
    // takes only a size among the adapter's display modes.
    public class GraphicsDeviceManager : IGraphicsDeviceService, IDisposable
    {
        public static readonly int DefaultBackBufferWidth = 800, DefaultBackBufferHeight = 600;
        readonly Game game;

        public GraphicsDeviceManager(Game game)
        {
            if (game == null) throw new ArgumentNullException("game");
            this.game = game;
            game.graphicsManager = this;
            game.Services.AddService(typeof(IGraphicsDeviceService), this);
            PreferredBackBufferWidth = DefaultBackBufferWidth;
            PreferredBackBufferHeight = DefaultBackBufferHeight;
            PreferredBackBufferFormat = SurfaceFormat.Bgr32;
            PreferredDepthStencilFormat = DepthFormat.Depth24;
            SynchronizeWithVerticalRetrace = true;
        }

        public GraphicsDevice GraphicsDevice { get; private set; }
        public int PreferredBackBufferWidth { get; set; }
        public int PreferredBackBufferHeight { get; set; }
        public SurfaceFormat PreferredBackBufferFormat { get; set; }
        public DepthFormat PreferredDepthStencilFormat { get; set; }
        public bool PreferMultiSampling { get; set; }
        public bool IsFullScreen { get; set; }
        public bool SynchronizeWithVerticalRetrace { get; set; }
        public event EventHandler<PreparingDeviceSettingsEventArgs> PreparingDeviceSettings;
        public event EventHandler DeviceCreated, DeviceDisposing;

        PresentationParameters Prepare()
        {
            var info = new GraphicsDeviceInformation
            {
                Adapter = GraphicsAdapter.DefaultAdapter,
                PresentationParameters = new PresentationParameters
                {
                    BackBufferWidth = Math.Max(1, PreferredBackBufferWidth), BackBufferHeight = Math.Max(1, PreferredBackBufferHeight),
                    BackBufferFormat = PreferredBackBufferFormat, BackBufferCount = 1, IsFullScreen = IsFullScreen,
                    EnableAutoDepthStencil = true, AutoDepthStencilFormat = PreferredDepthStencilFormat,
                    MultiSampleType = PreferMultiSampling ? MultiSampleType.FourSamples : MultiSampleType.None,
                    FullScreenRefreshRateInHz = IsFullScreen ? 60 : 0,
                }
            };
            if (PreparingDeviceSettings != null) PreparingDeviceSettings(this, new PreparingDeviceSettingsEventArgs(info));
            PresentationParameters pp = info.PresentationParameters;
            if (pp.IsFullScreen && !System.Linq.Enumerable.Any(info.Adapter.SupportedDisplayModes, m => m.Width == pp.BackBufferWidth && m.Height == pp.BackBufferHeight))
                throw new InvalidOperationException("The adapter has no full-screen mode " + pp.BackBufferWidth + "x" + pp.BackBufferHeight + ".");
            return pp;
        }

        internal void CreateDevice()
        {
            if (GraphicsDevice != null) return;
            GraphicsDevice = new GraphicsDevice(GraphicsAdapter.DefaultAdapter, Prepare());
            if (DeviceCreated != null) DeviceCreated(this, EventArgs.Empty);
        }

        // Before the device exists the preferred sizes are only stored; afterwards the back buffer and the window
        // take the new size and the device raises DeviceReset.
        public void ApplyChanges()
        {
            if (GraphicsDevice == null) return;
            PresentationParameters pp = Prepare();
            game.ResizeWindow(pp.BackBufferWidth, pp.BackBufferHeight);
            GraphicsDevice.Reset(pp);
        }
        /// <summary>
        /// Only the flag is flipped here, so the window never changes mode; XNA switches between
        /// full screen and windowed at once.
        /// </summary>
        public void ToggleFullScreen() { IsFullScreen = !IsFullScreen; }

        public void Dispose()
        {
            if (GraphicsDevice == null) return;
            if (DeviceDisposing != null) DeviceDisposing(this, EventArgs.Empty);
            GraphicsDevice.Dispose();
        }
    }

    public class GraphicsDeviceInformation
    {
        public GraphicsAdapter Adapter { get; set; }
        public PresentationParameters PresentationParameters { get; set; }
    }

    public class PreparingDeviceSettingsEventArgs : EventArgs
    {
        public PreparingDeviceSettingsEventArgs(GraphicsDeviceInformation graphicsDeviceInformation) { GraphicsDeviceInformation = graphicsDeviceInformation; }
        public GraphicsDeviceInformation GraphicsDeviceInformation { get; private set; }
    }
}
