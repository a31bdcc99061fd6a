/*
 * Fills the level briefing window from the current TaltedexLevel. onCreated caches the title,
 * description and start button, and measures the vertical gap between the bottom of the title and
 * the description in the layout. initialize writes the level title, the optional window title and
 * description, the icon and up to four task lines. It then moves the description so that the
 * measured gap is kept when the title's text height changes. The start button only hides the
 * window.
 */
namespace taltedex.ui
{
    using Application;
    using ni.game.based;
    using ni.game.based.text;
    using ni.game.based.ui;
    using ni.ui;
    using ni.utils.str;
    using UnityEngine;

    public class LevelStartWindow : UIWindowBase
    {
        TextObjectTMP myDescriptionTitle;
        TextObjectTMP myDescriptionText;
        /// <summary>
        /// Layout position of the description; initialize keeps its x and z and replaces only y.
        /// </summary>
        Vector3 myDescriptionTextPosition;

        NIButtonMesh myStartButton;

        /// <summary>
        /// Layout gap: title y minus title text height minus description y, read once from the
        /// loaded layout.
        /// </summary>
        float myHeigthBetweenLines;

        protected override void onCreated()
        {
            base.onCreated();

            myDescriptionTitle = getChildByName<TextObjectTMP>("DescriptionTitle");
            myDescriptionText = getChildByName<TextObjectTMP>("DescriptionText");

            if (myDescriptionText != null)
            {
                myDescriptionTextPosition = myDescriptionText.transform.localPosition;

                if (myDescriptionTitle != null)
                {
                    // The gap is measured only when both texts exist, matching the guard around
                    // its use in initialize.
                    myHeigthBetweenLines = myDescriptionTitle.transform.localPosition.y - myDescriptionTitle.getTextHeight() - myDescriptionTextPosition.y;
                }
            }

            myStartButton = getChildByName<NIButtonMesh>("StartButton");
            if (myStartButton != null)
            {
                myStartButton.addListener((b) =>
                {
                    hideNow();
                });
            }
        }

        public void initialize()
        {
            TaltedexLevel level = LevelObject.getLevelObject() as TaltedexLevel;
            if (level != null)
            {
                myStartButton.setEnabled(true);
                // The heading uses the localized "%level_number%" pattern with the level's display
                // title as argument {0}.
                this.setTextAsIs("Title", string.Format(Game2.LocaleSource.getText(Str.create("%level_number%")), EELevelObject.getLevelTitle(level.getLevelNum())));

                if (myDescriptionTitle != null)
                {
                    string widnowTitle = level.getLevelWindowTitle();
                    // A null or empty window title leaves the layout's title text in place.
                    if (string.IsNullOrEmpty(widnowTitle) == false)
                    {
                        myDescriptionTitle.setText(widnowTitle);
                    }
                }
                    
                if (myDescriptionText != null)
                {
                    string title_text = level.getLevelWindowDescription();
                    if (string.IsNullOrEmpty(title_text) == false)
                    {
                        myDescriptionText.setText(title_text);
                    }
                    if (myDescriptionTitle != null)
                    {
                        // The description's y is recomputed from the new title height: with title
                        // y 1.0, height 0.3 and gap 0.1, the description goes to 0.6.
                        myDescriptionText.transform.localPosition = TransformUtils.ys(myDescriptionTextPosition,
                            myDescriptionTitle.transform.localPosition.y - myDescriptionTitle.getTextHeight() - myHeigthBetweenLines);
                    }
                }

                {
                    MeshAnimatorObject icon = getChildByName<MeshAnimatorObject>("Icon");
                    if (icon != null)
                    {
                        Str levelWindowIcon = level.getLevelWindowIcon();
                        if (Str.isNullOrEmpty(levelWindowIcon) == false)
                        {
                            icon.setMesh(levelWindowIcon);
                        }
                        else
                        {
                            // Without a configured icon, the name is built from the level number,
                            // for example level 5 gives "levelbriefingico5".
                            icon.setMesh(Str.create("levelbriefingico" + level.getLevelNum().ToString()));
                        }
                    }
                }

                int tasksCount = level.getTasksCount();
                // There are exactly four task slots; slots at or past the task count are hidden,
                // and tasks past the fourth are not shown.
                for (int i = 0; i < 4; i++)
                {

                    TextObjectTMP taskText = getChildByName<TextObjectTMP>("TaskText" + i);
                    MeshAnimatorObject taskIcon = getChildByName<MeshAnimatorObject>("TaskIcon" + i);

                    if (i < tasksCount)
                    {
                        Task task = level.getTask(i);

                        string localeizedName = Game2.LocaleSource.get(task.getLocalizedName());
                        // A localized name with a {0} placeholder gets the first sub-condition's
                        // value, formatted as an integer.
                        if (localeizedName.Contains("{0}") == true)
                        {
                            string text = string.Format(localeizedName, StringUtils.formatAsInt(task.getSubCondition(0).getValue()));

                            taskText.setText(text);
                        }
                        else
                        {
                            taskText.setText(localeizedName);
                        }
                    }

                    taskText.setActive(i < tasksCount);
                    taskIcon.setActive(i < tasksCount);
                }
            }
        }
    }
}
