/*
 * Shows a row of worker head icons, or a single head with an "x<count>" label once the count
 * exceeds the boot manager's maxWorkerIconsToShow. The icons are MeshAnimatorObjects in a
 * grow-only pool, placed in IconsContainer at fixed x steps. setIconsCount activates the first
 * icons it needs and centres the row, and setIconMesh grows the pool on demand before changing a
 * head's mesh. create loads the layout from data, and onCreated fetches the two named children
 * that setIconsCount relies on.
 */
using System.Collections.Generic;
using Application;
using ni.game;
using ni.game.based;
using ni.game.based.text;
using ni.game.tutorial;
using ni.utils.str;
using UnityEngine;

namespace ni.ui
{
    public class WorkerIconsTooltip : UIWindowBase
    {
        /// <summary>
        /// The pool never shrinks; surplus icons stay in the container as inactive children.
        /// </summary>
        private List<MeshAnimatorObject> myIcons = new List<MeshAnimatorObject>();
        /// <summary>
        /// Only icons created after a change to this name use it; existing icons keep their mesh.
        /// </summary>
        private Str myDefaultMeshName = Str.create("zombiinbase");
        private NIContainer myIconsContainer;
        private TextObjectTMP myWorkersAmountText;
    
        private static readonly Str str_WorkerIconsTooltipPath = Str.create("Data/Windows/WorkerIconsTooltip");
        /// <summary>
        /// Horizontal spacing between heads; each later head is also offset by -0.001 in z, giving
        /// overlapping heads distinct depths.
        /// </summary>
        private static float xOffset = 0.24f;
        private static float zOffset = -0.001f;

        protected override void onCreated()
        {
            myIconsContainer = getChildByName<NIContainer>("IconsContainer");
            myWorkersAmountText = getChildByName<TextObjectTMP>("WorkersAmountText");
            myWorkersAmountText.setActive(false);
        }

        public void setIconsCount(int iconsCount)
        {
            // Zero or a negative count hides the whole container; the icons keep their previous
            // active states.
            if (iconsCount <= 0)
            {
                myIconsContainer.setActive(false);
                return;
            }

            myIconsContainer.setActive(true);
            // Grows to the count when it is within the maximum, otherwise to the maximum; growPool
            // does nothing if the pool is already that large. With a maximum of 5 and an empty
            // pool, a count of 3 creates 3 icons, while a count of 9 creates 5 but shows only 1.
            if (iconsCount > myIcons.Count && iconsCount <= Game2.GetBootManager().maxWorkerIconsToShow)
            {
                growPool(iconsCount);
            }
            else
            {
                growPool(Game2.GetBootManager().maxWorkerIconsToShow);
            }

            // Holds the container's local position; only its y and z are reused below.
            Vector3 localScale = myIconsContainer.transform.localPosition;
            int iconCountToShow = 1;
            if (iconsCount <= Game2.GetBootManager().maxWorkerIconsToShow)
            {
                iconCountToShow = iconsCount;
                myWorkersAmountText.setActive(false);
                // Shifts the row left by half its width to centre it: 4 icons give x = -4 * 0.24 /
                // 2 = -0.48.
                myIconsContainer.transform.localPosition = new Vector3(-iconCountToShow * xOffset / 2, localScale.y, localScale.z);
            }
            else
            {
                myWorkersAmountText.setTextAsIs("x" + iconsCount);
                if(TutorialManager.isDarkenMode) myWorkersAmountText.darkenText(true);
                myWorkersAmountText.setActive(true);
                // When the count is over the limit, a single head and the count text are shown,
                // with the container at a fixed x of -0.32.
                myIconsContainer.transform.localPosition = new Vector3(-0.32f, localScale.y, localScale.z);

            }

            // Enable necessary amount of workers
            for (int i = 0; i < myIcons.Count; i++)
            {
                // Activates the first iconCountToShow icons and hides the rest; active icons are
                // darkened only in tutorial darken mode.
                bool activeState = i < iconCountToShow;
                myIcons[i].setActive(activeState);
                if(activeState && TutorialManager.isDarkenMode) myIcons[i].setDarken();
            }
        }

        public void setDefaultMeshName(Str meshName)
        {
            myDefaultMeshName = meshName; 
        }

        /// <summary>
        /// Grows the pool so the index exists: index 4 on a pool of 2 creates icons 2, 3 and 4,
        /// inactive and with the default mesh.
        /// </summary>
        public void setIconMesh(int index, Str meshName)
        {
            if (myIcons.Count <= index)
            {
                growPool(index + 1);
            }
            myIcons[index].setMesh(meshName);
        }

        /// <summary>
        /// Does nothing when size is not larger than the pool. Each new icon starts inactive at i *
        /// xOffset, so its position depends only on its index in the pool.
        /// </summary>
        public void growPool(int size)
        {
            for (int i = myIcons.Count; i < size; i++)
            {
                MeshAnimatorObject icon = createObject<MeshAnimatorObject>();
                icon.name = "WorkerHead";
                icon.setMesh(myDefaultMeshName);
                icon.setActive(false);
                myIcons.Add(icon);
                myIconsContainer.addChild(icon, new Vector3(i * xOffset, 0, i*zOffset));
            }
        }

        /// <summary>
        /// The control is created, its layout is loaded from data, and it is then parked with Game2
        /// before the caller receives it.
        /// </summary>
        public static WorkerIconsTooltip create()
        {
            WorkerIconsTooltip windows = Game2.Windows.createAsControl<WorkerIconsTooltip>("WorkerIconsTooltip");
            windows.loadFromFile(str_WorkerIconsTooltipPath);
            Game2.ParkObject(windows);
            return windows;
        }
    }
}
