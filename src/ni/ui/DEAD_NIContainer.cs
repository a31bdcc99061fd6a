/*
 * A sprite object with a collider created by an overridable factory, which defaults to a
 * BoxCollider. On creation it also registers for updates. Serialization writes the collider width
 * and height only when they differ from 1. Reading prefers the myWindowWidth/myWindowHeight keys,
 * falls back to myColliderWidth/myColliderHeight, and then to 1. The base unserialize is called
 * with false so onCreated runs only once, after the sizes are applied. On modification the
 * collider is resized to the current window size.
 */
using JetBrains.Annotations;

using Application;
using ni.game.based;
using ni.serialization;
using ni.utils;
using ni.utils.math;
using UnityEngine;

namespace ni.ui
{
   public class DEAD_NIContainer : SpriteObject
   {
      protected override void onCreated()
      {
         base.onCreated();
         setCollider(createColliderFabric());

         registerForUpdates();
      }

      virtual protected Collider createColliderFabric()
      {
         return TransformUtils.addComponent<BoxCollider>(this);
      }

      override public void serialize(JsonSerializer serializer)
      {
         base.serialize(serializer);

         if (!NIMathUtils.equal(myColliderWidth, 1f))
         {
            serializer.add("myColliderWidth", myColliderWidth);
         }
         if (!NIMathUtils.equal(myColliderHeight, 1f))
         {
            serializer.add("myColliderHeight", myColliderHeight);
         }
      }

      override protected void _unSerializeImpl(JsonSerializer serializer, bool callOnCreate)
      {
         base._unSerializeImpl(serializer, false);

         myColliderWidth = serializer.getFloat("myWindowWidth", serializer.getFloat("myColliderWidth", 1f));
         setWindowWidth(myColliderWidth);
         myColliderHeight = serializer.getFloat("myWindowHeight", serializer.getFloat("myColliderHeight", 1f));
         setWindowHeight(myColliderHeight);

         if (callOnCreate)
         {
            onCreated();
         }
      }

      override protected void onApplyModifications()
      {
         setColliderSize(getWindowWidth(), getWindowHeight());
      }

      public float myColliderWidth = 1f;
      public float myColliderHeight = 1f;

      [UsedImplicitly]
      public void _editor_initialize_NIContainer()
      {
         explicitOnCreated();
      }
   }
}
