// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Content.ContentManager (written from the game's call sites): no content files exist, so every name loads a blank placeholder.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using XNAnimation;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentLoadException : Exception
    {
        public ContentLoadException(string message) : base(message) { }
    }

    public class ContentManager : IDisposable
    {
        // Size of every placeholder texture: no larger than the art the screens are laid out for (the
        // Options sliders' 22-px arrows, in rows 40 px apart), so no placeholder covers its neighbour.
        public const int PlaceholderSize = 22;
        readonly Dictionary<string, object> loaded = new Dictionary<string, object>();

        public ContentManager(IServiceProvider serviceProvider) : this(serviceProvider, "") { }
        /// <summary>
        /// In this stub a null service provider is accepted, as it is through the one-argument
        /// constructor, unlike XNA, whose ContentManager throws ArgumentNullException for it.
        /// </summary>
        public ContentManager(IServiceProvider serviceProvider, string rootDirectory)
        {
            ServiceProvider = serviceProvider;
            RootDirectory = rootDirectory;
        }

        public IServiceProvider ServiceProvider { get; private set; }
        public string RootDirectory { get; set; }

        GraphicsDevice Device
        {
            get
            {
                var s = ServiceProvider == null ? null : ServiceProvider.GetService(typeof(IGraphicsDeviceService)) as IGraphicsDeviceService;
                return s == null ? null : s.GraphicsDevice;
            }
        }

        // One placeholder per asset name and type, kept until Unload.
        public virtual T Load<T>(string assetName)
        {
            // No file under RootDirectory is read, so no asset is ever missing here: each new name
            // and type gets a placeholder, while XNA loads the compiled asset and throws
            // ContentLoadException when it is absent.
            if (assetName == null) throw new ArgumentNullException("assetName");
            string key = typeof(T).FullName + "|" + assetName.Replace('\\', '/').ToLowerInvariant();
            object asset;
            lock (loaded)
            {
                if (!loaded.TryGetValue(key, out asset))
                {
                    asset = Create(typeof(T), assetName);
                    loaded[key] = asset;
                }
            }
            return (T)asset;
        }

        object Create(Type t, string name)
        {
            GraphicsDevice device = Device;
            if (t == typeof(Texture2D) || t == typeof(Texture)) return new Texture2D(device, PlaceholderSize, PlaceholderSize) { Name = name };
            if (t == typeof(TextureCube)) return new TextureCube(device, PlaceholderSize) { Name = name };
            if (t == typeof(SpriteFont)) return new SpriteFont();
            if (t == typeof(SoundEffect)) return new SoundEffect(name);
            if (t == typeof(Song)) return new Song(name);
            if (t == typeof(Effect)) return new Effect(device);
            if (t == typeof(Model)) return Model.CreatePlaceholder(device, null);
            if (t == typeof(SkinnedModel)) return new SkinnedModel(Model.CreatePlaceholder(device, name));
            throw new ContentLoadException("No placeholder for content of type " + t.Name + ": " + name);
        }

        public virtual void Unload()
        {
            lock (loaded)
            {
                foreach (object o in loaded.Values)
                {
                    var d = o as IDisposable;
                    if (d != null) d.Dispose();
                }
                loaded.Clear();
            }
        }

        public void Dispose() { Unload(); }
    }
}
