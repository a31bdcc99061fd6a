/*
 * Opens a tutorial window whose text comes from a script variable and can point at a target
 * object. Then it waits out a delay like a timer. The window class comes from the boot manager in
 * createMessageBox, which subclasses can override, and the name constructor serves them too. On
 * the first call of a run the window is built, aimed, set up, optionally placed at fixed
 * coordinates, and registered. Later calls count the delay down until it drops below zero, then
 * reset it and complete.
 */
using System;
using Application;
using Behaviours;
using Game;
using Gameplay;
using ni.game.based;
using ni.game.tutorial;
using ni.ui;
using ni.utils.math;
using ni.serialization;
using ni.utils.str;
using UnityEngine;

namespace ni.manuscript.expressions.functions
{
    public class OpenTutorialBox : BinaryFunctionExpression
    {
        /// <summary>
        /// Window built by createMessageBox. It is replaced on each first call.
        /// </summary>
        protected BaseTutorialWindow myMessageWindow;
        private string myText;

        private string myTime;
        /// <summary>
        /// Countdown. Equality with myFloatTime marks the first call of a run.
        /// </summary>
        private float myRemainingTime;
        /// <summary>
        /// Delay in seconds. unSerialize sets it to 0 when "delay" is empty, or to the milliseconds
        /// divided by 1000.
        /// </summary>
        protected float myFloatTime = 1f;
        
        private string myDistance;

        /// <summary>
        /// Name of the script variable that holds the target, either an EntityHandle or a
        /// BaseObject.
        /// </summary>
        private string myTargetObjectVarName;
        
        private bool myShowMouseIcon = true;
        /// <summary>
        /// float.MinValue means no fixed position. serialize and execute treat anything at or below
        /// -10000 as unset.
        /// </summary>
        private float myX = float.MinValue;
        private float myY = float.MinValue;

        public OpenTutorialBox() : base("tutorialBox")
        {
        }

        public OpenTutorialBox( string name ) : base(name)
        {
        }

        public override IManuscriptExpression create()
        {
            return new OpenTutorialBox();
        }

        public override IManuscriptExpression clone()
        {
            OpenTutorialBox clone = (OpenTutorialBox) base.clone();
            clone.myText = myText;

            clone.myTime = myTime;
            clone.myFloatTime = myFloatTime;
            // The clone's countdown starts full, so its first call builds a window.
            clone.myRemainingTime = myFloatTime;

            clone.myDistance = myDistance;
            clone.myTargetObjectVarName = myTargetObjectVarName;
            clone.myShowMouseIcon = myShowMouseIcon;
            clone.myX = myX;
            clone.myY = myY;

            return clone;
        }

        public override void serialize(JsonSerializer serializer)
        {
            base.serialize(serializer);

            serializer.add("text", myText);
            
            if(!string.IsNullOrEmpty(myTime)) {
                serializer.add( "delay", myTime );
            }
            
            if(!string.IsNullOrEmpty(myTargetObjectVarName)) {
                serializer.add( "target", myTargetObjectVarName );
            }
            if(!string.IsNullOrEmpty(myDistance)) {
                serializer.add( "distance", myDistance );
            }
            // The mouse icon flag defaults to true and is written only when turned off.
            if(!myShowMouseIcon) {
                serializer.add( "showMouseIcon", myShowMouseIcon );
            }

            // Coordinates are written only when set. Otherwise unSerialize restores
            // float.MinValue.
            if ( myX > -10000f )
            {
                serializer.add( "x", myX );
            }

            if ( myY > -10000f )
            {
                serializer.add( "y", myY );
            }
        }

        public override void unSerialize(JsonSerializer serializer)
        {
            myText = serializer.getString("text", "");
            myTargetObjectVarName = serializer.getString( "target", "" );
            myDistance = serializer.getString( "distance", "" );

            myTime = serializer.getString( "delay", "" );
            if ( string.IsNullOrEmpty( myTime ) ) {
                myFloatTime = 0f;
            } else {
                myFloatTime = myTime.ParseToFloat() / 1000f;
            }

            myShowMouseIcon = serializer.getBool("showMouseIcon", true);
            
            myRemainingTime = myFloatTime;

            myX = serializer.getFloat( "x", float.MinValue );
            myY = serializer.getFloat( "y", float.MinValue );

            base.unSerialize(serializer);
        }

        public override bool execute ( Manuscript script, float deltaTime )
        {
            if (myRemainingTime == myFloatTime)
            {
                VarExpression message = script.getVar(myText);
                VarExpression targetObj = script.getVar(myTargetObjectVarName);
                EntityHandle tmp = targetObj.getValueAsObject() as EntityHandle;
                Vector2 _position = Vector2.zero;

                // The window must exist before the target and text setters below are called.
                createMessageBox();


                // An entity target without a MeshAnimatorComponent gets distance 0 and keeps the
                // zero position. Only mesh-animated entities and BaseObjects are aimed at.
                if ( tmp != null && tmp.getComponent<MeshAnimatorComponent>( MeshAnimatorComponent.TypeId ) == null) {
                        myMessageWindow.setTargetDistance(0);
                }
                else {
                    // The distance string is in hundredths. For example, "80" becomes 0.8. It is
                    // applied only when a target was named.
                    if (!string.IsNullOrEmpty(myDistance) && !string.IsNullOrEmpty(myTargetObjectVarName))
                    {
                        float distance = myDistance.ParseToFloat() / 100f;
                        myMessageWindow.setTargetDistance(distance);
                    }

                    if (!string.IsNullOrEmpty(myTargetObjectVarName))
                    {
                        if (tmp == null)
                        {
                            // For a value that is not an EntityHandle, the Unity transform
                            // position of the BaseObject is used.
                            var value = (BaseObject)targetObj.getValueAsObject();
                            if (value != null)
                            {
                                _position = value.transform.position;
                            }
                        }
                        else
                        {
                            var tr = tmp.getComponent<TransformComponent>( TransformComponent.TransformComponentTypeId );
                            // For entities, the position comes from DotManager using the entity's
                            // selector dot.
                            _position = DotManager.ComputeWorldPosition( tmp, DotManager.FindSelectorDot( tmp ), tr, false );
                        }
                    }
                }
                
                myMessageWindow.setBoxText(message.getValue());
                myMessageWindow.setTargetPosition(_position);
                myMessageWindow.setShowMouseIcon( myShowMouseIcon );
                // Text, target position and icon flag are all set before setup. Fixed coordinates
                // follow after it.
                myMessageWindow.setup(null);

                // A fixed position needs both x and y. One alone is ignored.
                if ( myX > -10000f && myY > -10000f )
                {
                    myMessageWindow.setBoxPosition( myX, myY );
                }

                TutorialManager.addBalloon( myMessageWindow );
                Game2.Windows.addWindow( myMessageWindow, WindowType.Tooltip );
            }
            
            myRemainingTime -= deltaTime;

            // The expression completes once the delay has passed. Resetting the countdown lets the
            // next run open a fresh window.
            if (myRemainingTime < 0f)
            {
                myRemainingTime = myFloatTime;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Override point for subclasses. The base version instantiates the window type the boot
        /// manager reports.
        /// </summary>
        protected virtual void createMessageBox()
        {
            Type classTutorialWindow = Game2.GetBootManager().getTutorialWindowClass();
            myMessageWindow = BaseObject.createObject<BaseTutorialWindow>(classTutorialWindow, true);
        }
    }
}
