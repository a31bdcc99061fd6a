/*
 * Displays a special resource's count and icon, with optional hover highlighting, an info popup
 * and a click event. The popup is a single static instance shared by every component: the first
 * onCreated creates and parks it, and each creation or destruction of a component hides it. The
 * hover and click handlers read the stored variable name when they fire, so setVarName must be
 * called before the user interacts with the icon.
 */
using Application;
using Gameplay;
using ni.animation;
using ni.events;
using ni.game.based;
using ni.game.based.text;
using ni.ui;
using ni.utils.str;
using UnityEngine;

namespace taltedex.ui

{

public class SpecialResourceComponent : UIWindowBase
{
    /// <summary>
    /// Tint set on icon and back while hovered. Leaving the icon restores
    /// RendererHolder.DefaultHSBA.
    /// </summary>
    private static readonly Vector4     hoverHSBA           = new Vector4(0, 0f, 0.3f, 1);
    /// <summary>
    /// Static and lazily created, so every component shows its text in the same popup.
    /// </summary>
    private static          MapInfoPopup mySpecialResourceInfoPopup;

    private TextObjectTMP   mySpecialResourceCount;
    private MeshAnimatorObject mySpecialResourceIcon;
    private MeshAnimatorObject mySpecialResourceBack;
    private Str             myVarName;

    protected override void onCreated()
    {
        mySpecialResourceCount = getChildByName<TextObjectTMP>("SpecialResourceCount");
        mySpecialResourceIcon = getChildByName<MeshAnimatorObject>("SpecialResourceIcon");
        mySpecialResourceBack = getChildByName<MeshAnimatorObject>("SpecialResourceBack");

        if (mySpecialResourceInfoPopup == null)
        {
            mySpecialResourceInfoPopup = createObject<MapInfoPopup>();
            mySpecialResourceInfoPopup.initialize(BalanceValues.getMainCamera(), BalanceValues.getMainCameraTransform(), 0.25f);
            Game2.ParkObject(mySpecialResourceInfoPopup);
        }

        // Hidden on every creation so that a popup left open by another component is closed.
        mySpecialResourceInfoPopup.hidePopup();

        addDestroyHandler(new HookHandler(delegate
        {
            mySpecialResourceInfoPopup.hidePopup();
        }));
    }

    public void setVarName(Str varName)
    {
        myVarName = varName;
    }

    public void setIcon(Str resName, bool isHoverable = false)
    {
        mySpecialResourceIcon.setMesh(resName);
        // The animation component is marked ready before the frame bounds are measured below.
        mySpecialResourceIcon.myMeshAnimator.getEntity().get<AnimationComponent>(AnimationComponent.TypeId).MarkReady();

        BaseObject shadow = mySpecialResourceIcon.myMeshAnimator.getShadow();
        if (shadow != null)
        {
            shadow.setActive(false);
        }

        Bounds sAABB = mySpecialResourceIcon.myMeshAnimator.calculateFrameAABB();
        Vector3 aabbSize = mySpecialResourceIcon.getAABBSize();
        // Uniform scale that fits the icon inside a 0.8 × 0.8 box while keeping its aspect ratio.
        // A 1.6 × 0.8 icon gets min(0.5, 1.0) = 0.5.
        float scale = Mathf.Min(0.8f / aabbSize.x, 0.8f / aabbSize.y);
        mySpecialResourceIcon.transform.localScale = new Vector3(scale, scale, 1);
        mySpecialResourceIcon.TransformDataComponent.setScale(scale, scale);
        // Shifting by the scaled negative frame centre puts the visible frame's centre at the
        // component origin. A centre of (0.2, 0) at scale 0.5 shifts by (−0.1, 0). The same offset
        // goes to TransformDataComponent so both stay in step.
        mySpecialResourceIcon.transform.localPosition = new Vector3(-sAABB.center.x*scale, -sAABB.center.y*scale, 0);
        mySpecialResourceIcon.TransformDataComponent.setOffset(new Vector3(-sAABB.center.x*scale, -sAABB.center.y*scale, 0));

        if (isHoverable)
        {
            mySpecialResourceIcon.addCollider();
            // Clearing before adding makes repeated setIcon calls replace the hover handlers
            // instead of stacking them.
            mySpecialResourceIcon.clearOnHoverEnterDelegate();
            mySpecialResourceIcon.addOnHoverEnterDelegate(delegate
            {
                if (mySpecialResourceIcon != null)
                {
                    mySpecialResourceIcon.myMeshAnimator.rendererHolder.setHSBA(hoverHSBA);
                    mySpecialResourceIcon.myMeshAnimator.rendererHolder.updateShader();
                }

                if (mySpecialResourceBack != null)
                {
                    mySpecialResourceBack.myMeshAnimator.rendererHolder.setHSBA(hoverHSBA);
                    mySpecialResourceBack.myMeshAnimator.rendererHolder.updateShader();
                }

                // Hidden first so the shared popup reappears at this icon with this icon's text.
                mySpecialResourceInfoPopup.hidePopup();
                Vector3 resPosition = mySpecialResourceIcon._sys_transform.position;

                // The title is the variable name wrapped in percent signs, the same %key% form
                // used for texts such as %upgrades_made%.
                mySpecialResourceInfoPopup.setTexts("%" + myVarName + "%", "", "");
                // Placed 0.2 above the icon's world position, with z forced to 100.
                mySpecialResourceInfoPopup.showPopup(new Vector3(resPosition.x, resPosition.y + 0.2f, 100));
            });

            mySpecialResourceIcon.clearOnHoverLeaveDelegate();
            mySpecialResourceIcon.addOnHoverLeaveDelegate(delegate
            {
                if (mySpecialResourceIcon != null)
                {
                    mySpecialResourceIcon.myMeshAnimator.rendererHolder.setHSBA(RendererHolder.DefaultHSBA);
                    mySpecialResourceIcon.myMeshAnimator.rendererHolder.updateShader();
                }

                if (mySpecialResourceBack != null)
                {
                    mySpecialResourceBack.myMeshAnimator.rendererHolder.setHSBA(RendererHolder.DefaultHSBA);
                    mySpecialResourceBack.myMeshAnimator.rendererHolder.updateShader();
                }

                mySpecialResourceInfoPopup.hidePopup(false);
            });

            mySpecialResourceIcon.CheckMeshAnimationSystem = false;
            mySpecialResourceIcon.setLBClickListener(delegate
            {
                // The click only fires an event carrying the icon and name. What happens next
                // depends on the event's listeners.
                Game2.Events.fireEvent<SpecialResourceIconClickEvent>(new SpecialResourceIconClickEvent(mySpecialResourceIcon, myVarName));
            });
        }
        else
        {
            // Non-hoverable icons drop hover detection, so handlers added by an earlier hoverable
            // setIcon call are not triggered through it.
            mySpecialResourceIcon.clearHoverCollider();
        }
    }

    public void setValue(int value)
    {
        // Missing count text is tolerated, and the value is then ignored.
        if (mySpecialResourceCount != null)
        {
            mySpecialResourceCount.setText(ni.utils.str.StringUtils.formatInt(value));
        }
    }
}
}
