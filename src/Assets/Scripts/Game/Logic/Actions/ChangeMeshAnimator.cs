/*
 * Switches an entity's mesh animator to a configured sequence. It can set that sequence's
 * in-length, scaled by a speed coefficient, and can change the entity's camera. There are three
 * paths. A forced switch applies the sequence immediately. Otherwise the switch either runs inside
 * the callback passed to AnimationComponent.Finish or happens at once. The in-length is either a
 * constant or, when written as "$name", a variable read each time the action runs.
 */
using ni.animation.mesh;
using ni.serialization;
using ni.utils;
using ni.utils.str;
using ni.game.based;
using ni.game.logic.features;
using Application;
using Callbacks;
using EditorEvents;
using Gameplay;

namespace ni.game.logic.actions
{
    public class ChangeMeshAnimator : ActionBase
    {
        private Str mySequence;
        private int myInLength;
        private Str myInLengthVarName;
        /// <summary>
        /// A value of -1, also the default in loadFromJson, means the camera is left unchanged.
        /// </summary>
        private int myIndexCamera = -1;
        private bool myForceSwitchSequence;
        private Str mySpeedCoeff;
        /// <summary>
        /// loadFromJson replaces this with a default of false, so a loaded action plays the out
        /// animation only if the JSON asks for it.
        /// </summary>
        private bool myPlayOutAnimation = true;
        /// <summary>
        /// Keeps the enum's default value unless "sequenceSwitch" is exactly "New"; any other text
        /// falls back to that default.
        /// </summary>
        private SequenceSwitchType mySequenceSwitchType;

        public Str getSequence()
        {
            return mySequence;
        }

        public override ActionBase createInstance()
        {
            return new ChangeMeshAnimator();
        }

        const string str_New = "New";
        public override void loadFromJson(JsonSerializer json)
        {
            base.loadFromJson(json);
            mySequence = json.getStr("sequence");

            string typeOfSwitch = json.getString("sequenceSwitch", "");
            if(typeOfSwitch == str_New)
                mySequenceSwitchType = SequenceSwitchType.New;

            myIndexCamera = json.getInt("camera", -1);
            string lengthValOrConst = json.getString("inLength", "");
            // For example, "$walkTime" stores the variable name "walkTime" and leaves myInLength
            // at 0. A missing key gives "", which takes the constant branch and reads 0.
            if (lengthValOrConst.StartsWith("$"))
            {
                myInLengthVarName = Str.create(lengthValOrConst.Substring(1));
            }
            else
            {
                myInLength = json.getInt("inLength", 0);
            }
            myForceSwitchSequence = json.getBool("forceSwitchSequence", false);
            myPlayOutAnimation = json.getBool("playOutAnimation", false);
            // A missing key gives str_none, which means the in-length is used without scaling.
            mySpeedCoeff = json.getStr("speedCoeff", SystemStrings.str_none);
        }

        /**
		 * Get inLength value that can be constant or taken from variable
		 */
        private int getInLength()
        {
            // The variable is read on each call, so changes to it between runs take effect.
            if (!Str.isNullOrEmpty(myInLengthVarName))
            {
                return Game2.MainLogic.getVariableValueAsInt(myInLengthVarName);
            }
            return myInLength;
        }

        public override void process(FeatureBase feature, GameEntity entity, Callback complete)
        {
            base.process(feature, entity, complete);
            if (!EntityUtils.isEntityValid(entity))
            {
                complete();
                return;
            }
            if (checkAllConditions(entity))
            {
                MeshAnimatorComponent meshAnimatorComponent = entity.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId);
                if (meshAnimatorComponent != null)
                {
                    if (!myForceSwitchSequence)
                    {
                        int inLength = getInLength();
                        // An in-length of 0 leaves the sequence length untouched. Otherwise it is
                        // scaled and truncated; for example, 1000 with a worker coefficient of 0.5
                        // becomes 500. A mySpeedCoeff matching none of the four values sets
                        // nothing.
                        if (inLength != 0)
                        {
                            MeshAnimator animator = meshAnimatorComponent.MeshAnimator;
                            if (mySpeedCoeff == SystemStrings.str_none)
                                animator.setInSequenceLength(mySequence, inLength);
                            else if (mySpeedCoeff == SystemStrings.str_worker)
                                animator.setInSequenceLength(mySequence, (int)(inLength * EELevelObject.myWorkerJobSpeedCoeff));
                            else if (mySpeedCoeff == SystemStrings.str_character)
                                animator.setInSequenceLength(mySequence, (int)(inLength * EELevelObject.myCharacterJobSpeedCoeff));
                            else if (mySpeedCoeff == SystemStrings.str_timer)
                                animator.setInSequenceLength(mySequence, (int) (inLength * feature.timerCoeff));
                        }

                        if (myPlayOutAnimation)
                        {
                            AnimationComponent deltaTimeUpdaterComponent = entity.getComponent<AnimationComponent>(AnimationComponent.TypeId);
                            // The switch and MarkReady run in the callback handed to Finish.
                            // complete() below does not wait for that callback.
                            deltaTimeUpdaterComponent.Finish(delegate
                            {
                                meshAnimatorComponent.MeshAnimator.setSequence(mySequence, mySequenceSwitchType);
                                deltaTimeUpdaterComponent.MarkReady();
                            }, SequenceSwitchType.Normal);
                        } 
                        else
                            meshAnimatorComponent.MeshAnimator.setSequence(mySequence, mySequenceSwitchType);
                    }
                    else
                    {
                        // The forced path ignores the in-length, the speed coefficient,
                        // playOutAnimation and the configured switch type.
                        meshAnimatorComponent.MeshAnimator.setSequence(mySequence, SequenceSwitchType.Force);
                        meshAnimatorComponent.MeshAnimator.setEndAnimationHook(delegate
                        {
                        });
                    }
                }

                // The camera change only requires the conditions to pass; it happens even when the
                // entity has no MeshAnimatorComponent.
                if (myIndexCamera >= 0)
                {
                    EntityUtils.setCamera(entity, myIndexCamera);
                }
            }
            complete();
        }
    }
}
