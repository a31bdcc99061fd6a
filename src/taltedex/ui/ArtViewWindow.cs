/*
 * Full-screen viewer that shows one picture and closes on mouse release, but only after the
 * picture's intro animation has finished. Call setPicturePath before run, because run loads the
 * stored path into the "picture" child.
 */
using Application;
using Callbacks;
using ni.events;
using ni.game.based;
using ni.ui;
using ni.utils.str;
using UnityEngine;

namespace taltedex.ui

{

public class ArtViewWindow : UIWindowBaseObject
{
    /// <summary>
    /// Starts true so that clicks cannot close the window before run's animation completes. Only
    /// the completion callback clears it, and it is set again just before destroy.
    /// </summary>
    private bool   myBlock = true;
    private Str    myPicturePath;

    protected override void onCreated()
    {
        base.onCreated();

        var wPos = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height));
        setWindowSize(new Vector2(wPos.x * 2, wPos.y * 2));
        registerHoverCollider(gameObject.GetComponent<Collider>());
    }

    protected override void onMouseUp(bool isRButton = false)
    {
        if (myBlock)
        {
            return;
        }

        myBlock = true;
        destroy();
    }

    public void setPicturePath(Str path)
    {
        myPicturePath = path;
    }

    public void run(Callback complete = null)
    {
        var thisPicture = getChildByName<SpriteObject>("picture");
        if (thisPicture != null)
        {
            thisPicture.setSprite(myPicturePath, false);

            MotionController.checkOutAnimation(thisPicture, thisPicture.transform.localPosition,
                delegate
                {
                    // Unblocking happens here, at animation end. If run never finds a "picture"
                    // child, the window can't be closed by clicking.
                    myBlock = false;
                    complete?.Invoke();
                });
        }
    }
}
}
