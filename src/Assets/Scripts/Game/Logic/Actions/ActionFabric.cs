/*
 * Maps action names to prototype ActionBase objects and builds configured actions from JSON. The
 * static constructor fills the map once. loadFromJson reads the "action" key and asks the matching
 * prototype for a new object through createInstance. It then lets that object read its own
 * parameters from the same JSON and stores the name on it as its type. Prototypes themselves are
 * never handed out, so settings read from one JSON block cannot leak into another action. Unknown
 * names yield a NoAction instead of an error, and registerAction lets other code add names beyond
 * the built-in set.
 */
using App.Trees;
using ni.serialization;
using ni.utils.str;

namespace ni.game.logic.actions
{
    public static class ActionFabric
    {
        /// <summary>
        /// In C#, static field initializers run before the static constructor body, so myActionsMap
        /// already exists here even though it is declared further down.
        /// </summary>
        static ActionFabric()
        {
            myActionsMap.add(Str.create("trace"), new TraceAction(""));
            myActionsMap.add(SystemStrings.str_changeVariables, new ChangeVariablesAction());
            myActionsMap.add(Str.create("spendCost"), new SpendCostAction());
            myActionsMap.add(SystemStrings.str_createParticleEffect, new CreateParticleEffectAction());
            myActionsMap.add(SystemStrings.str_changeMeshAnimator, new ChangeMeshAnimator());
            myActionsMap.add(SystemStrings.str_stopMeshAnimator, new StopMeshAnimator());
            myActionsMap.add(SystemStrings.str_startMeshAnimator, new StopMeshAnimator());
            myActionsMap.add(SystemStrings.str_pauseMeshAnimator, new PauseMeshAnimatorAction());
            myActionsMap.add(SystemStrings.str_unpauseMeshAnimator, new PauseMeshAnimatorAction());
            myActionsMap.add(SystemStrings.str_changeObjName, new ChangeObjName());
            myActionsMap.add(SystemStrings.str_changeObjNameLocale, new ChangeObjNameLocale());
            myActionsMap.add(Str.create("changeDescription"), new ChangeDescriptionAction());
            myActionsMap.add(Str.create("changeDarknessAlpha"), new ChangeDarknessAlphaAction());
            // "bind" and "unbind" share BindAction. Its loadFromJson reads the "action" key again
            // and switches to unbind for any value other than exactly "bind".
            myActionsMap.add(Str.create("bind"), new BindAction());
            myActionsMap.add(Str.create("unbind"), new BindAction());
            myActionsMap.add(SystemStrings.str_createObject, new CreateObjectAction());
            myActionsMap.add(Str.create("changeDisplayParameters"), new ChangeParametersAction());
            myActionsMap.add(SystemStrings.str_destroy, new DestroyAction());
            myActionsMap.add(SystemStrings.str_show, new ShowHideAction(true));
            myActionsMap.add(SystemStrings.str_hide, new ShowHideAction(false));
            myActionsMap.add(Str.create("unblockSpot"), new UnblockSpotAction());
            myActionsMap.add(SystemStrings.str_queueForWork, new QueueForWorkAction());
            myActionsMap.add(Str.create("sendAllCharacters"), new SendAllCharacters());
            myActionsMap.add(Str.create("sendCharacter"), new SendCharacter());
            myActionsMap.add(Str.create("forceMoveToDot"), new ForceMoveToDot());
            // Same pattern as bind/unbind: BindFeatureAction chooses its mode by checking whether
            // the action name is exactly "bindFeature".
            myActionsMap.add(Str.create("bindFeature"), new BindFeatureAction());
            myActionsMap.add(Str.create("unbindFeature"), new BindFeatureAction());
            myActionsMap.add(Str.create("writeBlackboard"), new WriteBlackboardAction());
            myActionsMap.add(Str.create("checkBlackboard"), new CheckBlackboardAction());
            myActionsMap.add(Str.create("checkLabel"), new CheckLabelAction());
            myActionsMap.add(Str.create("rotateBlackboardObjectToTargetDot"), new RotateBlackboardObjectToTargetDotAction());
            myActionsMap.add(Str.create("rotateToTarget"), new RotateToTargetAction());
            myActionsMap.add(Str.create("fireTriggerEvent"), new FireTriggerEventAction());
            myActionsMap.add(Str.create("fireEvent"), new FireEventAction());
            myActionsMap.add(Str.create("addLabel"), new AddLabelAction());
            myActionsMap.add(Str.create("removeLabel"), new RemoveLabelAction());
            myActionsMap.add(Str.create("playSound"), new PlaySoundAction());
            myActionsMap.add(Str.create("stopSound"), new PlaySoundAction());
            myActionsMap.add(Str.create("playIdleAnimation"), new PlayIdleAnimationAction());
            myActionsMap.add(Str.create("delay"), new DelayAction(0));
            myActionsMap.add(Str.create("random"), new RandomAction());
            myActionsMap.add(Str.create("addTweenEffect"), new AddTweenEffectAction());
            myActionsMap.add(Str.create("teleport"), new TeleportAction());
            myActionsMap.add(Str.create("addCheckmark"), new AddCheckmarkAction());
            myActionsMap.add(Str.create("removeCheckmark"), new RemoveCheckmarkAction());
            myActionsMap.add(Str.create("pushDestroy"), new PushDestroyObjectAction());
            myActionsMap.add(Str.create("popCreateObject"), new PopCreateObjectAction());
            myActionsMap.add(Str.create("addPart"), new AddPartAction());
            myActionsMap.add(Str.create("removePart"), new RemovePartAction());
            myActionsMap.add(Str.create("doOnNearest"), new DoOnNearestAction());
            myActionsMap.add(Str.create("clearFOW"), new clearFOWAction());
            myActionsMap.add(Str.create("fireResourceAddedEvent"), new FireResourceAddedEvent());
            // This key comes from a static field on the action class itself rather than from a
            // literal here.
            myActionsMap.add(SetSelectorByObjName.str_SetSelectorByObjName, new SetSelectorByObjName());
        }

		private static KeyValueMap<Str, ActionBase> myActionsMap = new KeyValueMap<Str, ActionBase>();
        /// <summary>
        /// Adds one more prototype to the shared map, which then serves every later loadFromJson
        /// call that uses that name.
        /// </summary>
        public static void registerAction(Str name, ActionBase actionFabric)
        {
            myActionsMap.add(name, actionFabric);
        }
        public static ActionBase loadFromJson(JsonSerializer json)
        {
            Str name = json.getStr("action");
            // A null result means the name was never registered, which is the case the branch
            // below handles.
            ActionBase pattern = myActionsMap.get(name);
            ActionBase result;
            if (pattern != null)
                result = pattern.createInstance();
            else
                result = new NoAction();
            result.loadFromJson(json);

            // Storing the looked-up name lets two names that share one class, such as "bind" and
            // "unbind", stay distinguishable after loading.
            result.setType(name);

            return result;
        }
    }
}
