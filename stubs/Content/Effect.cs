// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Graphics effects (written from the game's call sites): nothing is drawn; parameters keep the values set on them, and any parameter, technique or pass asked for exists.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Graphics
{
    public class Effect : IDisposable
    {
        EffectTechnique currentTechnique;

        internal Effect(GraphicsDevice graphicsDevice)
        {
            GraphicsDevice = graphicsDevice;
            Parameters = new EffectParameterCollection();
            Techniques = new EffectTechniqueCollection();
        }

        // Copies the parameter values of cloneSource.
        protected Effect(GraphicsDevice graphicsDevice, Effect cloneSource) : this(graphicsDevice)
        {
            if (cloneSource == null) return;
            foreach (EffectParameter p in cloneSource.Parameters) Parameters[p.Name].CopyFrom(p);
            if (cloneSource.currentTechnique != null) CurrentTechnique = Techniques[cloneSource.currentTechnique.Name];
        }

        public GraphicsDevice GraphicsDevice { get; private set; }
        public EffectParameterCollection Parameters { get; private set; }
        public EffectTechniqueCollection Techniques { get; private set; }
        public EffectTechnique CurrentTechnique
        {
            get { return currentTechnique ?? (currentTechnique = Techniques[0]); }
            set { currentTechnique = value; }
        }
        public string Name { get; set; }
        public bool IsDisposed { get; private set; }

        public void Begin() { }
        public void Begin(SaveStateMode saveStateMode) { }
        public void End() { }
        public void CommitChanges() { }
        public virtual Effect Clone(GraphicsDevice device) { return new Effect(device, this); }
        public void Dispose() { IsDisposed = true; }
    }

    public class EffectParameter
    {
        object value;
        EffectParameterCollection elements;

        internal EffectParameter(string name) { Name = name; }

        public string Name { get; private set; }
        // The shaders are missing art: every parameter reads as an array of ArrayLength elements.
        internal const int ArrayLength = 15;
        public EffectParameterCollection Elements
        {
            get
            {
                if (elements == null) { elements = new EffectParameterCollection(); EffectParameter last = elements[ArrayLength - 1]; }
                return elements;
            }
        }

        internal void CopyFrom(EffectParameter p)
        {
            value = p.value is Array ? ((Array)p.value).Clone() : p.value;
            if (p.elements != null) foreach (EffectParameter e in p.elements) Elements[e.Name].CopyFrom(e);
        }

        public void SetValue(bool v) { value = v; }
        public void SetValue(int v) { value = v; }
        public void SetValue(float v) { value = v; }
        public void SetValue(float[] v) { value = v == null ? null : (float[])v.Clone(); }
        public void SetValue(Matrix v) { value = v; }
        public void SetValue(Matrix[] v) { value = v == null ? null : (Matrix[])v.Clone(); }
        public void SetValue(Texture v) { value = v; }
        public void SetValue(Vector2 v) { value = v; }
        public void SetValue(Vector2[] v) { value = v == null ? null : (Vector2[])v.Clone(); }
        public void SetValue(Vector3 v) { value = v; }
        public void SetValue(Vector3[] v) { value = v == null ? null : (Vector3[])v.Clone(); }
        public void SetValue(Vector4 v) { value = v; }
        public void SetValue(Vector4[] v) { value = v == null ? null : (Vector4[])v.Clone(); }
        public void SetValue(string v) { value = v; }

        /// <summary>
        /// A value never set, or set as another type, reads as the type's default. In XNA the value
        /// is read from the effect itself.
        /// </summary>
        T Get<T>() { return value is T ? (T)value : default(T); }
        public bool GetValueBoolean() { return Get<bool>(); }
        public int GetValueInt32() { return Get<int>(); }
        public float GetValueSingle() { return Get<float>(); }
        public Matrix GetValueMatrix() { return Get<Matrix>(); }
        public Vector2 GetValueVector2() { return Get<Vector2>(); }
        public Vector3 GetValueVector3() { return Get<Vector3>(); }
        public Vector4 GetValueVector4() { return Get<Vector4>(); }
        public Texture2D GetValueTexture2D() { return value as Texture2D; }
        public TextureCube GetValueTextureCube() { return value as TextureCube; }
        public string GetValueString() { return value as string; }
    }

    // Base of the effect collections: indexed by name or by position; an item not yet present is created (by
    // position: the list grows up to it), so any parameter, pass or technique name the game asks for exists.
    public abstract class OnDemandCollection<T> : IEnumerable<T> where T : class
    {
        readonly List<T> list = new List<T>();
        protected abstract T Create(string name);
        protected abstract string NameOf(T item);
        protected virtual string DefaultName(int index) { return index.ToString(); }

        public int Count { get { lock (list) return list.Count; } }
        public T this[string name]
        {
            get
            {
                lock (list)
                {
                    foreach (T p in list) if (NameOf(p) == name) return p;
                    T n = Create(name);
                    list.Add(n);
                    return n;
                }
            }
        }
        public T this[int index]
        {
            get
            {
                if (index < 0) throw new ArgumentOutOfRangeException("index");
                lock (list)
                {
                    while (list.Count <= index) list.Add(Create(DefaultName(list.Count)));
                    return list[index];
                }
            }
        }
        public IEnumerator<T> GetEnumerator() { lock (list) return new List<T>(list).GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class EffectParameterCollection : OnDemandCollection<EffectParameter>
    {
        protected override EffectParameter Create(string name) { return new EffectParameter(name); }
        protected override string NameOf(EffectParameter item) { return item.Name; }
    }

    public class EffectPass
    {
        internal EffectPass(string name) { Name = name; }
        public string Name { get; private set; }
        public void Begin() { }
        public void End() { }
    }

    // Starts with one pass.
    public class EffectPassCollection : OnDemandCollection<EffectPass>
    {
        internal EffectPassCollection() { EffectPass first = this[0]; }
        protected override EffectPass Create(string name) { return new EffectPass(name); }
        protected override string NameOf(EffectPass item) { return item.Name; }
        protected override string DefaultName(int index) { return "P" + index; }
    }

    public class EffectTechnique
    {
        internal EffectTechnique(string name) { Name = name; Passes = new EffectPassCollection(); }
        public string Name { get; private set; }
        public EffectPassCollection Passes { get; private set; }
    }

    // The first technique is the effect's default one.
    public class EffectTechniqueCollection : OnDemandCollection<EffectTechnique>
    {
        protected override EffectTechnique Create(string name) { return new EffectTechnique(name); }
        protected override string NameOf(EffectTechnique item) { return item.Name; }
        protected override string DefaultName(int index) { return index == 0 ? "Default" : "Technique" + index; }
    }
}
