/*
 * A data-driven action that, when its conditions hold, finds sequence parts of the entity's mesh
 * animator by name. For each matching part it can randomise the sequence frame rate, switch to the
 * configured sequence and set the part's visibility. Settings come from JSON in loadFromJson, and
 * process invokes the completion callback whether or not anything matched.
 */
namespace taltedex.logic.features {
    using System;
    using System.Collections.Generic;
    using Callbacks;
    using EditorEvents;
    using Gameplay;
    using ni.animation.mesh;
    using ni.events;
    using ni.game.based;
    using ni.game.logic.actions;
    using ni.game.logic.features;
    using ni.serialization;
    using ni.utils;
    using ni.utils.math;
    using ni.utils.str;

    public class ChangePartAction : ActionBase {
        private string myPartName;
        private Str mySequence;
        /// <summary>
        /// When true a part's name must equal partName exactly; when false any part whose name
        /// contains partName is changed.
        /// </summary>
        private bool searchFoolName = true;
        private bool isRandomFPS;
        private bool isShow;

        public override void loadFromJson(JsonSerializer json) {
            base.loadFromJson(json);

            this.myPartName = json.getString("partName", "");
            this.mySequence = json.getStr("sequence");
            this.searchFoolName = json.getBool("searchFoolName", true);
            this.isRandomFPS = json.getBool("randomFPS", false);
            this.isShow = json.getBool("show", true);
        }

        public override ActionBase createInstance() {
            return new ChangePartAction();
        }

        public override void process(FeatureBase feature, GameEntity entity, Callback complete) {
            base.process(feature, entity, complete);
            if (checkAllConditions(entity)) {
                // Each matched part's mySequencePart is cast to MeshAnimator below, so parts are
                // expected to hold MeshAnimator instances.
                List<SequencePart> myParts = entity.a<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId).MeshAnimator().getParts();
                if (searchFoolName) {
                    for (int i = 0; i < myParts.Count; i++) {
                        // Every part with an equal name is changed, not just the first one found.
                        if (myParts[i].mySequenceName == Str.create(myPartName)) {
                            var meshAnimator = (MeshAnimator)myParts[i].mySequencePart;
                            if (isRandomFPS) {
                                // The frame rate for mySequence comes from randomNormal(10, 20)
                                // and is set before the sequence switch.
                                meshAnimator.setSequenceFPS(mySequence, NIMathUtils.randomNormal(10, 20));
                            }
                            if (!Str.isNullOrEmpty(mySequence)) {
                                meshAnimator.setSequence(mySequence, SequenceSwitchType.Normal);
                            }
                            // Visibility is applied even when no sequence is configured; with the
                            // default show = true a matched part is made active.
                            meshAnimator.setActive(isShow);
                        }

                    }
                }
                else {
                    for (int i = 0; i < myParts.Count; i++) {
                        // This is a substring test, so an empty partName matches every part.
                        if (myParts[i].mySequenceName.ToString().Contains(myPartName)) {
                            var meshAnimator = (MeshAnimator)myParts[i].mySequencePart;
                            if (isRandomFPS) {
                                meshAnimator.setSequenceFPS(mySequence, NIMathUtils.randomNormal(10, 20));
                            }
                            if (!Str.isNullOrEmpty(mySequence)) {
                                meshAnimator.setSequence(mySequence, SequenceSwitchType.Normal);
                            }
                            meshAnimator.setActive(isShow);
                        }

                    }
                }
            }

            // Completion runs synchronously on both the passed and failed condition paths.
            complete.Invoke();
        }
    }
}
