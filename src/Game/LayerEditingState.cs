using System.Collections.Generic;
using UnityEngine;
using ni.game.based;
using EditorEvents;
using Behaviours;
using Gameplay;
using App.Trees;

namespace Game
{
    // Класс хранящий информацию о редактировании слоев.
    public static class LayerManager
    {
        // Ячейка, в которой хранится номер активного слоя.
        static int currentLayer;

        // Метод получает активный слой.
        public static int GetCurrentLayer()
        {
            // No range check is made here or in SetCurrentLayer, so any int can become the active
            // layer.
            return currentLayer;
        }

        // Метод устанавливает активный слой.
        public static void SetCurrentLayer(int layer, bool refreshWindow = true)
        {
            currentLayer = layer;
            // The editor window is refreshed only when it is of kind WindowKind.B. Pass false to
            // change the layer without any refresh.
            if (refreshWindow && global::Gameplay.LevelEditor.EditorWindow.G() == WindowKind.B)
            {
                global::Gameplay.LevelEditor.EditorWindow.g();
            }
        }

        // Этот метод вызывается при инициализации карты. При загрузке карты все слои видимы и не заморожены.
        public static void RefreshLayers()
        {
            for (int i = 0; i < global::Application.Configuration.GetLayersNumber(); i++)
            {
                // This only resets the stored flags. Colliders and active state of entities
                // already on the map are left as they are.
                visibleLayers.B(i, true);
                frozenLayers.B(i, false);
            }
        }


        // Методы, отвечающие за контроль заморозки слоя.
        #region Frozen
        // Этот метод возвращает информацию о том, заморожен ли данный слой.
        public static bool IsLayerFrozen(int layer)
        {
            return frozenLayers.b(layer);
        }

        // Метод возвращает информацию о том, заморожен ли активный слой.
        public static bool IsCurrentLayerFrozen()
        {
            return IsLayerFrozen(currentLayer);
        }

        // Метод возвращает информацию о том, можно ли работать с активным слоем.
        public static bool IsCurrentLayerSelectable()
        {
            // A layer counts as workable only if it is both unfrozen and visible.
            return !IsLayerFrozen(currentLayer) && IsLayerVisible(currentLayer);
        }

        // Метод переносит выделенные сущности в переданный слой и применяет к ним заморозку и видимость этого слоя.
        public static void MoveEntitiesToLayer(int layer)
        {
            List<GameEntity> entities = SelectionManager.GetAll();
            // This is a direct cast, so it throws if the level object is not an EELevelObject. The
            // setters below use "as" and return quietly instead.
            EELevelObject lo = (EELevelObject)LevelObject.getLevelObject();
            foreach (GameEntity entity in entities)
            {
                lo.changeEntityLayer(layer, entity);

                // The layer is changed first, and then the entity takes on the target layer's
                // frozen and visible state. Its old layer's state is not kept.
                SetEntityFrozen(entity, IsLayerFrozen(layer));
                SetEntityVisible(entity, IsLayerVisible(layer));
            }
        }

        // Метод загружает из настроек, какие слои заморожены и скрыты.
        public static void LoadLayerSettings()
        {
            string cur_level_number = LevelObject.getLevelObject().getLevelNum().ToString();
            for (int layer = 0; layer < global::Application.Configuration.GetLayersNumber(); layer++)
            {
                // A missing key means frozen, so layers with no stored setting load frozen. For
                // level 3, layer 0 the key is "Level3_FreezeLayer0".
                bool freeze = LevelEditorConfig.GetBool("Level" + cur_level_number + "_FreezeLayer" + layer, true);
                SetLayerFrozen(layer, freeze);
            }

            for (int layer = 0; layer < global::Application.Configuration.GetLayersNumber(); layer++)
            {
                // A missing key means shown. The stored value means hidden, so it is negated
                // before being applied.
                bool hide = LevelEditorConfig.GetBool("Level" + cur_level_number + "_HideLayer" + layer, false);
                SetLayerVisible(layer, !hide);
            }
        }

        // Метод устанавливает заданному слою заморозку.
        public static void SetLayerFrozen(int layer, bool frozen)
        {
            EELevelObject lvl = LevelObject.getLevelObject() as EELevelObject;
            if (lvl == null)
                return;

            // The flag is recorded only when the level object is an EELevelObject. Otherwise it
            // stays as it was.
            frozenLayers.B(layer, frozen);
            List<GameEntity> entities = lvl.getEntities(layer);
            for (int i = entities.Count - 1; i >= 0; i--)
            {
                SetEntityFrozen(entities[i], frozen);
            }
        }

        // Метод устанавливает конкретной сущности заморозку: у замороженной сущности убирается коллайдер.
        public static void SetEntityFrozen(GameEntity entity, bool frozen)
        {
            TransformComponent transform = entity.a<TransformComponent>(TransformComponent.TransformComponentTypeId);
            if (transform != null)
            {
                BaseObject target = transform.Target();
                if (frozen == true)
                    target.removeCollider();
                else
                    target.addCollider(null);
            }

            SpotComponent save = entity.a<SpotComponent>(SpotComponent.SpotComponentTypeId);
            if (save != null)
            {
                Spot spot = save.Spot;
                if (frozen == true)
                    spot.removeCollider();
                else
                    spot.addCollider();
            }
        }
        #endregion


        // Методы, отвечающие за контроль видимости слоя
        #region Visible
        // Метод возвращает информацию о том, виден ли данный слой.
        public static bool IsLayerVisible(int layer)
        {
            return visibleLayers.b(layer);
        }

        // Метод возвращает информацию о том, виден ли активный слой.
        public static bool IsCurrentLayerVisible()
        {
            return IsLayerVisible(currentLayer);
        }

        // Метод устанавливает заданному слою видимость.
        public static void SetLayerVisible(int layer, bool value)
        {
            EELevelObject lvl = LevelObject.getLevelObject() as EELevelObject;
            if (lvl == null)
                return;

            visibleLayers.B(layer, value);
            List<GameEntity> entities = lvl.getEntities(layer);
            for (int i = entities.Count - 1; i >= 0; i--)
            {
                SetEntityVisible(entities[i], value);
            }
        }

        // Метод устанавливает конкретной сущности видимость.
        public static void SetEntityVisible(GameEntity entity, bool visible)
        {
            SpotComponent save = entity.a<SpotComponent>(SpotComponent.SpotComponentTypeId);
            if (save != null)
            {
                // A spot is shown only if its layer is visible and the global spot checkbox is on,
                // which defaults to true.
                save.Spot.setActive(visible && LevelEditorConfig.GetBool("GlobalShowSpotsCheckbox", true));
                // An entity with a spot returns here, so its transform target's active state is
                // not changed.
                return;
            }
            TransformComponent transform = entity.a<TransformComponent>(TransformComponent.TransformComponentTypeId);
            if (transform != null)
            {
                transform.Target().setActive(visible);
                return;
            }
        }

        // Метод замораживает сущности всех слоев.
        public static void UnfreezeAllEntities()
        {
            var le = LevelObject.getLevelObject() as EELevelObject;
            if (le == null)
                return;
            
            for (int i = 0; i < global::Application.Configuration.GetLayersNumber(); i++)
            {
                List<GameEntity> entities = le.getEntities(i);
                for (int j = entities.Count - 1; j >= 0; j--)
                {
                    SetEntityFrozen(entities[j], true);
                }
            }
        }
        #endregion

        // Видимость и заморозка слоев
        private static readonly IndexedList<bool> visibleLayers = new IndexedList<bool>(8);

        private static readonly IndexedList<bool> frozenLayers = new IndexedList<bool>(8);

    }
}
