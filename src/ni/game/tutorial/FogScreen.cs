/*
 * Rotates its own transform with TransformUtils.FastRotate(transform, 10) on every update event,
 * after the base update has run.
 */
using ni.animation.mesh;
using ni.events;
using ni.game.based;
using ni.game.tutorial;
using ni.ui;
using ni.camera;
using ni.utils.math;
using UnityEngine;
using Application;

namespace ni.game.tutorial
{
    public class FogScreen : UIWindowBaseObject
    {
        protected override void onUpdateEvent()
        {
            base.onUpdateEvent();
            TransformUtils.FastRotate(transform, 10);
        }
    }
}
