/*
 * Pause window that adds a guide button. A press opens the single guide window with fog above the
 * pause window, but only while LevelObject.getLevelObject() returns an object; if the button is
 * absent, nothing is wired.
 */
using Application;
using taltedex.ui.extra;
using ni.events;
using ni.game.based;
using ni.game.based.ui;
using ni.ui;
using ni.utils.str;

namespace taltedex.ui {
    /**
     * Класс окна паузы.
     */
    public class TaltedexPauseWindow : PauseWindow {
        /// <summary>
        /// Layout path of the guide window, passed to openWindowWithFog on each press.
        /// </summary>
        private static readonly Str str_DataWindows_SingleGuideWindow = Str.create("Data/Windows/SingleGuideWindow");

        // Кнопка Руководство
        private NIButtonMesh myGuideButton;

        /**
         * Выполняется при создании окна.
         */
        protected override void onCreated() {
            base.onCreated();
            
            // Получаем кнопку "Руководство"
            myGuideButton = getChildByName<NIButtonMesh>("GuideButton");
            if (myGuideButton != null) {
                myGuideButton.addListener((NIButtonBaseMesh evt) => {
                    if (LevelObject.getLevelObject() != null) {
                        // Открываем окно руководства поверх окна паузы
                        Game2.Windows.openWindowWithFog<SingleGuideWindow>(str_DataWindows_SingleGuideWindow, WindowType.System, Tweens.CreateForegroundTween);
                    }
                });
            }
        }

    }
}
