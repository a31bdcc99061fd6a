/*
 * Keeps per-renderer shader state in a MaterialInfo and turns it into a Unity material that
 * holders with equal state share. That state covers HSB and alpha offsets, tint, hue ranges,
 * blending, stencil, tiling and darkening. Setters only record values, push them down to the
 * target's non-tech parts and its particles, and raise flags; nothing reaches the material until
 * updateShader runs. updateShader first updates flagged children and particles, then merges own,
 * parent and effect colours and either reuses a cached material or builds one. A static cache
 * shared by every holder counts references so that the last user frees the material, and
 * freeMaterial releases this holder's reference.
 */
using System;
using System.Collections.Generic;
using Application;
using App.Trees;
using Behaviours;
using Callbacks;
using Game;
using Gameplay;
using ni.game.based;
using ni.utils.material;
using ni.utils.math;
using UnityEngine;
using UnityEngine.Rendering;

namespace ni.animation
{
    /// <summary>
    /// Implements IAlphable through setAlpha and getAlpha, which send alpha either to the tint
    /// colour or to the HSBA w component depending on the shader.
    /// </summary>
    public class RendererHolder : IAlphable
    {
        /// <summary>
        /// Length of the active hue range arrays sent to the shader as _Ranges and _RangesColors;
        /// every such array in this file is allocated with this length.
        /// </summary>
        private const int MaxHueChangeCount = 14;

        /// <summary>
        /// Shared by all instances. processMaterial and processComplexTintMaterial pass each new
        /// entry as both arguments when registering it, and they use the entry returned for this
        /// holder's MaterialInfo as the candidate to share. _sysFreeMaterial calls the map with the
        /// entry once its usage counter reaches zero.
        /// </summary>
        private static readonly KeyValueMap<MaterialInfo, MaterialInfo> cachedMaterials = new KeyValueMap<MaterialInfo, MaterialInfo>();

        /// <summary>
        /// Zero hue, saturation and brightness offsets with alpha 1. mergeHSBA with this as its
        /// second argument returns the first unchanged, which is why calculateHSBA skips merging
        /// when the parent or effect value equals it.
        /// </summary>
        public static readonly Vector4 DefaultHSBA = new Vector4(0.0f, 0.0f, 0.0f, 1.0f);
        /// <summary>
        /// White with T = 0; after the premultiply in updateShader this becomes (0, 0, 0, 1) in
        /// _Tint, and calculateRGBT treats it as no effect tint.
        /// </summary>
        public static readonly Vector4 DefaultRGBT = new Vector4(1.0f, 1.0f, 1.0f, 0.0f);

        /// <summary>
        /// This holder's own offsets; calculateHSBA merges the parent and effect values on top of
        /// it.
        /// </summary>
        private Vector4 myHSBA = DefaultHSBA;
        /// <summary>
        /// Received from the owning holder through setParentHSBA.
        /// </summary>
        private Vector4 myParentHSBA = DefaultHSBA;
        /// <summary>
        /// Set through setEffectHSBA and merged last.
        /// </summary>
        private Vector4 myEffectHSBA = DefaultHSBA;

        /// <summary>
        /// Own tint, used only when neither an effect tint nor a parent tint applies (see
        /// calculateRGBT).
        /// </summary>
        private Vector4 myRGBT = DefaultRGBT;
        private Vector4 myParentRGBT = DefaultRGBT;
        private Vector4 myEffectRGBT = DefaultRGBT;

        /// <summary>
        /// Full list including inactive entries; only active ones are copied into the MaterialInfo
        /// arrays.
        /// </summary>
        private List<HueChange> myHueChangeList;
        /// <summary>
        /// Name given to allocMaterial and passed to MaterialUtils when a new material is created.
        /// </summary>
        private string myMaterialName;

        /// <summary>
        /// Divisors for the transform scale when updateShader computes tile counts; 1 means one
        /// tile per unit of scale.
        /// </summary>
        private float myTilingScaleX = 1.0f;
        private float myTilingScaleY = 1.0f;

        /// <summary>
        /// Source of the parts and entity that the setters cascade to, and of the scale used for
        /// tiling.
        /// </summary>
        private readonly TransformComponent myTDC;
        private readonly Renderer myRenderer;
        /// <summary>
        /// Working copy of this holder's state; processMaterial compares it against the cache and
        /// links it to the shared entry through _sys_cached.
        /// </summary>
        private readonly MaterialInfo myMaterialInfo = allocMaterialInfo();
        /// <summary>
        /// Only stored and returned by useAlphaWithCollider here.
        /// </summary>
        private bool myUseAlphaWithCollider;
        /// <summary>
        /// Last value applied by setDarken, so repeated calls with the same value do nothing.
        /// </summary>
        private bool myIsDarken;
        /// <summary>
        /// Consulted by setDarken and by the parent and effect setters; when it returns false those
        /// calls leave all state untouched and do not cascade.
        /// </summary>
        private readonly BoolDelegate myNeedProcessDelegate;
        /// <summary>
        /// Set when a setter pushed a value to a part's holder; updateShader then updates those
        /// holders and clears it.
        /// </summary>
        private bool myNeedUpdateChildren;
        /// <summary>
        /// Same as myNeedUpdateChildren, but for particle holders.
        /// </summary>
        private bool myNeedUpdateParticles;

        /// <summary>
        /// Returns a fresh info with reset() defaults, so _sys_cached is null and the usage counter
        /// is 0.
        /// </summary>
        private static MaterialInfo allocMaterialInfo()
        {
            MaterialInfo materialInfo = new MaterialInfo();
            materialInfo.reset();
            return materialInfo;
        }

        private static void freeMaterialInfo(MaterialInfo mi)
        {
        }

        /// <summary>
        /// Static, so it acts on the cache shared by every holder, together with the MaterialUtils
        /// cache.
        /// </summary>
        public static void clearCache()
        {
            cachedMaterials.A();
            MaterialUtils.clearCache();
        }

        /// <summary>
        /// renderer must be non-null for updateShader, and tdc must have a Target whose parts and
        /// entity are reachable, since every cascading setter dereferences them.
        /// </summary>
        public RendererHolder(Renderer renderer, TransformComponent tdc, BoolDelegate needProcessDelegate)
        {
            myRenderer = renderer;
            myTDC = tdc;
            myNeedProcessDelegate = needProcessDelegate;
        }

        /// <summary>
        /// Null until updateShader has built or picked up a cached material for a managed shader.
        /// </summary>
        public Material Material => myMaterialInfo.myMaterial;

        public bool IsDarken => myIsDarken;

        public bool useAlphaWithCollider
        {
            get => myUseAlphaWithCollider;
            set => myUseAlphaWithCollider = value;
        }

        /// <summary>
        /// The setter pattern shared by the stencil, outline and blend-mode properties below. It
        /// stores the value in MaterialInfo, gives the same value to each part holder whose part
        /// type is not a tech type and to each particle holder, and flags them for updateShader.
        /// Children then recurse into their own parts.
        /// </summary>
        public bool IsBlending
        {
            get => myMaterialInfo.myIsBlending;
            set
            {
                myMaterialInfo.myIsBlending = value;
                // Parts are fetched on every set. Parts without a holder, or of a tech part type,
                // are skipped and do not raise the flag.
                var parts = myTDC.Target().getParts();
                for (var i = 0; i < parts.Count; i++)
                {
                    var bo = parts[i].mySequencePart;
                    var childRenderHolder = bo.rendererHolder;
                    if (childRenderHolder != null && !BaseObject.isTechPartType(bo.PartType))
                    {
                        childRenderHolder.IsBlending = value;
                        myNeedUpdateChildren = true;
                    }
                }

                // Particle holders come from the ParticlesCache returned here; when it is null
                // only the parts are updated.
                var particlesRootObject = myTDC.Target().getEntity().a<ParticlesCache>(ParticlesCache.ParticlesCacheTypeId);
                if (particlesRootObject != null)
                {
                    var pl = particlesRootObject.GetParticles();
                    for (var i = 0; i < pl.A(); i++)
                    {
                        var particlesObject = pl.b(i);
                        if (particlesObject.rendererHolder != null)
                        {
                            particlesObject.rendererHolder.IsBlending = value;
                            myNeedUpdateParticles = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Written to the material with SetInt in setupShaderData and compared in Equals, so a new
        /// value usually selects another cached material.
        /// </summary>
        public int StencilMask
        {
            get => myMaterialInfo._StencilMask;
            set
            {
                myMaterialInfo._StencilMask = value;
                var parts = myTDC.Target().getParts();
                for (var i = 0; i < parts.Count; i++)
                {
                    var bo = parts[i].mySequencePart;
                    var childRenderHolder = bo.rendererHolder;
                    if (childRenderHolder != null && !BaseObject.isTechPartType(bo.PartType))
                    {
                        childRenderHolder.StencilMask = value;
                        myNeedUpdateChildren = true;
                    }
                }

                var particlesRootObject = myTDC.Target().getEntity().a<ParticlesCache>(ParticlesCache.ParticlesCacheTypeId);
                if (particlesRootObject != null)
                {
                    var pl = particlesRootObject.GetParticles();
                    for (var i = 0; i < pl.A(); i++)
                    {
                        var particlesObject = pl.b(i);
                        if (particlesObject.rendererHolder != null)
                        {
                            particlesObject.rendererHolder.StencilMask = value;
                            myNeedUpdateParticles = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Defaults to CompareFunction.Always through reset; it is sent to the shader as a float,
        /// unlike the mask.
        /// </summary>
        public int StencilComp
        {
            get => myMaterialInfo._StencilComp;
            set
            {
                myMaterialInfo._StencilComp = value;
                var parts = myTDC.Target().getParts();
                for (var i = 0; i < parts.Count; i++)
                {
                    var bo = parts[i].mySequencePart;
                    var childRenderHolder = bo.rendererHolder;
                    if (childRenderHolder != null && !BaseObject.isTechPartType(bo.PartType))
                    {
                        childRenderHolder.StencilComp = value;
                        myNeedUpdateChildren = true;
                    }
                }

                var particlesRootObject = myTDC.Target().getEntity().a<ParticlesCache>(ParticlesCache.ParticlesCacheTypeId);
                if (particlesRootObject != null)
                {
                    var pl = particlesRootObject.GetParticles();
                    for (var i = 0; i < pl.A(); i++)
                    {
                        var particlesObject = pl.b(i);
                        if (particlesObject.rendererHolder != null)
                        {
                            particlesObject.rendererHolder.StencilComp = value;
                            myNeedUpdateParticles = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does not cascade to parts or particles and raises no update flag.
        /// </summary>
        public bool useFOW
        {
            get => myMaterialInfo._USE_FOW;
            set => myMaterialInfo._USE_FOW = value;
        }

        public bool debugFOW
        {
            get => myMaterialInfo._DEBUG_FOW;
            set => myMaterialInfo._DEBUG_FOW = value;
        }

        /// <summary>
        /// Cascades like IsBlending and is sent as 0 or 1 to _Outline.
        /// </summary>
        public bool isOutline
        {
            get => myMaterialInfo._Outline;
            set
            {
                myMaterialInfo._Outline = value;
                var parts = myTDC.Target().getParts();
                for (var i = 0; i < parts.Count; i++)
                {
                    var bo = parts[i].mySequencePart;
                    var childRenderHolder = bo.rendererHolder;
                    if (childRenderHolder != null && !BaseObject.isTechPartType(bo.PartType))
                    {
                        childRenderHolder.isOutline = value;
                        myNeedUpdateChildren = true;
                    }
                }

                var particlesRootObject = myTDC.Target().getEntity().a<ParticlesCache>(ParticlesCache.ParticlesCacheTypeId);
                if (particlesRootObject != null)
                {
                    var pl = particlesRootObject.GetParticles();
                    for (var i = 0; i < pl.A(); i++)
                    {
                        var particlesObject = pl.b(i);
                        if (particlesObject.rendererHolder != null)
                        {
                            particlesObject.rendererHolder.isOutline = value;
                            myNeedUpdateParticles = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reaches the shader, and matters to Equals, only while IsBlending is true; otherwise
        /// setupShaderData uses SrcAlpha.
        /// </summary>
        public int SrcMode
        {
            get => myMaterialInfo.mySrcMode;
            set
            {
                myMaterialInfo.mySrcMode = value;
                var parts = myTDC.Target().getParts();
                for (var i = 0; i < parts.Count; i++)
                {
                    var bo = parts[i].mySequencePart;
                    var childRenderHolder = bo.rendererHolder;
                    if (childRenderHolder != null && !BaseObject.isTechPartType(bo.PartType))
                    {
                        childRenderHolder.SrcMode = value;
                        myNeedUpdateChildren = true;
                    }
                }

                var particlesRootObject = myTDC.Target().getEntity().a<ParticlesCache>(ParticlesCache.ParticlesCacheTypeId);
                if (particlesRootObject != null)
                {
                    var pl = particlesRootObject.GetParticles();
                    for (var i = 0; i < pl.A(); i++)
                    {
                        var particlesObject = pl.b(i);
                        if (particlesObject.rendererHolder != null)
                        {
                            particlesObject.rendererHolder.SrcMode = value;
                            myNeedUpdateParticles = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Defaults to BlendMode.One; with IsBlending false, setupShaderData uses OneMinusSrcAlpha
        /// instead.
        /// </summary>
        public int DstMode
        {
            get => myMaterialInfo.myDstMode;
            set
            {
                myMaterialInfo.myDstMode = value;
                var parts = myTDC.Target().getParts();
                for (var i = 0; i < parts.Count; i++)
                {
                    var bo = parts[i].mySequencePart;
                    var childRenderHolder = bo.rendererHolder;
                    if (childRenderHolder != null && !BaseObject.isTechPartType(bo.PartType))
                    {
                        childRenderHolder.DstMode = value;
                        myNeedUpdateChildren = true;
                    }
                }

                var particlesRootObject = myTDC.Target().getEntity().a<ParticlesCache>(ParticlesCache.ParticlesCacheTypeId);
                if (particlesRootObject != null)
                {
                    var pl = particlesRootObject.GetParticles();
                    for (var i = 0; i < pl.A(); i++)
                    {
                        var particlesObject = pl.b(i);
                        if (particlesObject.rendererHolder != null)
                        {
                            particlesObject.rendererHolder.DstMode = value;
                            myNeedUpdateParticles = true;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Swaps the X and Y tile counts computed in updateShader; it is not cascaded.
        /// </summary>
        public bool IsRotated
        {
            get => myMaterialInfo.myIsRotated;
            set => myMaterialInfo.myIsRotated = value;
        }
        
        /// <summary>
        /// For the complex tint shader, alpha lives in the tint colour, which is only stored. For
        /// every other shader it is the w of the own HSBA, and setHSBA cascades it. Example: HSBA
        /// (0.1, 0, 0, 1) with value 0.5 becomes (0.1, 0, 0, 0.5).
        /// </summary>
        public void setAlpha(float value)
        {
            if (myMaterialInfo.myShader == MaterialUtils.shaderComplexTint)
            {
                Color newColor = getColor();
                newColor.a = value;
                setColor(newColor);
            }
            else
            {
                Vector4 hsba = getHSBA();
                setHSBA(new Vector4(hsba.x, hsba.y, hsba.z, value));
            }
        }

        /// <summary>
        /// Reads the same place setAlpha writes. It returns the own alpha only; parent and effect
        /// alpha are not included.
        /// </summary>
        public float getAlpha()
        {
            if (myMaterialInfo.myShader == MaterialUtils.shaderComplexTint)
            {
                return getColor().a;
            }

            return getHSBA().w;
        }

        public Vector4 getHSBA()
        {
            return myHSBA;
        }

        /// <summary>
        /// Returns early when the configuration disallows darkening, when the delegate says no, or
        /// when the state already matches. Turning darkening on records a time window from now to
        /// now plus 1 second, or plus 0.01 seconds in forcedMode; turning it off zeroes the window.
        /// Example: at 10 s since level load, darken gives begin 10 and end 11.
        /// </summary>
        public void setDarken(bool darken, bool forcedMode = false)
        {
            if (!Configuration.GetAllowDarken())
                return;

            if (!myNeedProcessDelegate())
                return;

            // Children and particles are told only when this holder's own state flips, and each of
            // them then checks its own flag.
            if (darken != myIsDarken)
            {
                myIsDarken = darken;

                if (darken)
                {
                    myMaterialInfo._Darken = 1;
                    myMaterialInfo._DarkenBeginTime = Time.timeSinceLevelLoad;
                    myMaterialInfo._DarkenEndTime = Time.timeSinceLevelLoad + (forcedMode ? 0.01f : 1f);
                }
                else
                {
                    myMaterialInfo._Darken = 0f;

                    myMaterialInfo._DarkenBeginTime = 0f;
                    myMaterialInfo._DarkenEndTime = 0f;
                }

                var parts = myTDC.Target().getParts();
                for (var i = 0; i < parts.Count; i++)
                {
                    var bo = parts[i].mySequencePart;
                    var childRenderHolder = bo.rendererHolder;
                    if (childRenderHolder != null && !BaseObject.isTechPartType(bo.PartType))
                    {
                        childRenderHolder.setDarken(darken, forcedMode);
                        myNeedUpdateChildren = true;
                    }
                }

                var particlesRootObject = myTDC.Target().getEntity().a<ParticlesCache>(ParticlesCache.ParticlesCacheTypeId);
                if (particlesRootObject != null)
                {
                    var pl = particlesRootObject.GetParticles();
                    for (var i = 0; i < pl.A(); i++)
                    {
                        var particlesObject = pl.b(i);
                        if (particlesObject.rendererHolder != null)
                        {
                            particlesObject.rendererHolder.setDarken(darken, forcedMode);
                            myNeedUpdateParticles = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unlike setParentHSBA, this is not gated by the delegate. Parts receive the value as
        /// their parent HSBA, but particle holders receive it as their own HSBA.
        /// </summary>
        public void setHSBA(Vector4 hsba)
        {
            myHSBA = hsba;

            var parts = myTDC.Target().getParts();
            for (var i = 0; i < parts.Count; i++)
            {
                var bo = parts[i].mySequencePart;
                var childRenderHolder = bo.rendererHolder;
                if (childRenderHolder != null && !BaseObject.isTechPartType(bo.PartType))
                {
                    childRenderHolder.setParentHSBA(hsba);
                    myNeedUpdateChildren = true;
                }
            }

            var particlesRootObject = myTDC.Target().getEntity().a<ParticlesCache>(ParticlesCache.ParticlesCacheTypeId);
            if (particlesRootObject != null)
            {
                var pl = particlesRootObject.GetParticles();
                for (var i = 0; i < pl.A(); i++)
                {
                    var particlesObject = pl.b(i);
                    if (particlesObject.rendererHolder != null)
                    {
                        particlesObject.rendererHolder.setHSBA(hsba);
                        myNeedUpdateParticles = true;
                    }
                }
            }
        }

        /// <summary>
        /// Replaces rather than combines: a holder keeps one parent value and forwards it unchanged
        /// to its own parts and particles as their parent value.
        /// </summary>
        public void setParentHSBA(Vector4 hsba)
        {
            if (!myNeedProcessDelegate())
            {
                return;
            }

            myParentHSBA = hsba;

            var parts = myTDC.Target().getParts();
            for (var i = 0; i < parts.Count; i++)
            {
                var bo = parts[i].mySequencePart;
                var childRenderHolder = bo.rendererHolder;
                if (childRenderHolder != null && !BaseObject.isTechPartType(bo.PartType))
                {
                    childRenderHolder.setParentHSBA(hsba);
                    myNeedUpdateChildren = true;
                }
            }

            var particlesRootObject = myTDC.Target().getEntity().a<ParticlesCache>(ParticlesCache.ParticlesCacheTypeId);
            if (particlesRootObject != null)
            {
                var pl = particlesRootObject.GetParticles();
                for (var i = 0; i < pl.A(); i++)
                {
                    var particlesObject = pl.b(i);
                    if (particlesObject.rendererHolder != null)
                    {
                        particlesObject.rendererHolder.setParentHSBA(hsba);
                        myNeedUpdateParticles = true;
                    }
                }
            }
        }

        /// <summary>
        /// The effect value is pushed to parts and particles as their effect value too, so one
        /// effect covers the whole hierarchy.
        /// </summary>
        public void setEffectHSBA(Vector4 hsba)
        {
            if (!myNeedProcessDelegate())
            {
                return;
            }

            myEffectHSBA = hsba;

            var parts = myTDC.Target().getParts();
            for (var i = 0; i < parts.Count; i++)
            {
                var bo = parts[i].mySequencePart;
                var childRenderHolder = bo.rendererHolder;
                if (childRenderHolder != null && !BaseObject.isTechPartType(bo.PartType))
                {
                    childRenderHolder.setEffectHSBA(hsba);
                    myNeedUpdateChildren = true;
                }
            }

            var particlesRootObject = myTDC.Target().getEntity().a<ParticlesCache>(ParticlesCache.ParticlesCacheTypeId);
            if (particlesRootObject != null)
            {
                var pl = particlesRootObject.GetParticles();
                for (var i = 0; i < pl.A(); i++)
                {
                    var particlesObject = pl.b(i);
                    if (particlesObject.rendererHolder != null)
                    {
                        particlesObject.rendererHolder.setEffectHSBA(hsba);
                        myNeedUpdateParticles = true;
                    }
                }
            }
        }

        /// <summary>
        /// Own tint only; calculateRGBT decides which tint is actually used.
        /// </summary>
        public Vector4 getRGBT()
        {
            return myRGBT;
        }

        /// <summary>
        /// Not gated by the delegate; both parts and particles receive the value as their parent
        /// tint.
        /// </summary>
        public void setRGBT(Vector4 rgbt)
        {
            myRGBT = rgbt;

            var parts = myTDC.Target().getParts();
            for (var i = 0; i < parts.Count; i++)
            {
                var bo = parts[i].mySequencePart;
                var childRenderHolder = bo.rendererHolder;
                if (childRenderHolder != null && !BaseObject.isTechPartType(bo.PartType))
                {
                    childRenderHolder.setParentRGBT(rgbt);
                    myNeedUpdateChildren = true;
                }
            }

            var particlesRootObject = myTDC.Target().getEntity().a<ParticlesCache>(ParticlesCache.ParticlesCacheTypeId);
            if (particlesRootObject != null)
            {
                var pl = particlesRootObject.GetParticles();
                for (var i = 0; i < pl.A(); i++)
                {
                    var particlesObject = pl.b(i);
                    if (particlesObject.rendererHolder != null)
                    {
                        particlesObject.rendererHolder.setParentRGBT(rgbt);
                        myNeedUpdateParticles = true;
                    }
                }
            }
        }

        public List<HueChange> getHueChangeList()
        {
            return myHueChangeList;
        }

        /// <summary>
        /// Compacts the active entries into the fixed arrays in list order, and inactive ones take
        /// no slot. Example: [A active, B inactive, C active] fills slots 0 and 1 with A and C and
        /// sets the count to 2. The same list instance is handed to every eligible part and
        /// particle holder.
        /// </summary>
        public void setHueChangeList(List<HueChange> hueChangesList)
        {
            myHueChangeList = hueChangesList;

            // The arrays are allocated once and reused; slots past the count keep old values, but
            // copyTo and Equals read only up to the count.
            if (myMaterialInfo.myActiveHueRangeList == null)
            {
                myMaterialInfo.myActiveHueRangeList = new Vector4[MaxHueChangeCount];
            }

            if (myMaterialInfo.myActiveHueRangeColorsList == null)
            {
                myMaterialInfo.myActiveHueRangeColorsList = new Vector4[MaxHueChangeCount];
            }


            // With a null list, the active arrays and the count keep their earlier values.
            if (myHueChangeList != null)
            {
                int count = 0;
                for (int i = 0; i < myHueChangeList.Count; i++)
                {
                    if (myHueChangeList[i].myIsActive)
                    {
                        myMaterialInfo.myActiveHueRangeList[count] = myHueChangeList[i].myHueRange;
                        myMaterialInfo.myActiveHueRangeColorsList[count] = myHueChangeList[i].myHueRangeColors;
                        count++;
                    }
                }

                myMaterialInfo.myActiveHueRangeCount = count;
            }

            var parts = myTDC.Target().getParts();
            for (var i = 0; i < parts.Count; i++)
            {
                var bo = parts[i].mySequencePart;
                var childRenderHolder = bo.rendererHolder;
                if (childRenderHolder != null && !BaseObject.isTechPartType(bo.PartType))
                {
                    childRenderHolder.setHueChangeList(hueChangesList);
                    myNeedUpdateChildren = true;
                }
            }

            var particlesRootObject = myTDC.Target().getEntity().a<ParticlesCache>(ParticlesCache.ParticlesCacheTypeId);
            if (particlesRootObject != null)
            {
                var pl = particlesRootObject.GetParticles();
                for (var i = 0; i < pl.A(); i++)
                {
                    var particlesObject = pl.b(i);
                    if (particlesObject.rendererHolder != null)
                    {
                        particlesObject.rendererHolder.setHueChangeList(hueChangesList);
                        myNeedUpdateParticles = true;
                    }
                }
            }
        }
        
        /// <summary>
        /// Convenience overload that wraps the values in a HueChange.
        /// </summary>
        public void addHueChange(Vector4 hueRange, Vector4 hueRangeColors, bool isActive = true)
        {
            addHueChange(new HueChange(hueRange, hueRangeColors, isActive));
        }
        
        /// <summary>
        /// Appends without rebuilding: an active entry goes into the slot at the current count, so
        /// call order decides its slot, while inactive entries are only added to the list. The same
        /// HueChange is then added to every eligible part and particle holder.
        /// </summary>
        public void addHueChange(HueChange hueChange)
        {
            if (myHueChangeList == null)
            {
                myHueChangeList = new List<HueChange>();
            }
            
            myHueChangeList.Add(hueChange);
            
            if (hueChange.myIsActive)
            {
                if (myMaterialInfo.myActiveHueRangeList == null)
                {
                    myMaterialInfo.myActiveHueRangeList = new Vector4[MaxHueChangeCount];
                }

                if (myMaterialInfo.myActiveHueRangeColorsList == null)
                {
                    myMaterialInfo.myActiveHueRangeColorsList = new Vector4[MaxHueChangeCount];
                }
                
                myMaterialInfo.myActiveHueRangeList[myMaterialInfo.myActiveHueRangeCount] = hueChange.myHueRange;
                myMaterialInfo.myActiveHueRangeColorsList[myMaterialInfo.myActiveHueRangeCount] = hueChange.myHueRangeColors;

                myMaterialInfo.myActiveHueRangeCount++;
            }


            var parts = myTDC.Target().getParts();
            for (var i = 0; i < parts.Count; i++)
            {
                var bo = parts[i].mySequencePart;
                var childRenderHolder = bo.rendererHolder;
                if (childRenderHolder != null && !BaseObject.isTechPartType(bo.PartType))
                {
                    childRenderHolder.addHueChange(hueChange);
                    myNeedUpdateChildren = true;
                }
            }

            var particlesRootObject = myTDC.Target().getEntity().a<ParticlesCache>(ParticlesCache.ParticlesCacheTypeId);
            if (particlesRootObject != null)
            {
                var pl = particlesRootObject.GetParticles();
                for (var i = 0; i < pl.A(); i++)
                {
                    var particlesObject = pl.b(i);
                    if (particlesObject.rendererHolder != null)
                    {
                        particlesObject.rendererHolder.addHueChange(hueChange);
                        myNeedUpdateParticles = true;
                    }
                }
            }
        }
        
        /// <summary>
        /// Gated by the delegate; it forwards the same value to parts and particles as their parent
        /// tint.
        /// </summary>
        public void setParentRGBT(Vector4 rgbt)
        {
            if (!myNeedProcessDelegate())
            {
                return;
            }

            myParentRGBT = rgbt;

            var parts = myTDC.Target().getParts();
            for (var i = 0; i < parts.Count; i++)
            {
                var bo = parts[i].mySequencePart;
                var childRenderHolder = bo.rendererHolder;
                if (childRenderHolder != null && !BaseObject.isTechPartType(bo.PartType))
                {
                    childRenderHolder.setParentRGBT(rgbt);
                    myNeedUpdateChildren = true;
                }
            }

            var particlesRootObject = myTDC.Target().getEntity().a<ParticlesCache>(ParticlesCache.ParticlesCacheTypeId);
            if (particlesRootObject != null)
            {
                var pl = particlesRootObject.GetParticles();
                for (var i = 0; i < pl.A(); i++)
                {
                    var particlesObject = pl.b(i);
                    if (particlesObject.rendererHolder != null)
                    {
                        particlesObject.rendererHolder.setParentRGBT(rgbt);
                        myNeedUpdateParticles = true;
                    }
                }
            }
        }

        /// <summary>
        /// In calculateRGBT, the effect tint overrides both the parent and the own tint whenever it
        /// differs from DefaultRGBT.
        /// </summary>
        public void setEffectRGBT(Vector4 rgbt)
        {
            if (!myNeedProcessDelegate())
            {
                return;
            }

            myEffectRGBT = rgbt;

            var parts = myTDC.Target().getParts();
            for (var i = 0; i < parts.Count; i++)
            {
                var bo = parts[i].mySequencePart;
                var childRenderHolder = bo.rendererHolder;
                if (childRenderHolder != null && !BaseObject.isTechPartType(bo.PartType))
                {
                    childRenderHolder.setEffectRGBT(rgbt);
                    myNeedUpdateChildren = true;
                }
            }

            var particlesRootObject = myTDC.Target().getEntity().a<ParticlesCache>(ParticlesCache.ParticlesCacheTypeId);
            if (particlesRootObject != null)
            {
                var pl = particlesRootObject.GetParticles();
                for (var i = 0; i < pl.A(); i++)
                {
                    var particlesObject = pl.b(i);
                    if (particlesObject.rendererHolder != null)
                    {
                        particlesObject.rendererHolder.setEffectRGBT(rgbt);
                        myNeedUpdateParticles = true;
                    }
                }
            }
        }

        public Vector4 getEffectRGBT()
        {
            return myEffectRGBT;
        }

        public Vector4 getEffectHSBA()
        {
            return myEffectHSBA;
        }

        /// <summary>
        /// Reflects tiling() and resetTiling(); updateShader uses it to choose the tiled shader.
        /// </summary>
        public bool isTiled()
        {
            return myMaterialInfo.myIsTiled;
        }

        /// <summary>
        /// Hue offsets add. For saturation and brightness, two values with the same sign keep the
        /// one further from zero, and otherwise they add; alphas multiply. Example: (0.1, -0.2,
        /// 0.3, 0.5) with (0.2, -0.5, -0.1, 0.8) gives (0.3, -0.5, 0.2, 0.4).
        /// </summary>
        private static Vector4 mergeHSBA(Vector4 hsba, Vector4 effect)
        {
            var h = hsba.x + effect.x;
            float s;
            if (hsba.y < 0 && effect.y < 0)
            {
                s = hsba.y < effect.y ? hsba.y : effect.y;
            } else if (hsba.y > 0 && effect.y > 0)
            {
                s = hsba.y > effect.y ? hsba.y : effect.y;
            }
            else
            {
                s = hsba.y + effect.y;
            }

            float b;
            if (hsba.z < 0 && effect.z < 0)
            {
                b = hsba.z < effect.z ? hsba.z : effect.z;
            } else if (hsba.z > 0 && effect.z > 0)
            {
                b = hsba.z > effect.z ? hsba.z : effect.z;
            }
            else
            {
                b = hsba.z + effect.z;
            }

            return new Vector4(h, s, b, hsba.w * effect.w);
        }

        /// <summary>
        /// Applies own, then parent, then effect values; a default parent or effect is skipped,
        /// since merging it would change nothing.
        /// </summary>
        private Vector4 calculateHSBA()
        {
            var result = myHSBA;

            if (DefaultHSBA != myParentHSBA)
            {
                result = mergeHSBA(myHSBA, myParentHSBA);
            }

            if (myEffectHSBA != DefaultHSBA)
            {
                return mergeHSBA(result, myEffectHSBA);
            }

            return result;
        }

        /// <summary>
        /// The first match wins: a non-default effect tint, then a parent tint whose T is above
        /// NIMathUtils.Epsilon, then the own tint. Example: a parent tint (1, 0, 0, 0.5) with a
        /// default effect returns the parent, whatever the own tint is.
        /// </summary>
        private Vector4 calculateRGBT()
        {
            if (myEffectRGBT != DefaultRGBT)
            {
                return myEffectRGBT;
            }

            if (myParentRGBT.w > NIMathUtils.Epsilon)
            {
                return myParentRGBT;
            }

            return myRGBT;
        }

        /// <summary>
        /// Copies only the blend settings and the own HSBA and RGBT, not parent or effect values,
        /// stencil or hue ranges, then rebuilds the material right away.
        /// </summary>
        public void copyShaderParameters(RendererHolder anotherRendererHolder)
        {
            myMaterialInfo.myIsBlending = anotherRendererHolder.IsBlending;
            myMaterialInfo.mySrcMode = anotherRendererHolder.SrcMode;
            myMaterialInfo.myDstMode = anotherRendererHolder.DstMode;
            myHSBA = anotherRendererHolder.getHSBA();
            myRGBT = anotherRendererHolder.getRGBT();
            updateShader();
        }

        /// <summary>
        /// Follows the same caching flow as processMaterial, but for the complex tint shader; a new
        /// material receives only shader, texture and colour, not the values written by
        /// setupShaderData.
        /// </summary>
        private void processComplexTintMaterial()
        {
            var cacheMI = cachedMaterials.B(myMaterialInfo);
            var oldMaterialInfo = myMaterialInfo._sys_cached;
            if (oldMaterialInfo != null)
            {
                // If this holder is already linked to the matching entry, nothing changed since
                // the last call, and returning here avoids counting this holder twice. Equals
                // against a null candidate is false, so a missing entry always releases the old
                // one.
                if (oldMaterialInfo.Equals(cacheMI))
                {
                    // no changes
                    return;
                } 
                
                // The old link is released before the renderer gets its new material, so when this
                // holder was the last user, _sysFreeMaterial frees the material still assigned to
                // the renderer.
                _sysFreeMaterial(oldMaterialInfo);
            }
            
            if (cacheMI == null)
            {
                cacheMI = allocMaterialInfo();

                var material = MaterialUtils.allocMaterialComplexTint(myMaterialName);
                material.shader = MaterialUtils.shaderComplexTint;
                material.mainTexture = myMaterialInfo.myTexture;
                material.color = myMaterialInfo.myColor;

                myMaterialInfo.myMaterial = material;
                // copyTo also copies myMaterial, so the cached entry carries the material that
                // later holders receive.
                myMaterialInfo.copyTo(cacheMI);

                cachedMaterials.A(cacheMI, cacheMI);
            }
            else
            {
                // Reusing an entry copies its state, including its material reference, into this
                // holder's info.
                cacheMI.copyTo(myMaterialInfo);
            }

            // Each holder linked through _sys_cached adds one count, and _sysFreeMaterial removes
            // it.
            cacheMI._sys_usage_counter++;

            myMaterialInfo._sys_cached = cacheMI;
            myRenderer.sharedMaterial = myMaterialInfo.myMaterial;
        }

        /// <summary>
        /// Writes the MaterialInfo values the HSBA shaders read. Tile counts are set only when
        /// tiled, and UV bounds only for the UV particle and tiled HSBA shaders.
        /// </summary>
        private void setupShaderData(Material m)
        {
            m.shader = myMaterialInfo.myShader;
            if (myMaterialInfo.myIsTiled)
            {
                m.SetFloat("_TilesX", myMaterialInfo.myTilesX);
                m.SetFloat("_TilesY", myMaterialInfo.myTilesY);
            }

            if (myMaterialInfo.myShader == MaterialUtils.shaderUVParticles ||
                myMaterialInfo.myShader == MaterialUtils.shaderHSBAWithTiling)
            {
                m.SetFloat("_UVX0", myMaterialInfo._UVX0);
                m.SetFloat("_UVY0", myMaterialInfo._UVY0);
                m.SetFloat("_UVX1", myMaterialInfo._UVX1);
                m.SetFloat("_UVY1", myMaterialInfo._UVY1);
            }

            m.SetFloat("_Darken", myMaterialInfo._Darken);
            m.SetFloat("_DarkenBeginTime", myMaterialInfo._DarkenBeginTime);
            m.SetFloat("_DarkenEndTime", myMaterialInfo._DarkenEndTime);

            m.SetVector("_HSLAAdjust", myMaterialInfo.myHSBA);
            m.SetVector("_Tint", myMaterialInfo.myRGBT);

            if (myMaterialInfo.myActiveHueRangeList != null && myMaterialInfo.myActiveHueRangeCount != 0)
            {
                m.SetVectorArray("_Ranges", myMaterialInfo.myActiveHueRangeList);
                m.SetVectorArray("_RangesColors", myMaterialInfo.myActiveHueRangeColorsList);
                m.SetInt("_RangesLength", myMaterialInfo.myActiveHueRangeCount);
            }
            else
            {
                m.SetInt("_RangesLength", 0);
            }

            m.SetInt("_StencilMask", myMaterialInfo._StencilMask);
            m.SetFloat("_StencilComp", myMaterialInfo._StencilComp);

            m.SetInt("_USE_FOW", myMaterialInfo._USE_FOW ? 1 : 0);
            m.SetInt("_DEBUG_FOW", myMaterialInfo._DEBUG_FOW ? 1 : 0);
            m.SetInt("_Outline", myMaterialInfo._Outline ? 1 : 0);
            // Without blending, the stored modes are replaced by standard alpha blending
            // (SrcAlpha, OneMinusSrcAlpha), which matches Equals ignoring the modes in that case.
            if (myMaterialInfo.myIsBlending)
            {
                m.SetInt("MySrcMode", myMaterialInfo.mySrcMode);
                m.SetInt("MyDstMode", myMaterialInfo.myDstMode);
            }
            else
            {
                m.SetInt("MySrcMode", (int) BlendMode.SrcAlpha);
                m.SetInt("MyDstMode", (int) BlendMode.OneMinusSrcAlpha);
            }

            m.mainTexture = myMaterialInfo.myTexture;
        }

        /// <summary>
        /// Makes this holder share the cached material whose state equals its own, creating and
        /// registering one when there is none. It releases the previous cached entry when the state
        /// changed.
        /// </summary>
        private void processMaterial()
        {
            var cacheMI = cachedMaterials.B(myMaterialInfo);

            var oldMaterialInfo = myMaterialInfo._sys_cached;
            if (oldMaterialInfo != null)
            {
                if (oldMaterialInfo.Equals(cacheMI))
                {
                    // no changes
                    return;
                } 
                
                _sysFreeMaterial(oldMaterialInfo);
            }
            
            if (cacheMI == null)
            {
                cacheMI = allocMaterialInfo();

                // Shader values are written only when a material is created; a reused material
                // keeps the values written by the holder that created it.
                var material = MaterialUtils.allocMaterialHSBA(myMaterialName);

                setupShaderData(material);

                myMaterialInfo.myMaterial = material;
                myMaterialInfo.copyTo(cacheMI);

                cachedMaterials.A(cacheMI, cacheMI);
            }
            else
            {
                cacheMI.copyTo(myMaterialInfo);
            }

            cacheMI._sys_usage_counter++;
            myMaterialInfo._sys_cached = cacheMI;

            myRenderer.sharedMaterial = myMaterialInfo.myMaterial;
        }

        /// <summary>
        /// Call after changing any state. It updates flagged part and particle holders first, then
        /// handles this holder's own material. Unmanaged shaders are only assigned to the current
        /// material, the complex tint shader takes its own cache path, and the HSBA family gets
        /// tiling, merged colours and a cached material.
        /// </summary>
        public virtual void updateShader()
        {
            // A holder built without a renderer cannot be updated, so this throws a
            // StateException.
            if (myRenderer == null)
            {
                throw new StateException("Renderer == null, please notify jdoe about this exception");
            }

            if (myNeedUpdateChildren)
            {
                // Here every part holder is updated, tech part types included, unlike the setters,
                // which skip them.
                var parts = myTDC.Target().getParts();
                for (var i = 0; i < parts.Count; i++)
                {
                    var childRenderHolder = parts[i].mySequencePart.rendererHolder;
                    if (childRenderHolder != null)
                    {
                        childRenderHolder.updateShader();
                    }
                }
                myNeedUpdateChildren = false;
            }

            if (myNeedUpdateParticles)
            {
                var particlesRootObject = myTDC.Target().getEntity().a<ParticlesCache>(ParticlesCache.ParticlesCacheTypeId);
                if (particlesRootObject != null)
                {
                    var particlesObjects = particlesRootObject.GetParticles();
                    for (var i = 0; i < particlesObjects.A(); i++)
                    {
                        var particlesObject = particlesObjects.b(i);
                        if (particlesObject.rendererHolder != null)
                        {
                            particlesObject.rendererHolder.updateShader();
                        }
                    }
                }

                myNeedUpdateParticles = false;
            }

            // Shaders outside the five managed ones are set straight onto the renderer's shared
            // material, with no caching and no colour merge.
            if (myMaterialInfo.myShader != MaterialUtils.shaderHSBA &&
                myMaterialInfo.myShader != MaterialUtils.shaderHSBAWithTiling &&
                myMaterialInfo.myShader != MaterialUtils.shaderComplexTint &&
                myMaterialInfo.myShader != MaterialUtils.shaderUVParticles &&
                myMaterialInfo.myShader != MaterialUtils.shaderAdditiveSoft)
            {
                // This dereferences the current shared material, so the renderer must already have
                // one.
                myRenderer.sharedMaterial.shader = myMaterialInfo.myShader;
                return;
            }

            if (myMaterialInfo.myShader == MaterialUtils.shaderComplexTint)
            {
                processComplexTintMaterial();
                return;
            }

            // Tile counts are the absolute transform scale divided by the tiling scale. Example:
            // scale X 4 with tiling scale X 2 gives 2, and scale Y -3 with tiling scale Y 1 gives
            // 3; when rotated, tilesX is 3 and tilesY is 2, and otherwise the reverse.
            if (myMaterialInfo.myIsTiled)
            {
                // This writes to the current shared material before the cache decides which
                // material to use.
                myRenderer.sharedMaterial.shader = MaterialUtils.shaderHSBAWithTiling;
                {
                    // vertical side
                    var v = Mathf.Abs(myTDC.GetScaleX() / myTilingScaleX);

                    // horizontal side
                    var h = Mathf.Abs(myTDC.GetScaleY() / myTilingScaleY);
                    if (IsRotated)
                    {
                        myMaterialInfo.myTilesX = h;
                        myMaterialInfo.myTilesY = v;
                    }
                    else
                    {
                        myMaterialInfo.myTilesX = v;
                        myMaterialInfo.myTilesY = h;
                    }
                }
            }

            // Own, parent and effect offsets are merged here, and this merged value is what Equals
            // compares.
            myMaterialInfo.myHSBA = calculateHSBA();

            var rgbt = calculateRGBT();
            // The tint is premultiplied by its strength T, and the fourth component becomes 1 - T.
            // Example: (1, 0.5, 0, 0.25) becomes (0.25, 0.125, 0, 0.75), and the default tint
            // becomes (0, 0, 0, 1).
            myMaterialInfo.myRGBT = new Vector4(rgbt.x * rgbt.w, rgbt.y * rgbt.w, rgbt.z * rgbt.w, 1 - rgbt.w);

            // Sets the HSBA family to the variant matching the tiling flag, so a holder switched
            // by resetTiling returns to plain HSBA. The UV particle and soft additive shaders keep
            // their own shader.
            if (myMaterialInfo.myShader != MaterialUtils.shaderUVParticles &&
                myMaterialInfo.myShader != MaterialUtils.shaderAdditiveSoft &&
                myMaterialInfo.myShader != MaterialUtils.shaderAlphaBlended)
            {
                if (myMaterialInfo.myIsTiled)
                {
                    myMaterialInfo.myShader = MaterialUtils.shaderHSBAWithTiling;
                }
                else
                {
                    myMaterialInfo.myShader = MaterialUtils.shaderHSBA;
                }
            }

            // Runs after the shader choice because the shader takes part in both Equals and
            // GetHashCode.
            processMaterial();
        }

        /// <summary>
        /// Only sets the flag; tile counts are computed on the next updateShader.
        /// </summary>
        public void tiling()
        {
            myMaterialInfo.myIsTiled = true;
        }

        /// <summary>
        /// Tiling scales below 1 increase the tile count; a scale of 0.5 doubles it.
        /// </summary>
        public void tiling(float scaleX, float scaleY)
        {
            myTilingScaleX = scaleX;
            myTilingScaleY = scaleY;
            tiling();
        }

        /// <summary>
        /// Also restores both scales to 1, and the next updateShader switches back to the plain
        /// HSBA shader.
        /// </summary>
        public void resetTiling()
        {
            myMaterialInfo.myIsTiled = false;
            myTilingScaleX = 1.0f;
            myTilingScaleY = 1.0f;
        }

        public float getTilingScaleX()
        {
            return myTilingScaleX;
        }

        public float getTilingScaleY()
        {
            return myTilingScaleY;
        }

        /// <summary>
        /// Delegates to BaseObject.testAlphaForHit with this holder's renderer.
        /// </summary>
        public bool testAlphaForHit(RaycastHit hit)
        {
            return BaseObject.testAlphaForHit(hit, myRenderer);
        }

        /// <summary>
        /// Writes straight onto the renderer's shared material, bypassing MaterialInfo, so the
        /// value is not part of Equals and any holder sharing that material sees it.
        /// </summary>
        public void _sys_setColor(string key, Color color)
        {
            myRenderer.sharedMaterial.SetColor(key, color);
        }

        /// <summary>
        /// Only stored; setupShaderData reads the bounds, and Equals compares them for the UV
        /// particle and tiled HSBA shaders.
        /// </summary>
        public void setUVs(float uv0X, float uv0Y, float uv1X, float uv1Y)
        {
            myMaterialInfo._UVX0 = uv0X;
            myMaterialInfo._UVY0 = uv0Y;
            myMaterialInfo._UVX1 = uv1X;
            myMaterialInfo._UVY1 = uv1Y;
        }

        /// <summary>
        /// Takes effect on the next updateShader; the texture is compared by reference in Equals
        /// and used in GetHashCode.
        /// </summary>
        public void setTexture(Texture texture)
        {
            myMaterialInfo.myTexture = texture;
        }

        public Texture getTexture()
        {
            return myMaterialInfo.myTexture;
        }

        /// <summary>
        /// Only the complex tint path uses this colour, both for the material and in Equals.
        /// </summary>
        public void setColor(Color color)
        {
            myMaterialInfo.myColor = color;
        }

        public Color getColor()
        {
            return myMaterialInfo.myColor;
        }

        /// <summary>
        /// Allocates nothing: it records the name and shader, and the material is created or reused
        /// on the next updateShader.
        /// </summary>
        public void allocMaterial(string materialName, Shader shader)
        {
            myMaterialName = materialName;
            myMaterialInfo.myShader = shader;
        }

        /// <summary>
        /// Assigns the other renderer's shared material without touching MaterialInfo or any usage
        /// counter.
        /// </summary>
        public void _sys_copyFrom(RendererHolder rendererHolder)
        {
            myRenderer.sharedMaterial = rendererHolder.myRenderer.sharedMaterial;
        }

        public bool Enabled
        {
            get => myRenderer.enabled;
            set => myRenderer.enabled = value;
        }

        public Shader Shader
        {
            get => myMaterialInfo.myShader;
            set => myMaterialInfo.myShader = value;
        }

        /// <summary>
        /// Drops one reference. At zero, the map's b is called with the entry and the renderer's
        /// current shared material is freed through MaterialUtils, which is why callers run this
        /// before assigning a new material.
        /// </summary>
        private void _sysFreeMaterial(MaterialInfo cache)
        {
            var ref_ = cache;
            // Each link made in processMaterial or processComplexTintMaterial added one to this
            // count.
            var usageCount = --ref_._sys_usage_counter;
            if (usageCount == 0)
            {
                cachedMaterials.b(cache);
                if (myRenderer.sharedMaterial != null)
                {
                    MaterialUtils.freeMaterial(myRenderer.sharedMaterial);
                }

                freeMaterialInfo(cache);
            }
        }

        /// <summary>
        /// Releases this holder's link into the cache, or frees the renderer's shared material
        /// directly if the holder was never linked to a cached entry.
        /// </summary>
        public void freeMaterial()
        {
            var matInfoCache = myMaterialInfo._sys_cached;
            if (matInfoCache != null)
            {
                _sysFreeMaterial(matInfoCache);
            }
            else
            {
                if (myRenderer.sharedMaterial != null)
                {
                    MaterialUtils.freeMaterial(myRenderer.sharedMaterial);
                }
            }

            freeMaterialInfo(myMaterialInfo);
        }

        /// <summary>
        /// A snapshot of every value that decides a shader material, used both as the cache key and
        /// as the cache entry; Equals defines when two holders may share one material.
        /// </summary>
        private class MaterialInfo
        {
            // This is our internal memory cache handling.
            
            // If _sys_cached == null, then we expect that we are in cache and
            // we should allocate new material
            public MaterialInfo _sys_cached;
            /// This field shows how many references use of this cached material                        
            public int _sys_usage_counter;
            
            /// <summary>
            /// Final merged values written by updateShader, not the holder's own ones.
            /// </summary>
            public Vector4 myHSBA;
            public Vector4 myRGBT;

            /// <summary>
            /// Number of valid slots at the start of the two arrays below; copyTo and Equals ignore
            /// entries past it.
            /// </summary>
            public int myActiveHueRangeCount = 0;
            public Vector4[] myActiveHueRangeList;
            public Vector4[] myActiveHueRangeColorsList;

            public bool myIsBlending = false;
            public bool myIsTiled = false;
            public bool myIsRotated = false;

            public float myTilesX = 1.0f;
            public float myTilesY = 1.0f;

            /// <summary>
            /// Used only by the complex tint path.
            /// </summary>
            public Color myColor;

            /// <summary>
            /// These defaults form additive blending (SrcAlpha, One), but they apply only while
            /// myIsBlending is true.
            /// </summary>
            public int mySrcMode = (int) BlendMode.SrcAlpha;
            public int myDstMode = (int) BlendMode.One;

            public Shader myShader;

            public Texture myTexture;

            public float _UVX0;
            public float _UVY0;
            public float _UVX1;
            public float _UVY1;
            public float _Darken = 0.0f;
            public float _DarkenBeginTime;
            public float _DarkenEndTime;
            public int _StencilMask = 0;
            public int _StencilComp = (int)CompareFunction.Always;
            public bool _USE_FOW = false;
            public bool _DEBUG_FOW = false;
            public bool _Outline = false;
            
            /// <summary>
            /// For cache entries this is the shared material; copyTo copies the reference, not the
            /// material.
            /// </summary>
            public Material myMaterial;

            /// <summary>
            /// Copies state and the material reference but not _sys_cached or _sys_usage_counter,
            /// so the target's link and count stay as they were. Missing arrays are allocated at
            /// full length first.
            /// </summary>
            public void copyTo(MaterialInfo materialInfo)
            {
                materialInfo.myHSBA = myHSBA;
                materialInfo.myRGBT = myRGBT;
                materialInfo.myActiveHueRangeCount = myActiveHueRangeCount;
                if (materialInfo.myActiveHueRangeList == null)
                {
                    materialInfo.myActiveHueRangeList = new Vector4[MaxHueChangeCount];
                }

                if (materialInfo.myActiveHueRangeColorsList == null)
                {
                    materialInfo.myActiveHueRangeColorsList = new Vector4[MaxHueChangeCount];
                }

                for (var i = 0; i < myActiveHueRangeCount; i++)
                {
                    materialInfo.myActiveHueRangeList[i] = myActiveHueRangeList[i];
                    materialInfo.myActiveHueRangeColorsList[i] = myActiveHueRangeColorsList[i];
                }

                materialInfo.myIsBlending = myIsBlending;
                materialInfo.myIsTiled = myIsTiled;
                materialInfo.myIsRotated = myIsRotated;
                materialInfo.myTilesX = myTilesX;
                materialInfo.myTilesY = myTilesY;
                materialInfo.myColor = myColor;
                materialInfo.mySrcMode = mySrcMode;
                materialInfo.myDstMode = myDstMode;
                materialInfo.myShader = myShader;
                materialInfo.myTexture = myTexture;

                materialInfo._UVX0 = _UVX0;
                materialInfo._UVY0 = _UVY0;
                materialInfo._UVX1 = _UVX1;
                materialInfo._UVY1 = _UVY1;



                materialInfo._Darken = _Darken;
                materialInfo._DarkenBeginTime = _DarkenBeginTime;
                materialInfo._DarkenEndTime = _DarkenEndTime;
                materialInfo.myMaterial = myMaterial;
                materialInfo._StencilMask = _StencilMask;
                materialInfo._StencilComp = _StencilComp;
                materialInfo._USE_FOW = _USE_FOW;
                materialInfo._DEBUG_FOW = _DEBUG_FOW;
                materialInfo._Outline = _Outline;
            }

            /// <summary>
            /// Checks texture, stencil, _USE_FOW, _DEBUG_FOW, outline and shader first, and for
            /// complex tint the colour then decides alone. Other shaders compare blending, the
            /// blend modes only when blending, the merged HSBA and tint, and _Darken but not the
            /// darken times. Active hue ranges are compared up to the count, and UV bounds and
            /// tiles only for the shaders that send them.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj == null || GetType() != obj.GetType())
                {
                    return false;
                }

                var materialInfo = (MaterialInfo) obj;

                if (myTexture != materialInfo.myTexture)
                {
                    return false; 
                }

                if (_StencilMask != materialInfo._StencilMask)
                {
                    return false; 
                }

                if (_StencilComp != materialInfo._StencilComp)
                {
                    return false; 
                }

                if (_USE_FOW != materialInfo._USE_FOW)
                {
                    return false; 
                }

                if (_DEBUG_FOW != materialInfo._DEBUG_FOW)
                {
                    return false; 
                }

                if (_Outline != materialInfo._Outline)
                {
                    return false; 
                }

                if (myShader != materialInfo.myShader)
                {
                    return false;
                }

                // For complex tint, blending, colours, darkening and hue ranges are never
                // compared.
                if (myShader == MaterialUtils.shaderComplexTint)
                {
                    return myColor == materialInfo.myColor;
                }

                if (myIsBlending != materialInfo.myIsBlending)
                {
                    return false;
                }

                if (myIsBlending)
                {
                    if (mySrcMode != materialInfo.mySrcMode || myDstMode != materialInfo.myDstMode)
                    {
                        return false;
                    }
                }

                if (myHSBA != materialInfo.myHSBA || myRGBT != materialInfo.myRGBT)
                {
                    return false;
                }

                if (_Darken != materialInfo._Darken)
                {
                    return false;
                }

                if (myActiveHueRangeCount != materialInfo.myActiveHueRangeCount)
                {
                    return false;
                }

                // Only the first count slots are compared, so leftovers from a longer earlier list
                // do not break equality.
                for (var i = 0; i < myActiveHueRangeCount; i++)
                {
                    if (myActiveHueRangeList[i] != materialInfo.myActiveHueRangeList[i])
                    {
                        return false;
                    }

                    if (myActiveHueRangeColorsList[i] != materialInfo.myActiveHueRangeColorsList[i])
                    {
                        return false;
                    }
                }

                if (myShader == MaterialUtils.shaderHSBAWithTiling)
                {
                    if (_UVX0 != materialInfo._UVX0 || _UVX1 != materialInfo._UVX1 || _UVY0 != materialInfo._UVY0 ||
                        _UVY1 != materialInfo._UVY1)
                    {
                        return false;
                    }

                    if (myTilesX != materialInfo.myTilesX || myTilesY != materialInfo.myTilesY)
                    {
                        return false;
                    }
                }

                if (myShader == MaterialUtils.shaderUVParticles)
                {
                    if (_UVX0 != materialInfo._UVX0 || _UVX1 != materialInfo._UVX1 || _UVY0 != materialInfo._UVY0 ||
                        _UVY1 != materialInfo._UVY1)
                    {
                        return false;
                    }
                }

                return true;
            }

            /// <summary>
            /// Combines only shader and texture, both of which Equals requires to match, so equal
            /// infos always get equal hashes. Example: with both set, hash = (shaderHash × 397) XOR
            /// textureHash; a null one is skipped.
            /// </summary>
            public override int GetHashCode()
            {
                var hash = 0;
                if (myShader != null)
                {
                    hash = hash * 397 ^ myShader.GetHashCode();
                }
                if (myTexture != null)
                {
                    hash = hash * 397 ^ myTexture.GetHashCode();
                }
                return hash;
            }

            /// <summary>
            /// Restores the field-initializer defaults and clears the cache link; the hue arrays
            /// are kept for reuse, and only their count goes to zero.
            /// </summary>
            public void reset()
            {
                _sys_cached = null;
                _sys_usage_counter = 0;
                myHSBA = default;
                myRGBT = default;
                myActiveHueRangeCount = 0;
                myIsBlending = default;
                myIsTiled = default;
                myIsRotated = default;
                myTilesX = 1.0f;
                myTilesY = 1.0f;
                myColor = default;
                mySrcMode = (int) BlendMode.SrcAlpha;
                myDstMode = (int) BlendMode.One;

                myShader = null;
                myTexture = null;

                _UVX0 = 0.0f;
                _UVY0 = 0.0f;
                _UVX1 = 0.0f;
                _UVY1 = 0.0f;

                _Darken = 0.0f;
                _DarkenBeginTime = 0.0f;
                _DarkenEndTime = 0.0f;

                _StencilMask = 0;
                _StencilComp = (int)CompareFunction.Always;
                _USE_FOW = false;
                _DEBUG_FOW = false;
                _Outline = false;
                myMaterial = null;
            }
        }
    }
}
