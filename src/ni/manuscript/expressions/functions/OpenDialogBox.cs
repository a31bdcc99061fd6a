/*
 * Opens a DialogBox tooltip whose text comes from a script variable, then keeps the expression
 * pending for a delay. The first call of a run creates the box, places it and registers it with
 * TutorialManager and Game2.Windows. Later calls only count the delay down. When the remaining
 * time drops below zero, it is reset and the expression completes. With type "speakBalloon", the
 * box is placed beside the first tutorial entity and pushed inside fixed screen limits.
 */
using Application;
using Behaviours;
using ni.game.based;
using ni.game.briefings;
using ni.game.tutorial;
using ni.ui;
using ni.utils.math;
using ni.serialization;
using ni.utils.str;

namespace ni.manuscript.expressions.functions
{
    public class OpenDialogBox : BinaryFunctionExpression
    {
        private DialogBox myMessageBox;
        /// <summary>
        /// Name of the script variable that holds the dialog text.
        /// </summary>
        private string myText;

        
        private string myTime;
        /// <summary>
        /// Counts down from myFloatTime. Equality with myFloatTime marks the first call of a run.
        /// </summary>
        private float myRemainingTime;
        /// <summary>
        /// Delay in seconds, from the millisecond "delay" string. It is 0 when no delay was given.
        /// </summary>
        private float myFloatTime = 1f;

        /// <summary>
        /// Distance string in hundredths. For example, "150" becomes 1.5 for setTargetDistance.
        /// </summary>
        private string myDistance;
        
        private string myType;

        public OpenDialogBox() : base("dialogBox")
        {
        }

        public override IManuscriptExpression create()
        {
            return new OpenDialogBox();
        }

        public override IManuscriptExpression clone()
        {
            OpenDialogBox clone = (OpenDialogBox) base.clone();
            clone.myText = myText;
            clone.myDistance = myDistance;
            clone.myType = myType;
            clone.myTime = myTime;
            clone.myFloatTime = myFloatTime;
            // The clone's countdown starts full, so its first call opens a box.
            clone.myRemainingTime = myFloatTime;
            return clone;
        }

        public override void serialize(JsonSerializer serializer)
        {
            base.serialize(serializer);

            serializer.add("text", myText);
            
            if(!string.IsNullOrEmpty(myTime)) {
                serializer.add( "delay", myTime );
            }
            
            if(!string.IsNullOrEmpty(myDistance)) {
                serializer.add( "distance", myDistance );
            }
            
            if(!string.IsNullOrEmpty(myType)) {
                serializer.add( "type", myType );
            }
        }

        public override void unSerialize(JsonSerializer serializer)
        {
            myText = serializer.getString("text", "");
            myDistance = serializer.getString( "distance", "" );
            myType = serializer.getString( "type", "" );

            myTime = serializer.getString( "delay", "" );
            if ( string.IsNullOrEmpty( myTime ) ) {
                myFloatTime = 0f;
            } else {
                myFloatTime = myTime.ParseToFloat() / 1000f;
            }
            // The countdown starts equal to the delay, which makes the next execute a first call.
            myRemainingTime = myFloatTime;

            base.unSerialize(serializer);
        }

        public override bool execute ( Manuscript script, float deltaTime )
        {
            // Only the first call of a run builds the box. Later calls skip straight to the
            // countdown.
            if (myRemainingTime == myFloatTime)
            {
                VarExpression string1 = script.getVar(myText);
                myMessageBox = BaseObject.createObject<DialogBox>(null, true);
                myMessageBox.setBoxText(string1.getValue());
                if (!string.IsNullOrEmpty(myDistance))
                {
                    float distance = myDistance.ParseToFloat() / 100f;
                    myMessageBox.setTargetDistance(distance);
                }
                // Text and distance are set before setup.
                myMessageBox.setup(null);

                if (myType == "speakBalloon")
                {
                    // Only the first tutorial entity is used as the anchor. With no entities, the
                    // box keeps the position setup gave it.
                    var balloons = TutorialManager.getEntities();
                    if (balloons.Count > 0)
                    {
                        var pos = balloons[0].getComponent<TransformComponent>( TransformComponent.TransformComponentTypeId );
                        if (pos != null)
                        {
                            BaseObject balloon = pos.Target;
                            // The frame AABB is refreshed before its edges are read.
                            balloon.calculateFrameAABB();

                            // The box sits a quarter of the frame width left of the right edge.
                            // For example, right 3 and width 2 give x 2.5.
                            float posX = balloon.getFrameRightX(pos) - balloon.getFrameWidth(pos) / 4f;

                            float posY = balloon.getFrameTopY(pos) + myMessageBox.getWindowHeight();
                            // The top is capped at y 4.
                            if (posY > 4)
                            {
                                posY = 4;
                            }

                            // If the box would reach past x 6.2, it moves to the left of the frame
                            // instead. For example, posX 2.5 with window width 4 reaches 6.5, so
                            // posX becomes left edge minus 4.
                            if (posX + myMessageBox.getWindowWidth() > 6.2f)
                            {
                                posX = balloon.getFrameLeftX(pos) - myMessageBox.getWindowWidth();
                            }

                            // Only x and y change. The box keeps its own z.
                            myMessageBox.transform.position = new UnityEngine.Vector3(posX, posY, myMessageBox.transform.position.z);
                        }
                    }
                }

                TutorialManager.addBalloon( myMessageBox );
                Game2.Windows.addWindow(myMessageBox, WindowType.Tooltip);
            }

            // Example: a "500" delay with 0.2 s frames leaves 0.3, then 0.1, then -0.1, and the
            // expression completes on the third call.
            myRemainingTime -= deltaTime;

            if (myRemainingTime < 0f)
            {
                // Resetting to the full delay makes the next run a first call again, which opens a
                // new box.
                myRemainingTime = myFloatTime;
                return true;
            }

            return false;
        }
    }
}
