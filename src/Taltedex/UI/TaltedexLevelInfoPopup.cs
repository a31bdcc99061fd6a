/*
 * Builds the "provides" row of the level info popup for one game object descriptor. It gathers
 * resource variables from a return-to-base feature, taken from the descriptor itself or else from
 * its actor-work feature. It adds at most one faith-in-gods variable from the work-completed
 * feature. If anything was gathered, it writes a header label and a row of icon and green value
 * pairs at index filledLines and returns true. Otherwise the row is left untouched and false is
 * returned, so the caller can reuse that index.
 */
using Gameplay;
using ni.events;
using ni.game.based;
using ni.game.logic;
using ni.ui;
using ni.ui.controls;
using ni.utils;
using ni.utils.str;
using ni.utils.math;
using UnityEngine;
using ni.utils.calc;
using System.Collections.Generic;
using ni.game.logic.features;
using ni.game.logic.actions;

namespace taltedex.ui {
    /**
     * Класс всплывающего окна с информацией о миссии.
     */
    public class TaltedexLevelInfoPopup : LevelInfoPopup {

        /**
         * Добавление строки предоставленных ресурсов.
         */
        protected override bool fillBasicResourceProvidesLine(FeatureCallbackRegistry gameObjectDescriptorComponent, int filledLines) {
            // Set only when at least one variable is added, so a true value also means vars is
            // non-empty.
            bool hasAdded = false;
            
            // Получаем фичу для получения ресурсов
            ReturnToBaseFeature feature = (ReturnToBaseFeature) gameObjectDescriptorComponent.descriptor.getFeature(SystemStrings.str_returnedToBase);
            // The descriptor's own feature wins; the actor-work sub-feature is consulted only when
            // the descriptor has none.
            if (feature == null) {
                // Проверяем под-фичу для получения ресурсов в фиче работы
                ActorWorkFeature actorWork = gameObjectDescriptorComponent.descriptor.getFeature(SystemStrings.str_actorWork) as ActorWorkFeature;
                if (actorWork != null) {
                    feature = (ReturnToBaseFeature) actorWork.getReturnedToBaseFeature();
                }   
            }
            List<CalcVarBase> vars = new List<CalcVarBase>();
            
            // Получаем ресурсы за возврат на базу, если они есть
            if (feature != null && !feature.HideInPopup) {
                ActionBase action = feature.getActionByType(SystemStrings.str_changeVariables);
                if (action != null) {
                    List<CalcVarBase> myVariables = ((ChangeVariablesAction) action).myVariables;
                    // Only the first change-variables action is read; an empty variable list adds
                    // nothing and leaves hasAdded false.
                    if (myVariables.Count > 0) {
                        hasAdded = true;
                        for (int i = 0; i < myVariables.Count; i++) {
                            vars.Add(myVariables[i]);
                        }
                    }
                }
            }
            
            // Получаем ресурсы за завершение работы, если есть
            FeatureBase workCompletedFeature = gameObjectDescriptorComponent.descriptor.getFeature(SystemStrings.str_workCompleted);
            if (workCompletedFeature != null) {
                List<ActionBase> actions = workCompletedFeature.getActionsByType(SystemStrings.str_changeVariables);
                // Both loops stop at the first faith-in-gods match, so only one such entry is
                // shown even if several actions carry it.
                bool hasFaithInGodsResources = false;
                
                for (int i = 0; i < actions.Count; i++) {
                    List<CalcVarBase> myVariables = (actions[i] as ChangeVariablesAction).myVariables;
                    for (int j = 0; j < myVariables.Count; j++) {
                        if(myVariables[j].getName() == TaltedexStrings.str_faithingods) {
                            vars.Add(myVariables[j]);
                            hasAdded = true;
                            hasFaithInGodsResources = true;
                            break;
                        }
                    }
                    if (hasFaithInGodsResources) break;
                }
            }

            if(hasAdded) {
                // Добавляем в данную строку заголовок "Предоставляет"
                NITextContainer feedback = getLabel(filledLines);
                // Заголовок по фиче или fallback
                if (feature != null && !feature.HideInPopup && !string.IsNullOrEmpty(feature.getPresentationName())) {
                    feedback.Text.setText(feature.getPresentationName());
                } else {
                    feedback.Text.setText("%resources_provides%");
                }
                feedback.applyAlignment();
                
                // Добавляем ресурсы в данную строку
                FormattedLine line = getLine(filledLines);
                for (int i = 0; i < vars.Count; i++) {
                    // Добавляем иконку в строку
                    CalcVarBase value = vars[i];
                    // Each variable gives one icon followed by its numeric value, so N variables
                    // add N icon and text pairs to the same line.
                    line.addIcon(value);
                    // Добавляем значение зеленым цветом
                    float val = TypeConvert.asFloat(value.getValue());
                    line.addText(val.ToString(), LevelInfoPopup.str_Green);
                }
                return true;
            }
            return false;
        }

    }
}
