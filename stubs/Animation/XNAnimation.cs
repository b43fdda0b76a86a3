// Stand-in for the XNAnimation library (XNAnimation, .Controllers, .Effects), written from the game's call sites: a fixed placeholder skeleton in its bind pose, clips of one fixed length, and an effect that keeps what is set on it.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XNAnimation.Controllers;

namespace XNAnimation
{
    public class SkinnedModel
    {
        // The placeholder skeleton: names and bind-pose positions (model units; the model faces +Z).
        static readonly string[] BoneNames = { "bn_Root", "bn_Pelvis", "bn_Chest", "bn_Head", "bn_r_Wrist", "bn_l_Wrist", "bn_r_Foot", "bn_l_Foot" };
        static readonly int[] BoneParents = { -1, 0, 1, 2, 2, 2, 1, 1 };
        static readonly Vector3[] BonePositions =
        {
            Vector3.Zero, new Vector3(0, 0.9f, 0), new Vector3(0, 1.3f, 0), new Vector3(0, 1.6f, 0),
            new Vector3(-0.35f, 1.0f, 0.25f), new Vector3(0.35f, 1.0f, 0.25f), new Vector3(-0.15f, 0, 0), new Vector3(0.15f, 0, 0),
        };

        /// <summary>
        /// The skeleton is built from the fixed tables above, and model is only stored. This
        /// differs from XNAnimation, whose SkinnedModel takes its skeleton and clips from the
        /// processed content.
        /// </summary>
        internal SkinnedModel(Model model)
        {
            Model = model;
            var bones = new List<SkinnedModelBone>();
            for (int i = 0; i < BoneNames.Length; i++)
                bones.Add(new SkinnedModelBone((ushort)i, BoneNames[i], BoneParents[i] < 0 ? null : bones[BoneParents[i]],
                    Matrix.CreateTranslation(-BonePositions[i])));
            SkeletonBones = new SkinnedModelBoneCollection(bones);
            AnimationClips = new AnimationClipDictionary();
        }

        public Model Model { get; private set; }
        public SkinnedModelBoneCollection SkeletonBones { get; private set; }
        public AnimationClipDictionary AnimationClips { get; private set; }
    }

    public class SkinnedModelBone
    {
        internal SkinnedModelBone(ushort index, string name, SkinnedModelBone parent, Matrix inverseBindPoseTransform)
        {
            Index = index; Name = name; Parent = parent; InverseBindPoseTransform = inverseBindPoseTransform;
        }
        public ushort Index { get; private set; }
        public string Name { get; private set; }
        public SkinnedModelBone Parent { get; private set; }
        public Matrix InverseBindPoseTransform { get; private set; }
    }

    public class SkinnedModelBoneCollection : ReadOnlyCollection<SkinnedModelBone>
    {
        internal SkinnedModelBoneCollection(IList<SkinnedModelBone> bones) : base(bones) { }
        public SkinnedModelBone this[string name]
        {
            get { foreach (SkinnedModelBone b in Items) if (b.Name == name) return b; return null; }
        }
    }

    public class AnimationClip
    {
        // Length of every placeholder clip.
        public static readonly TimeSpan PlaceholderDuration = TimeSpan.FromSeconds(1);
        internal AnimationClip(string name, TimeSpan duration) { Name = name; Duration = duration; }
        public string Name { get; private set; }
        public TimeSpan Duration { get; private set; }
    }

    // Any clip name asked for exists: a missing one is added (at the end of Values) with PlaceholderDuration.
    public class AnimationClipDictionary
    {
        readonly List<AnimationClip> clips = new List<AnimationClip>();
        readonly Dictionary<string, AnimationClip> byName = new Dictionary<string, AnimationClip>();

        public AnimationClip this[string name]
        {
            get
            {
                lock (clips)
                {
                    AnimationClip c;
                    if (!byName.TryGetValue(name, out c))
                    {
                        c = new AnimationClip(name, AnimationClip.PlaceholderDuration);
                        byName[name] = c;
                        clips.Add(c);
                    }
                    return c;
                }
            }
        }
        public ReadOnlyCollection<AnimationClip> Values { get { lock (clips) return new List<AnimationClip>(clips).AsReadOnly(); } }
        public ICollection<string> Keys { get { lock (clips) return new List<string>(byName.Keys).AsReadOnly(); } }
        public int Count { get { lock (clips) return clips.Count; } }
        public int IndexOf(AnimationClip clip) { lock (clips) return clips.IndexOf(clip); }
        public bool ContainsKey(string name) { lock (clips) return byName.ContainsKey(name); }
    }
}

namespace XNAnimation.Controllers
{
    public enum PlaybackMode { Forward, Backward }
    public enum InterpolationMode { None, Linear, Cubic, Spherical }

    // Time runs over the clip's Duration; the pose stays the bind pose, so every skinned bone transform is the
    // parent transform given to Update.
    public class AnimationController
    {
        TimeSpan crossFadeTime, crossFadeElapsed, crossFadeClipTime;

        public AnimationController(SkinnedModelBoneCollection skeleton)
        {
            Skeleton = skeleton;
            SkinnedBoneTransforms = new Matrix[skeleton.Count];
            for (int i = 0; i < SkinnedBoneTransforms.Length; i++) SkinnedBoneTransforms[i] = Matrix.Identity;
            Speed = 1;
            LoopEnabled = true;
            PlaybackMode = PlaybackMode.Forward;
        }

        public SkinnedModelBoneCollection Skeleton { get; private set; }
        public AnimationClip AnimationClip { get; private set; }
        public AnimationClip CrossFadeAnimationClip { get; private set; }
        public bool IsCrossFading { get { return CrossFadeAnimationClip != null; } }
        public TimeSpan Time { get; set; }
        public float Speed { get; set; }
        public bool LoopEnabled { get; set; }
        public PlaybackMode PlaybackMode { get; set; }
        public InterpolationMode TranslationInterpolation { get; set; }
        public InterpolationMode OrientationInterpolation { get; set; }
        public InterpolationMode ScaleInterpolation { get; set; }
        public bool HasFinished { get; private set; }
        public bool IsPlaying { get { return AnimationClip != null && !HasFinished; } }
        public Matrix[] SkinnedBoneTransforms { get; private set; }

        public void StartClip(AnimationClip clip)
        {
            AnimationClip = clip;
            CrossFadeAnimationClip = null;
            Time = TimeSpan.Zero;
            HasFinished = false;
        }

        public void PlayClip(AnimationClip clip) { StartClip(clip); }

        // The new clip starts at time 0 and becomes AnimationClip once fadeTime has passed.
        public void CrossFade(AnimationClip clip, TimeSpan fadeTime)
        {
            if (AnimationClip == null) { StartClip(clip); return; }
            CrossFadeAnimationClip = clip;
            crossFadeTime = fadeTime;
            crossFadeElapsed = crossFadeClipTime = TimeSpan.Zero;
            HasFinished = false;
        }

        public void Update(TimeSpan elapsedTime, Matrix parent)
        {
            TimeSpan step = TimeSpan.FromTicks((long)(elapsedTime.Ticks * (double)Speed));
            bool finished;
            if (AnimationClip != null)
            {
                Time = Advance(Time, step, AnimationClip, out finished);
                if (CrossFadeAnimationClip == null) HasFinished |= finished;
            }
            if (CrossFadeAnimationClip != null)
            {
                crossFadeClipTime = Advance(crossFadeClipTime, step, CrossFadeAnimationClip, out finished);
                crossFadeElapsed += elapsedTime;
                if (crossFadeElapsed >= crossFadeTime)
                {
                    AnimationClip = CrossFadeAnimationClip;
                    CrossFadeAnimationClip = null;
                    Time = crossFadeClipTime;
                    HasFinished = finished;
                }
            }
            for (int i = 0; i < SkinnedBoneTransforms.Length; i++) SkinnedBoneTransforms[i] = parent;
        }

        // Moves time by step in the playback direction, looping or stopping (finished) at the clip's ends.
        TimeSpan Advance(TimeSpan time, TimeSpan step, AnimationClip clip, out bool finished)
        {
            long d = Math.Max(1, clip.Duration.Ticks);
            long t = PlaybackMode == PlaybackMode.Forward ? time.Ticks + step.Ticks : time.Ticks - step.Ticks;
            finished = false;
            if (t >= 0 && t < d) return TimeSpan.FromTicks(t);
            if (LoopEnabled) return TimeSpan.FromTicks(((t % d) + d) % d);
            finished = true;
            return TimeSpan.FromTicks(t < 0 ? 0 : d);
        }
    }
}

namespace XNAnimation.Effects
{
    public class Material
    {
        public Material() { DiffuseColor = Vector3.One; SpecularColor = Vector3.One; SpecularPower = 16; }
        public Vector3 EmissiveColor { get; set; }
        public Vector3 DiffuseColor { get; set; }
        public Vector3 SpecularColor { get; set; }
        public float SpecularPower { get; set; }
    }

    public class PointLight
    {
        public Vector3 Position { get; set; }
        public Vector3 Color { get; set; }
    }

    public class PointLightCollection : ReadOnlyCollection<PointLight>
    {
        // Number of point lights of every SkinnedModelBasicEffect.
        public const int LightCount = 8;
        internal PointLightCollection() : base(new List<PointLight>())
        {
            for (int i = 0; i < LightCount; i++) Items.Add(new PointLight());
        }
    }

    // Keeps everything set on it; draws nothing.
    public class SkinnedModelBasicEffect : Effect
    {
        public SkinnedModelBasicEffect(GraphicsDevice graphicsDevice, Effect effect) : base(graphicsDevice, effect)
        {
            Material = new Material();
            PointLights = new PointLightCollection();
            World = View = Projection = ViewProjection = ViewInverse = DirectionalViewProjection = DirectionalBakeViewProjection = Matrix.Identity;
            Exposure = 1;
        }

        public Matrix World { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }
        public Matrix ViewProjection { get; set; }
        public Matrix ViewInverse { get; set; }
        public Matrix[] Bones { get; set; }
        public Material Material { get; private set; }
        public PointLightCollection PointLights { get; private set; }
        public bool LightEnabled { get; set; }
        public Vector3 AmbientLightColor { get; set; }
        public Vector3 DirectionalLightColor { get; set; }
        public Vector3 DirectionalLightDirection { get; set; }
        public Matrix DirectionalViewProjection { get; set; }
        public Matrix DirectionalBakeViewProjection { get; set; }
        public Texture2D DirectionalShadowMap { get; set; }
        public Texture2D DirectionalBakeShadowMap { get; set; }
        public float Exposure { get; set; }
        public Texture2D DiffuseMap { get; set; }
        public bool DiffuseMapEnabled { get; set; }
        public Texture2D NormalMap { get; set; }
        public bool NormalMapEnabled { get; set; }
        public Texture2D SpecularMap { get; set; }
        public bool SpecularMapEnabled { get; set; }
    }
}
