/*
 * Map window and its factory. On creation it wires the scrollable background, the faith-in-gods
 * counter, the progress text, the level buttons, the achievement buttons, the play button and the
 * Olympic village button. The three popups (level info, achievement, Olympic village) are static:
 * the first map instance creates and parks them, and later instances reuse them. Every creation
 * and every destroy hides them. The level popup follows its button each frame through the static
 * transform and offset flag set on hover. A listener on the tutorial variable suppresses the
 * achievement and village popups while a tutorial is active, and it is removed on destroy.
 */
using Application;
using App.Events;
using Behaviours;
using TweenManager = Application.TweenManager;
using EditorEvents;
using Gameplay;
using taltedex.logic;
using taltedex.ui.extra;
using ni.animation.mesh;
using ni.camera;
using ni.events;
using ni.game.based;
using ni.game.based.text;
using ni.game.based.ui;
using ni.game.logic;
using ni.ui;
using ni.utils;
using ni.utils.calc;
using ni.utils.math;
using ni.utils.str;
using System;
using UnityEngine;

namespace taltedex.ui {
    /**
     * Фабрика карты Гермеса.
     */
    public class TaltedexMapWindowFabric : BaseObjectFabric<TaltedexMapWindow> {
        public TaltedexMapWindowFabric() : base(false, true) {}
    }

    /**
     * Класс карты Гермеса.
     */
    public class TaltedexMapWindow : MapWindow {

        /// <summary>
        /// Icon names of the six achievement buttons. Each name also forms the hover text key
        /// "%name%". Except for bonusButton4Icon, each also forms the large mesh name by appending
        /// "icolarge".
        /// </summary>
        private static readonly Str bonusButton0Icon = Str.create("saga1");
        private static readonly Str bonusButton1Icon = Str.create("saga2");
        private static readonly Str bonusButton2Icon = Str.create("saga3");
        private static readonly Str bonusButton3Icon = Str.create("saga4");
        private static readonly Str bonusButton4Icon = Str.create("signet");
        private static readonly Str bonusButton5Icon = Str.create("sheme");

        /**
         * Задняя карта
         */
        private BaseObject myBackMap;
        /**
         * Объект окна со счетчиком веры в богов на карте
         */
        private FaithInGodsPanel myFaithInGodsPanel;
        /**
         * Объект со счетчиком найденных предметов на карте
         */
        private NIContainer myItemsFoundContainer;
        /**
         * Объект с нижней панели (back0)
         */
        private Multiline myButtonsBack0;
        /**
         * Объект с описанием прогресса прохождения
         */
        private TextObjectTMP myInfoText;
        /**
         * Всплывающее окно с описанием кнопки-достижения на карте
         */
        private static BonusButtonInfoPopup myBonusButtonInfoPopup;
        /**
         * Всплывающее окно с описанием кнопки-Олимпийской деревни на карте
         */
        private static BonusButtonInfoPopup myOlympicVillageButtonInfoPopup;

        /**
         * Всплывающее окно с описанием уровня
         */
        protected static MapInfoPopup myMapInfoPopup;

        /**
         * Трансформ кнопки, к которой привязано всплывающее окно уровня
         */
        private static Transform myTransformForPopup;

        /// <summary>
        /// Cleared while the tutorial variable is positive. It gates the achievement and village
        /// hover popups but not the level popup.
        /// </summary>
        private bool myIsBonusButtonInfoPopupShowEnabled = true;
        
        // Иконки уровней на карте
        private Str myMapIconOpen = Str.create("mapico0");
        private Str myMapIconLocked = Str.create("mapico1");

        /**
         * Возвращает название иконки карты для открытых уровней.
         */
        protected override Str mapIconOpen {
            get {
                return myMapIconOpen;
            }
        }

        /**
         * Возвращает название иконки карты для закрытых уровней.
         */
        protected override Str mapIconLocked {
            get {
                return myMapIconLocked;
            }
        }

        /**
         * Возвращает название ресурса точки на карте.
         */
        protected override string mapIconName {
            get {
                return "mapbtn";
            }
        }

        /// <summary>
        /// Localized template passed to string.Format with the passed-level count and the total
        /// level count as its two arguments.
        /// </summary>
        private static readonly Str PASSED_LEVELS = Str.create("%PASSED_LEVELS%");

        /**
         * Выполнение при создании.
         */
        protected override void onCreated() {
            base.onCreated();

            // Задаем scrollable для заднего фона карты
            MeshAnimatorObject backMapMeshAnimator = getChildByName<MeshAnimatorObject>("BackMap");
            if (backMapMeshAnimator != null) {
                // The BackMap animator becomes the scrollable layer; initBack later positions it
                // through setScrollableLayerPosition.
                setLayerScrollable(backMapMeshAnimator, 25.6f, 20.48f);
            }

            // Задний фон карты
            myBackMap = getChildByName<BaseObject>("BackMap");

            // Нижний фон карты
            myButtonsBack0 = getChildByName<Multiline>("ButtonsBack0");
            // Нижняя панель с описанием прогресса прохождения
            myInfoText = getChildByName<TextObjectTMP>("InfoText");

            // Создаем окно со счетчиком веры в богов на карте
            myFaithInGodsPanel = Game2.Windows.createAsControl<FaithInGodsPanel>("LevelFaithInGodsPanel");
            myFaithInGodsPanel.loadFromFile(TaltedexStrings.str_LevelFaithInGodsPanelPath);
            // The counter sits at z -0.4 relative to the map; its position is re-applied on every
            // screen size change.
            addChild(myFaithInGodsPanel, new Vector3(0, 0, -0.4f));
            int faithInGodsValue = TaltedexLogicHelper.getFaithInGodsAmount();
            myFaithInGodsPanel.setFaithInGodsValue(StringUtils.formatInt(faithInGodsValue));
            myFaithInGodsPanel.setPosition();

            setLogoPosition();
            TaltedexUIHelper.setMapBottomPanelPositionAndSize(myButtonsBack0, myInfoText);

            // Инициализация всплывающего окна
            if (myMapInfoPopup == null) {
                // Created only by the first map instance and parked with Game2, so it outlives
                // this window and is shared by later maps.
                myMapInfoPopup = createObject<MapInfoPopup>();
                myMapInfoPopup.initialize(BalanceValues.getLeftBorder(), BalanceValues.getRightBorder(), 0.25f);
                Game2.ParkObject(myMapInfoPopup);
            }
            // Hidden on every creation so a popup left open by a previous map instance does not
            // carry over.
            myMapInfoPopup.hidePopup(true);

            // Инициализация всплывающего окна кнопок-достижений
            if (myBonusButtonInfoPopup == null) {
                myBonusButtonInfoPopup = createObject<BonusButtonInfoPopup>();
                myBonusButtonInfoPopup.initialize(BalanceValues.getLeftBorder(), BalanceValues.getRightBorder(), 0.25f);
                Game2.ParkObject(myBonusButtonInfoPopup);
            }
            myBonusButtonInfoPopup.hidePopup(true);

            // Инициализация всплывающего окна кнопки-Олимпийской деревни
            if (myOlympicVillageButtonInfoPopup == null) {
                myOlympicVillageButtonInfoPopup = createObject<BonusButtonInfoPopup>();
                myOlympicVillageButtonInfoPopup.name = "OlympicVillageButtonInfoPopup";
                myOlympicVillageButtonInfoPopup.initialize(BalanceValues.getLeftBorder(), BalanceValues.getRightBorder(), 0.25f);
                Game2.ParkObject(myOlympicVillageButtonInfoPopup);
            }
            myOlympicVillageButtonInfoPopup.hidePopup(true);

            // Reset so a new map accepts one play press; the flag also blocks level hover popups
            // once play is pressed.
            myIsPlayButtonPressed = false;

            // Инициализация позиции сцены
            initBack();

            // Отображение информации о прогрессе прохождения
            string infoText = Game2.Platform.getString(PASSED_LEVELS);
            // Информация о пройденных уровнях
            infoText = string.Format(infoText, 
                StringUtils.formatAsInt(LogicHelper.getPassedLevelsCount()), 
                (LogicHelper.isExtraMode() ? Configuration.GetExtraLevelsNumber() : Configuration.GetLevelsNumber()).ToString()
            );
            // Example: with 12 passed levels and 50 total, "12" and "50" fill the template. In
            // extra mode the total comes from the extra level count.
            myInfoText.setTextAsIs(infoText);
             
            // Must be set before the button loop, because setLevelButtonState and initBonusButton
            // compare level numbers against it.
            myFirstNotPassedLevel = LogicHelper.getFirstNotPassedLevel();
            // Цикл по именам кнопок карты
            forEachChildren<NIButtonMesh>((BaseObject child) => {
                // Only children whose names start with PlayLevelButton are treated as level
                // buttons; setLevelButtonState parses the trailing digits as the level number.
                if (child.name.StartsWith("PlayLevelButton")) {
                    setLevelButtonState((NIButtonMesh)child);
                }
                return true;
            }, true);

            myItemsFoundContainer = getChildByName<NIContainer>("ItemsContainer");
            if (myItemsFoundContainer != null) {
                // Инициализация кнопок-достижений
                initBonusButton("BonusButton0", bonusButton0Icon, 21);
                initBonusButton("BonusButton1", bonusButton1Icon, 29);
                initBonusButton("BonusButton2", bonusButton2Icon, 37);
                initBonusButton("BonusButton3", bonusButton3Icon, 43);
                initBonusButton("BonusButton4", bonusButton4Icon, 46);
                initBonusButton("BonusButton5", bonusButton5Icon, 47);
                setItemsFoundContainerPosition(); // Позиция кнопок-достижений
            }

            // Добавляем событие нажатия кнопки
            NIButtonMesh btn = getChildByName<NIButtonMesh>("PlayButton");
            if (btn != null) {
                btn.addListener((NIButtonBaseMesh pBtn) => {
                    // The first press locks all buttons and starts the level chosen by
                    // LogicHelper; any later press does nothing.
                    if (!myIsPlayButtonPressed) {
                        myIsPlayButtonPressed = true;

                        // Блокируем все кнопки
                        lockAllButtons();

                        (Game2.GetBootManager() as TaltedexBootManager).playLevel(LogicHelper.getLevelToPlay().ToString());
                    }
                });
            }

            // Кнопка Олимпийской деревни
            NIButtonMesh olympicVillageButton = getChildByName<NIButtonMesh>("OlympicVillageButton");
            if (olympicVillageButton != null) {
                // Кнопка доступна в режиме отладки, в extra-режиме
                // и после прохождения всех уровней
                bool isOlympusAvailable = false;
                // Всегда в режиме отладки
                if (Configuration.GetDebugMode()) {
                    isOlympusAvailable = true;
                }
                // Всегда для extra-режима
                else if (LogicHelper.isExtraMode()) {
                    isOlympusAvailable = true;
                }
                // После прохождения всех уровней
                else {
                    // Outside debug and extra modes, the button is enabled once the first not
                    // passed level reaches the level count, meaning no earlier level is left
                    // unpassed.
                    if (BalanceValues.getLevelCount() <= LogicHelper.getFirstNotPassedLevel()) {
                        isOlympusAvailable = true;
                    }
                }
                // Availability is decided once here and captured by the closures below; it is not
                // re-evaluated while this map stays open.
                olympicVillageButton.setEnabled(isOlympusAvailable);

                olympicVillageButton.addOnHoverEnterDelegate(delegate () {
                    // Hovering locks map scrolling and leaving unlocks it, so the map does not
                    // move under the pointer over the button.
                    setScrollLocked(true);

                    if (myIsBonusButtonInfoPopupShowEnabled == true) {
                        // The text key depends on availability, so the hover text differs when the
                        // button is unavailable.
                        myOlympicVillageButtonInfoPopup.setTexts(isOlympusAvailable ? "%olympic_village%" : "%olympic_village_unavailable%");
                        Vector3 position = olympicVillageButton.transform.position;
                        // The popup is anchored 2 units below the button in world space.
                        myOlympicVillageButtonInfoPopup.showPopup(new Vector3(
                            position.x,
                            position.y - 2,
                            position.z
                        ));
                    }
                });
                olympicVillageButton.addOnHoverLeaveDelegate(delegate () {
                    setScrollLocked(false);

                    myOlympicVillageButtonInfoPopup.hidePopup(false);
                });

                // The fade tween starts only after the window load event, and only for an
                // available button.
                this.listenEvents<UIWindowLoadedEvent>((UIWindowLoadedEvent evt) => {
                    // Добавляем анимацию на кнопку-Олимпийскую деревню, если она есть и доступна на данной карте
                    if (olympicVillageButton != null && isOlympusAvailable) {
                        // Анимируемый меш
                        MeshAnimator olympusMeshAnimator = olympicVillageButton.myMeshAnimator;
                        // Твин прозрачности
                        ITween tween = Tweens.CreateChildAlphaFadeTween(olympusMeshAnimator, false);
                        TweenManager.play(tween);

                        // Останавливаем и уничтожаем твин при выходе из карты
                        olympicVillageButton.addDestroyHandler(new HookHandler(() => {
                            if (olympusMeshAnimator.isAlive()) {
                                tween.Start(false);
                                tween.destroy(false);
                            }
                        }));
                    }
                });
            }

            // Слушатель скрытия всплывающих окон карты при начале туториала
            CalcVarBase tutorialVar = Game2.MainLogic.getVariable(SystemStrings.str_IsTutorialActive);
            // The listener id is kept so the destroy handler can unregister it; otherwise the
            // listener would keep referring to this destroyed window.
            ulong tutorialVarListenerId = tutorialVar.addValueListener((CalcVarBase calcVar, float oldValue, float newValue) => {
                // Any positive value means a tutorial is active. All three popups are hidden, and
                // hover popups stay suppressed until the value drops to zero or below.
                if (TypeConvert.asFloat(newValue) > 0) {
                    // Скрываем всплывающие окна
                    myMapInfoPopup.hidePopup(true);
                    myBonusButtonInfoPopup.hidePopup(true);
                    myOlympicVillageButtonInfoPopup.hidePopup(true);
                    myIsBonusButtonInfoPopupShowEnabled = false;
                } else {
                    myIsBonusButtonInfoPopupShowEnabled = true;
                }
            });

            // Обработчик при уничтожении окна
            addDestroyHandler(new HookHandler(() => {
                // Скрываем всплывающие окна
                myMapInfoPopup.hidePopup(true);
                myBonusButtonInfoPopup.hidePopup(true);
                myOlympicVillageButtonInfoPopup.hidePopup(true);

                tutorialVar.removeValueListener(tutorialVarListenerId);
            }));
        }

        /**
         * Устанавливает состояния кнопки уровня.
         * @param b Кнопка
         */
        protected override void setLevelButtonState(NIButtonMesh b) {
            // After the base state, the button is specialized by level number. The level to play
            // gets a special icon, a clone of its old mesh that mirrors its state, and a deferred
            // highlight. Levels past the first not passed one are locked. Every parsed level gets
            // hover handlers that show and hide the shared level popup.
            base.setLevelButtonState(b);

            // "PlayLevelButton" has 15 characters, so "PlayLevelButton7" yields "7". A non-numeric
            // suffix leaves levelNum at 0, and the button gets no extra handling.
            string strLevelNum = b.name.Substring(15);
            int levelNum = 0;
            Int32.TryParse(strLevelNum, out levelNum);
            if (levelNum > 0) {
                if (levelNum == myLevelToPlay) {
                    // Текущий доступный к прохождению уровень
                    
                    // Кнопка
                    NIButtonMesh cloneButton = createObject<NIButtonMesh>();
                    cloneButton.setMesh(b.getResName());
                    cloneButton.clearHoverCollider();
                    
                    b.setMesh(str_taltedexMapIco);
                    b.addChild(cloneButton, new Vector3(0, 0, 0.001f));
                    // Every state change of the button is copied to the clone, so both react
                    // together to hover and press.
                    b.addOnSetStateDelegate(delegate (NIButtonStates prevState, NIButtonStates state) {
                        cloneButton.setState(state);
                    });

                    // Выделение текущего уровня
                    Game2.UpdateLoop.delayedAction(0, () => {
                        // Выделялка выбранной кнопки
                        GameEntity highlightButton = EELevelObject.createEntityForAnimator(str_highlightName, SystemStrings.str_idle0);
                        highlightButton.get<AnimationComponent>(AnimationComponent.TypeId).IsSuspended(false);

                        // Координаты относительно заднего бэка для выделялки
                        TransformComponent b_data = b.TransformDataComponent;
                        TransformComponent p_data = highlightButton.get<TransformComponent>(TransformComponent.TransformComponentTypeId);
                        // Parented to the back map rather than the button, at the button's
                        // position offset by -0.02 x, -0.45 y and +0.001 z, then scaled to 1.2.
                        // This way it moves with the scrollable background.
                        myBackMap.addChild(p_data.Target(),
                            new Vector3(
                                b_data.PosX - 0.02f,
                                b_data.PosY - 0.45f,
                                b_data.PosZ + 0.001f));
                        highlightButton.get<TransformComponent>(TransformComponent.TransformComponentTypeId).SetScale(1.2f, 1.2f);
                    }, "highlight button");
                } else if (levelNum > myFirstNotPassedLevel) {
                    // Уровень заблокирован, если не включены режим отладки и чит-режим
                    if(!Configuration.GetDebugMode() || !Configuration.GetCheatMode()) {
                        b.setMesh(mapIconLocked);
                        b.setEnabled(false);
                        // The title text child, whose name is built from the level title, and the
                        // stars icon are hidden as well; the null-conditional calls tolerate
                        // either child being missing.
                        b.getChildByName("PlayLevelText" + EELevelObject.getLevelTitle(levelNum).ToString())?.setActive(false);
                        b.getChildByName("starsIcon")?.setActive(false);
                    }
                }
                b.addOnHoverEnterDelegate(delegate () {
                    // Any open level popup is hidden first; a new one is shown only if play has
                    // not been pressed.
                    myMapInfoPopup.hidePopup(true);
                    if (!myIsPlayButtonPressed) {
                        myMapInfoPopup.setTexts(levelNum);
                        // Stored statically so onUpdateEvent keeps the popup attached to this
                        // button while the map scrolls.
                        myTransformForPopup = b._sys_transform;
                        Vector3 position = b._sys_transform.position;
                        // The current-level button wears the special icon, so its popup is lifted
                        // 0.7 higher. The flag carries that choice to onUpdateEvent, and z is
                        // fixed at 100 in both places.
                        isTaltedexButton = str_taltedexMapIco == b.getResName();
                        if (isTaltedexButton) {
                            myMapInfoPopup.showPopup(new Vector3(
                                position.x,
                                position.y + 0.7f,
                                100
                            ));
                        } else {
                            myMapInfoPopup.showPopup(new Vector3(
                                position.x,
                                position.y,
                                100
                            ));
                        }
                    }
                });
                b.addOnHoverLeaveDelegate(delegate () {
                    myMapInfoPopup.hidePopup(false);
                });
            }
        }

        /**
         * Устанавливает состояния звезд кнопки уровня.
         * @param button Кнопка
         * @param levelNum Номер уровня
         */
        protected override void setStars(NIButtonBaseMesh button, int levelNum) {
            // Количество звезд
            int starCount = Game2.Persistence.getInt(Game2.GetCurrentModeName() + "_STARS_LEVEL_" + levelNum);
            // Кадр звезд
            MeshAnimatorObject starsMeshAnimator = button.getChildByName<MeshAnimatorObject>("starsIcon");
            // Reads a per-mode key such as "<mode>_STARS_LEVEL_3" and uses the count directly as
            // the frame index, so 2 stars shows frame 2. The base implementation is not called.
            if (starsMeshAnimator != null) {
                starsMeshAnimator.setFrame(starCount);
            }
        }

        /**
         * Устанавливает позицию логотипа карты.
         */
        protected override void setLogoPosition() {
            TaltedexUIHelper.setLogoPosition(getLogo());
        }

        /**
         * Выполняется при изменении размера окна.
         * @param evt Событие
         */
        protected override void onChangeScreenSize(ScreenResolutionAppliedEvent evt) {
            // After the base handling, it re-anchors the counter, the achievement container and
            // the bottom panel, then scrolls back to the level to play.
            base.onChangeScreenSize(evt);

            myFaithInGodsPanel.setPosition();
            setItemsFoundContainerPosition();
            TaltedexUIHelper.setMapBottomPanelPositionAndSize(myButtonsBack0, myInfoText);
            initBack();
        }

        /**
         * Выполняется каждый кадр.
         */
        protected override void onUpdateEvent() {
            base.onUpdateEvent();

            // Runs while the popup is active in the hierarchy. myTransformForPopup is set on every
            // hover before showPopup, so it points at the last hovered button, and the position is
            // clamped between the camera's min and max X.
            if (myMapInfoPopup != null && myMapInfoPopup.isActiveDeeply()) {
                // Обновляем позицию всплывающего окна
                Vector3 curPosition = myTransformForPopup.position;
                if (isTaltedexButton) {
                    myMapInfoPopup.setPosition(new Vector3(
                        curPosition.x,
                        curPosition.y + 0.7f,
                        100
                    ), CameraUtils.getMinX(), CameraUtils.getMaxX());
                } else {
                    myMapInfoPopup.setPosition(new Vector3(
                        curPosition.x,
                        curPosition.y,
                        100
                    ), CameraUtils.getMinX(), CameraUtils.getMaxX());
                }
            }
        }

        /**
         * Инициализирует позицию задника.
         */
        private void initBack() {
            // The layer is scrolled to the negative of the level-to-play button's local position,
            // so a button at (3, -2) gives (-3, 2). Without such a button, the layer resets to (0,
            // 0).
            int levelToPlay = LogicHelper.getLevelToPlay();

            NIButtonMesh playLevelButton = getChildByName<NIButtonMesh>("PlayLevelButton" + levelToPlay);
            if (playLevelButton != null) {
                setScrollableLayerPosition(-playLevelButton.transform.localPosition.x, -playLevelButton.transform.localPosition.y);
            } else {
                setScrollableLayerPosition(0, 0);
            }
        }

        /**
         * Инициализирует кнопку-достижение.
         * @param buttonName Имя кнопки в контейнере кнопок-достижений
         * @param iconName Имя иконки
         * @param showAfterLevel Уровень, после которого открываются кнопки-достижения
         */
        private void initBonusButton(string buttonName, Str iconName, int showAfterLevel) {
            if (myItemsFoundContainer != null) {
                NIButtonMesh bonusButton = myItemsFoundContainer.getChildByName<NIButtonMesh>(buttonName);
                // Example: with threshold 21, the button shows once the first not passed level is
                // 22 or higher; debug mode shows all six.
                if (myFirstNotPassedLevel > showAfterLevel || Configuration.GetDebugMode()) {
                    bonusButton.setActive(true);
                    // Если это не печать, то добавляем к имени иконки "icolarge"
                    if (iconName != bonusButton4Icon) {
                        // Builds names such as "saga1icolarge"; bonusButton4Icon uses the fixed
                        // mesh name below instead.
                        bonusButton.setMesh(Str.create(iconName.String + "icolarge"));
                    } else {
                        bonusButton.setMesh(Str.create("signet$base"));
                    }
                    adjustItemIcon(bonusButton);

                    // Shown only while tutorials allow it. The popup text key is the icon name
                    // wrapped in percent signs, and the popup sits 1.8 left of the button and 1
                    // lower on z.
                    bonusButton.addOnHoverEnterDelegate(delegate () {
                        if (myIsBonusButtonInfoPopupShowEnabled == true) {
                            // Скрываем предыдущее пояснение
                            myBonusButtonInfoPopup.hidePopup(true);
                            // Показываем новое
                            myBonusButtonInfoPopup.setTexts("%" + iconName.String + "%");
                            Vector3 position = bonusButton.transform.position;
                            myBonusButtonInfoPopup.showPopup(new Vector3(
                                position.x - 1.8f,
                                position.y,
                                position.z - 1));
                        }
                    });
                    bonusButton.addOnHoverLeaveDelegate(delegate () {
                        myBonusButtonInfoPopup.hidePopup(false);
                    });
                } else {
                    bonusButton.setActive(false);
                }

                // The scroll-lock handlers are added to every achievement button, whether shown or
                // hidden.
                bonusButton.addOnHoverEnterDelegate(delegate () {
                    setScrollLocked(true);
                });
                bonusButton.addOnHoverLeaveDelegate(delegate () {
                    setScrollLocked(false);
                });
            }
        }

        /**
         * Подгоняет размер иконки внутрь кнопки.
         * @param button Кнопка
         */
        private void adjustItemIcon(NIButtonMesh button) {
            // Fits the icon into a 0.8 by 0.8 box while keeping its aspect ratio: a size of 1.6 by
            // 0.4 gives min(0.5, 2) = 0.5. The frame's bounds centre, scaled by the same factor,
            // is negated to centre the icon, and both the Unity transform and the
            // TransformDataComponent get the same values.
            Bounds aabb = button.myMeshAnimator.calculateFrameAABB();
            Vector3 aabbSize = button.getAABBSize();
            float scale = Mathf.Min(0.8f / aabbSize.x, 0.8f / aabbSize.y);
            button.transform.localScale = new Vector3(scale, scale, 1f);
            button.TransformDataComponent.SetScale(scale, scale);
            button.transform.localPosition = new Vector3(-aabb.center.x * scale, -aabb.center.y * scale, -0.1f);
            button.TransformDataComponent.SetPosition(new Vector3(-aabb.center.x * scale, -aabb.center.y * scale, -0.1f));
        }

        /**
         * Устанавливает позицию счетчика подобранных на миссии предметов.
         */
        private void setItemsFoundContainerPosition() {
            if (myItemsFoundContainer != null) {
                // Pins the container 1.3 left of the camera's right edge, keeping its y and z.
                myItemsFoundContainer.transform.position = TransformUtils.getNewPositionX(myItemsFoundContainer.transform.position, CameraUtils.getMaxX() + itemContainerXOffset);
            }
        }

        private const float itemContainerXOffset = -1.3f;

        /**
         * Объект с анимацией выбранного уровня
         */
        private static readonly Str str_highlightName = Str.create("mapselector");
        /**
         * Иконка уровня Гермес
         */
        private static readonly Str str_taltedexMapIco = Str.create("mapico2");

        /// <summary>
        /// Static, like myTransformForPopup; it records whether the last hovered level button wore
        /// the current-level icon.
        /// </summary>
        private static bool isTaltedexButton = false;
    }
}
