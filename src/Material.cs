using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XNAnimation.Effects;

namespace Creed_Arena
{
    /// <summary>
    /// One mesh part's material, kept apart from the shared effect. A struct: the copy a caller
    /// keeps as the last material can be changed (Actor's hit flash) without touching the stored
    /// one, and the next SetParams sees the difference and restores it.
    /// </summary>
    public struct Material
    {
        public Vector3 DiffuseColor, EmissiveColor, SpecularColor;
        public float SpecularPower;
        public Texture2D DiffuseMap, NormalMap, SpecularMap;

        public void StoreParams(SkinnedModelBasicEffect e)
        {
            DiffuseColor = e.Material.DiffuseColor;
            EmissiveColor = e.Material.EmissiveColor;
            SpecularColor = e.Material.SpecularColor;
            SpecularPower = e.Material.SpecularPower;
            DiffuseMap = e.DiffuseMapEnabled ? e.DiffuseMap : null;
            NormalMap = e.NormalMapEnabled ? e.NormalMap : null;
            SpecularMap = e.SpecularMapEnabled ? e.SpecularMap : null;
        }

        public void SetParams(SkinnedModelBasicEffect e, ref Material lastMat)
        {
            SetParams(e, ref lastMat, false);
        }

        // Applies what differs from lastMat (everything if force) and commits; callers then
        // make this the last material.
        public void SetParams(SkinnedModelBasicEffect e, ref Material lastMat, bool force)
        {
            if (force || DiffuseColor != lastMat.DiffuseColor) e.Material.DiffuseColor = DiffuseColor;
            if (force || EmissiveColor != lastMat.EmissiveColor) e.Material.EmissiveColor = EmissiveColor;
            if (force || SpecularColor != lastMat.SpecularColor) e.Material.SpecularColor = SpecularColor;
            if (force || SpecularPower != lastMat.SpecularPower) e.Material.SpecularPower = SpecularPower;
            if (force || DiffuseMap != lastMat.DiffuseMap)
            {
                e.DiffuseMap = DiffuseMap;
                e.DiffuseMapEnabled = DiffuseMap != null;
            }
            if (force || NormalMap != lastMat.NormalMap)
            {
                e.NormalMap = NormalMap;
                e.NormalMapEnabled = NormalMap != null;
            }
            if (force || SpecularMap != lastMat.SpecularMap) e.SpecularMap = SpecularMap;
            // Actor's hit flash turns the specular map off without recording it.
            e.SpecularMapEnabled = SpecularMap != null;
            e.CommitChanges();
        }
    }
}
