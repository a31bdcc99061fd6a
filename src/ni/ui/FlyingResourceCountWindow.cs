/*
 * A floating label made of a resource icon and a count text. Each instance takes the next value
 * from a static counter shared by all instances. The counter runs 1, 2, …, 50 and then wraps to 0.
 * The count text is created in onCreated, while the icon is built lazily by setResourceIcon.
 * Because setAlpha touches the icon, setResourceIcon must run before setAlpha.
 */
using Application;
using ni.game.based;
using ni.game.based.text;
using ni.game.logic;
using ni.utils.str;
using UnityEngine;

namespace ni.ui
{
   public class FlyingResourceCountWindow : BaseObject
   {
      static private int z_index;
      public float zIndex;
      private static readonly Str str_FlyingResourceCountWindowFontStyle_Positive = Str.create("BipsNormalLightBlue26_OutlineBlue");
      private static readonly Str str_FlyingResourceCountWindowFontStyle_Negative = Str.create("BipsNormalRed26_UnderlayDarkRed");

      private Str myResourceIconName = Str.Empty;
      private Str myResourceName = Str.Empty;

      private MeshAnimatorObject myResourceIcon;
      private TextObjectTMP myResourceCount;

      override protected void onCreated()
      {
         ++z_index;
         if (z_index > 50)
         {
            z_index = 0;
         }

         zIndex = z_index;

         myResourceCount = createObject<TextObjectTMP>(null, true);
         addChild(myResourceCount, Vector3.zero, false);
         myResourceCount.name = "ResourceCount";
         // The pivot is moved to the left-middle so the left-aligned text grows rightward from its
         // position at x 0.15.
         TransformUtils.initSize(myResourceCount.getRectTransform(), 1f);
         myResourceCount.getRectTransform().pivot = new Vector2(0f, 0.5f);
         myResourceCount.setAlignment("Left");
      }

      public void setResourceIcon(Str resName)
      {
         // The icon is rebuilt only when the resource name changes; the old icon is destroyed
         // first.
         if (!myResourceIconName.Equals(resName))
         {
            if (myResourceIcon != null)
            {
               myResourceIcon.destroy();
            }

            myResourceIconName = resName;
            myResourceIcon = createObject<MeshAnimatorObject>(null, false);
            myResourceIcon.name = "ResourceIcon";
            myResourceIcon.loadFromResource(resName);
            myResourceIcon.setSequence(myResourceIcon.myMeshAnimator.getDefaultSequence());
            addChild(myResourceIcon, Vector3.zero, false);

            Bounds bounds = myResourceIcon.myMeshAnimator.calculateFrameAABB();
            Vector3 aabbSize = myResourceIcon.getAABBSize();
            float width = aabbSize.x;
            float height = aabbSize.y;
            // A zero size is replaced with 1 to avoid dividing by zero.
            if (width == 0)
            {
               width = 1;
            }

            if (height == 0)
            {
               height = 1;
            }

            // Fits the icon into a 0.45 square while keeping its aspect ratio. For example, width
            // 0.9 and height 0.45 give min(0.5, 1) = 0.5, so the icon ends up 0.45 × 0.225.
            float scale = Mathf.Min(0.45f / width, 0.45f / height);
            myResourceIcon.transform.localScale = new Vector3(scale, scale, 1);
            myResourceIcon.TransformDataComponent.setScale(scale, scale);
            // Moves the scaled bounds centre to (-0.15, 0), which leaves a 0.3 gap to the text at
            // x 0.15. Both the Unity transform and the TransformDataComponent are updated.
            Vector3 pos = new Vector3(-0.15f - bounds.center.x * scale, -bounds.center.y * scale, 0f);
            myResourceIcon.transform.localPosition = pos;
            myResourceIcon.TransformDataComponent.setPosition(pos);
         }
      }

      public void setResourceCount(string resourceCountText)
      {
         // The style is chosen only by a leading '-'; any other text, including an empty string,
         // gets the positive style.
         if (resourceCountText.StartsWith("-"))
         {
            myResourceCount.setFontStyle(str_FlyingResourceCountWindowFontStyle_Negative);
         } else
         {
            myResourceCount.setFontStyle(str_FlyingResourceCountWindowFontStyle_Positive);
         }

         myResourceCount.transform.localPosition = new Vector3(0.15f, 0f, 0f);
         myResourceCount.setTextAsIs(resourceCountText);
      }

      override public void setAlpha(float value)
      {
         myResourceIcon.myMeshAnimator.setAlpha(value);
         myResourceCount.setAlpha(value);
      }

      public void setResourceName(Str resourceName)
      {
         myResourceName = resourceName;
      }

      public Str getResourceName()
      {
         return myResourceName;
      }
   }
}
