/*
 * Builds a mesh-animated game entity from stored settings when a manuscript runs this expression.
 * unSerialize fills sixteen fields from JSON. serialize writes back only the values that differ
 * from the defaults unSerialize uses, so a round trip keeps the data. clone copies every field
 * into a new instance. execute creates the entity, then sets its name, camera, sequence,
 * transform, colour and tiling, and may bind it. It finishes in a single call.
 */
using System;
using Application;
using Behaviours;
using EditorEvents;
using Game;
using Gameplay;
using ni.animation.mesh;
using ni.game.based;
using ni.manuscript.expressions;
using ni.serialization;
using ni.utils.math;
using ni.utils.str;
using UnityEngine;

namespace ni.manuscript.expressions.functions {
    public class CreateMeshAnimatorExpression : BaseFunctionExpression {

        #region Variables
        /// <summary>
        /// Animator name given to createEntityForAnimator. serialize always writes it, unlike the
        /// optional fields.
        /// </summary>
        private Str myName;
        /// <summary>
        /// Optional start sequence. It is applied only when non-empty, after the entity already
        /// exists.
        /// </summary>
        private Str mySequence;
        /// <summary>
        /// Optional name key for the entity's NameComponent. When empty, the entity keeps whatever
        /// name it was created with.
        /// </summary>
        private Str myObjName;
        int myCamera;
        private float myX;
        private float myY;
        private float myZ;
        private float myScaleX;
        private float myScaleY;
        private float myAngle;
        private float myXZAngle;
        private bool myBind;
        /// <summary>
        /// Hue, saturation, lightness and alpha as x, y, z and w. They are stored as floats and
        /// converted to and from integer JSON values by ColorValueConverter.
        /// </summary>
        Vector4 myHSBA;
        /// <summary>
        /// When false, neither the tiling scales nor the flag itself are serialized or applied.
        /// </summary>
        bool myUseTiling;
        float myTilingScaleX;
        float myTilingScaleY;
        #endregion

        #region Constructor
        public CreateMeshAnimatorExpression() : base("createMeshAnimator") {
            
        }
        #endregion

        #region Class methods
        public override IManuscriptExpression create() {
            return new CreateMeshAnimatorExpression();
        }

        public override IManuscriptExpression clone() {
            // base.clone builds the copy, so the cast gives a CreateMeshAnimatorExpression when
            // create is used for the copy. Each field below must be copied by hand, or the clone
            // keeps that field's default.
            CreateMeshAnimatorExpression clone = ( CreateMeshAnimatorExpression ) base.clone();
            clone.myName = myName;
            clone.mySequence = mySequence;
            clone.myObjName = myObjName;
            clone.myCamera = myCamera;
            clone.myX = myX;
            clone.myY = myY;
            clone.myZ = myZ;
            clone.myScaleX = myScaleX;
            clone.myScaleY = myScaleY;
            clone.myAngle = myAngle;
            clone.myXZAngle = myXZAngle;
            clone.myBind = myBind;
            clone.myHSBA = myHSBA;
            clone.myUseTiling = myUseTiling;
            clone.myTilingScaleX = myTilingScaleX;
            clone.myTilingScaleY = myTilingScaleY;
            return clone;
        }

        public override void serialize ( JsonSerializer serializer ) {
            base.serialize( serializer );

            serializer.add( "name", myName.String );

            // Optional strings are written only when set, so unSerialize reads them back as
            // missing.
            if ( !Str.isNullOrEmpty( mySequence ) ) {
                serializer.add( "sequence", mySequence.String );
            }

            if ( !Str.isNullOrEmpty( myObjName ) ) {
                serializer.add( "objName", myObjName.String );
            }

            // Colour channels are skipped at their neutral values: 0 for hue, saturation and
            // lightness, and any alpha of 1 or more. unSerialize rebuilds the skipped ones from
            // its own defaults.
            if ( myHSBA.x != 0f ) serializer.add( "hue", ColorValueConverter.ToHueInt( myHSBA.x ) );
            if ( myHSBA.y != 0f ) serializer.add( "saturation", ColorValueConverter.ToSaturationPercent( myHSBA.y ) );
            if ( myHSBA.z != 0f ) serializer.add( "lightness", ColorValueConverter.ToLightnessPercent( myHSBA.z ) );
            if ( myHSBA.w < 1f ) serializer.add( "alpha", ColorValueConverter.ToAlphaPercent( myHSBA.w ) );

            // The camera index is always written, even when it is 0.
            serializer.add( "camera", myCamera );

            // Position and angles are written only when non-zero, and scales only when not 1.
            // These match the getFloat defaults in unSerialize. For example, scaleX 1 is left out
            // and read back as 1.
            if ( myX != 0 ) serializer.add( "x", myX );
            if ( myY != 0 ) serializer.add( "y", myY );
            if ( myZ != 0 ) serializer.add( "z", myZ );

            if ( myScaleX != 1f ) serializer.add( "scaleX", myScaleX );
            if ( myScaleY != 1f ) serializer.add( "scaleY", myScaleY );

            if ( myAngle != 0 ) serializer.add( "angle", myAngle );
            if ( myXZAngle != 0 ) serializer.add( "xzAngle", myXZAngle );

            // The tiling scales are nested under useTiling. With tiling off they are dropped even
            // if they hold other values, and later read back as 1.
            if ( myUseTiling ) {
                serializer.add( "useTiling", myUseTiling );
                if ( myTilingScaleX != 1f ) serializer.add( "tilingScaleX", myTilingScaleX );
                if ( myTilingScaleY != 1f ) serializer.add( "tilingScaleY", myTilingScaleY );
            }

            if ( myBind ) {
                serializer.add( "bind", myBind );
            }
        }

        public override void unSerialize ( JsonSerializer serializer ) {
            myName = serializer.getStr( "name" );
            mySequence = serializer.getStr( "sequence" );
            myObjName = serializer.getStr( "objName" );
            // Each default matches the value serialize omits, so missing keys restore the neutral
            // setting.
            myCamera = serializer.getInt( "camera", 0 );
            myX = serializer.getFloat( "x", 0 );
            myY = serializer.getFloat( "y", 0 );
            myZ = serializer.getFloat( "z", 0 );
            myScaleX = serializer.getFloat( "scaleX", 1f );
            myScaleY = serializer.getFloat( "scaleY", 1f );
            myAngle = serializer.getFloat( "angle", 0 );
            myXZAngle = serializer.getFloat( "xzAngle", 0 );
            myBind = serializer.getBool( "bind", false );

            float hue = ColorValueConverter.FromHueInt( serializer.getInt( "hue", 0 ) );
            float sat = ColorValueConverter.FromSaturationPercent( serializer.getInt( "saturation", 0 ) );
            float lg = ColorValueConverter.FromLightnessPercent( serializer.getInt( "lightness", 0 ) );
            // A missing alpha defaults to a percentage of 100. serialize omits alpha only when w
            // is at least 1.
            float al = ColorValueConverter.FromAlphaPercent( serializer.getInt( "alpha", 100 ) );
            myHSBA = new Vector4( hue, sat, lg, al );

            myUseTiling = serializer.getBool( "useTiling", false );
            myTilingScaleX = serializer.getFloat( "tilingScaleX", 1f );
            myTilingScaleY = serializer.getFloat( "tilingScaleY", 1f );

            // This class's own keys are read before the base class reads its part.
            base.unSerialize( serializer );
        }

        public override bool execute ( Manuscript script, float deltaTime ) {
            GameEntity obj;
            // A new entity is created on every execution, so running the expression twice gives
            // two entities.
            obj = EELevelObject.createEntityForAnimator( myName, null, null, SequenceSwitchType.Normal );
            NameComponent objNameComponent = obj.getComponent<NameComponent>( NameComponent.TypeId );
            if ( !Str.isNullOrEmpty( myObjName ) ) {
                // The name key is replaced only when one was configured.
                objNameComponent.SetNameKey( myObjName );
            }

            // The MeshAnimator is fetched from the entity's component. Camera and sequence are set
            // on it directly, not through the transform.
            MeshAnimator mesh = obj.getComponent<MeshAnimatorComponent>( MeshAnimatorComponent.TypeId ).MeshAnimator;
            mesh.setCameraIndex( myCamera );

            if ( !Str.isNullOrEmpty( mySequence ) ) {
                mesh.setSequence( mySequence, SequenceSwitchType.Normal );
            }

            // Position, angles and scale all go through the TransformComponent. The angle and the
            // XZ angle have separate setters.
            TransformComponent component = obj.getComponent<TransformComponent>( TransformComponent.TransformComponentTypeId );
            component.PosX = myX;
            component.PosY = myY;
            component.PosZ = myZ;

            component.SetAngle( myAngle );

            component.SetXzAngle( myXZAngle );

            component.SetScale( myScaleX, myScaleY );

            // HSBA and tiling are both set on rendererHolder before updateShader, so the one
            // shader update covers both changes.
            mesh.rendererHolder.setHSBA( myHSBA );
            if ( myUseTiling ) {
                mesh.rendererHolder.tiling( myTilingScaleX, myTilingScaleY );
            }
            mesh.rendererHolder.updateShader();
            // Binding through Game2.Descriptors happens only when bind was set. It is the last
            // step, after the entity is fully configured.
            if ( myBind ) {
                Game2.Descriptors.bindEntity( obj, null, true );
            }
            return true;
        }
        #endregion
    }
}
