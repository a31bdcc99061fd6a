/*
 * Popup container with a 3×3 Multiline background, indent blocks, a content area with a minimum
 * size, and a title. The indent and background setters must run before initialize, because
 * createControls reads their values. initialize also creates the PopupTiming that showPopup and
 * hidePopup queue through, so it must run before either of those. The layouts chain topLeft to
 * this, the content holder to topLeft, and rightBottom to the content holder. A tail layout then
 * sizes the background to match this container.
 */
using ni.camera;
using ni.game.based;
using ni.game.based.text;
using ni.game.logic;
using ni.ui.alignment;
using ni.utils.math;
using ni.utils.str;
using UnityEngine;

namespace ni.ui
{
   public class InfoPopupBase : NIContainer
   {
      protected bool myIsShowEnabled = true;

      private Str myBackTexture;
      private Str myBackResName;
      private Str myBackResSequence;
      private int myBackResFrameIndex;
      protected float myHorizontalIndent = 0.32f;
      protected float myVerticalIndent = 0.28f;
      protected Multiline myMultilineBack;

      private PopupTiming myPopupTiming;
      protected NIContainer myContent;
      protected NITextContainer myTitleHolder;
      protected NIContainer myContentHolder;
      protected NIContainer topLeft;
      protected NIContainer contentMinSize;
      protected NIContainer rightBottom;
      private static readonly Str str_TitleTextStyle = Str.create("BrushtypeSemiboldBoldYellow31_OutlineDarkRed");

      /// <summary>
      /// Aligns the title first and then lays out the whole popup, so the background size is
      /// current before setPosition clamps with it.
      /// </summary>
      private void updatePopupInfo()
      {
        myTitleHolder.applyAlignment();

         layout();
      }

      virtual protected void createControls()
      {
         drawGizmos(Color.magenta);

         myMultilineBack = createObject<Multiline>();
         myMultilineBack.name = "myMultilineBack";
         myMultilineBack.size_x = 3;
         myMultilineBack.size_y = 3;
         myMultilineBack.myWidths = new [] {0f, 1.04f, 0f, 1.04f};
         myMultilineBack.myHeights = new [] {0f, 0.6f, 0f, 0.6f};

         // Texture coordinate cuts for the 3×3 slices: both inner X cuts fall at 0.5, and the
         // inner Y cuts at 3/7 and 4/7.
         float[] UVX = new [] {0f, 0.5f, 0.5f, 1f};
         float[] UVY = new [] {0f, 3f / 7f, 4f / 7f, 1f};
         // A plain texture takes precedence over a frame resource; if neither is set, this method
         // assigns no texture.
         if (!Str.isNullOrEmpty(myBackTexture))
         {
            myMultilineBack.myUVX = UVX;
            myMultilineBack.myUVY = UVY;
            myMultilineBack.setTexture(myBackTexture);
         } else if (!Str.isNullOrEmpty(myBackResName))
         {
            myMultilineBack.myUVXOriginal = UVX;
            myMultilineBack.myUVYOriginal = UVY;
            myMultilineBack.setTextureFromFrame(myBackResName, myBackResSequence, myBackResFrameIndex);
         }

         myMultilineBack.buildMesh();
         myMultilineBack.applyModifications();
         addChild(myMultilineBack, Vector3.zero, true);

         topLeft = createObject<NIContainer>();
         topLeft.name = "topLeft";
         topLeft.setWindowWidth(myHorizontalIndent);
         topLeft.setWindowHeight(myVerticalIndent);
         topLeft.drawGizmos(Color.black);
         addChild(topLeft);     

         myContentHolder = createObject<NIContainer>();
         myContentHolder.name = "myContentHolder";
         myContentHolder.drawGizmos(Color.black);
         addChild(myContentHolder, new Vector3(0f, 0f, -0.01f));

         rightBottom = createObject<NIContainer>();
         rightBottom.name = "rightBottom";
         rightBottom.setWindowWidth(myHorizontalIndent);
         rightBottom.setWindowHeight(myVerticalIndent);
         rightBottom.drawGizmos(Color.black);
         addChild(rightBottom);

         // A fixed 1.44 × 0.72 block inside the content holder, sized alongside the actual
         // content.
         contentMinSize = createObject<NIContainer>();
         contentMinSize.name = "contentMinSize";
         contentMinSize.setWindowWidth(1.44f);
         contentMinSize.setWindowHeight(0.72f);
         contentMinSize.drawGizmos(Color.cyan);
         myContentHolder.addChild(contentMinSize);

         myContent = createObject<NIContainer>();
         myContent.name = "myContent";
         myContent.drawGizmos(Color.yellow);
         myContentHolder.addChild(myContent);

         myTitleHolder = createObject<NITextContainer>();
         myTitleHolder.name = "myTitleHolder";
         myTitleHolder.HeightStep = 0.36f;
         myTitleHolder.drawGizmos(Color.magenta);
         TextObjectTMP text = myTitleHolder.Text;
         text.setFontStyle(str_TitleTextStyle);
         text.setTextAsIs(string.Empty);
         text.drawGizmos(Color.red);
         myTitleHolder.initSize();
         myContent.addChild(myTitleHolder);


         myContentHolder.addLayout(new CenterCenterLayout(myContent, myContentHolder, Anchor.CENTER));
         myContent.addLayout(new CenterTopLayout(myTitleHolder, myContent, Anchor.TOP));
         addLayout(new LeftTopLayout(topLeft, this));
         addLayout(new RightBottomLayout(myContentHolder, topLeft));
         addLayout(new RightBottomLayout(rightBottom, myContentHolder));

         // Registered as a tail layout, separate from the layouts added above, so the background
         // follows this container's size.
         addTailLayout(new SameSizeAs(myMultilineBack, this));
      }

      virtual public void initialize(int showTimeout, int hideTimeout, float showTweenDuration)
      {
         myPopupTiming = new PopupTiming(this, showTimeout, hideTimeout, showTweenDuration);
         // Passes null to setCalcVars before the controls and layouts are created.
         setCalcVars(null);
         createControls();
      }

      public void initBackInfo(Str strTexture)
      {
         myBackTexture = strTexture;
      }

      public void setBackResource(Str resName, Str sequence = null, int frameIndex = 0)
      {
         myBackResName = resName;
         // A null sequence falls back to the idle0 system string.
         myBackResSequence = sequence == null? SystemStrings.str_idle0 : sequence;
         myBackResFrameIndex = frameIndex;
      }

      public void setHorizontalIndent(float indent)
      {
         myHorizontalIndent = indent;
      }

      public void setVerticalIndent(float indent)
      {
         myVerticalIndent = indent;
      }

      protected void cleanUp()
      {
         myPopupTiming.destroy();
         hidePopup(true);
      }

      virtual public void showNow()
      {
         setActive(true);
      }

      virtual public void hideNow()
      {
         setActive(false);
      }

      public void enablePopup(bool isEnabled)
      {
         myIsShowEnabled = isEnabled;
      }

      private void _hidePopup()
      {
         hideNow();
      }

      /// <summary>
      /// A timeout of -1 is passed through unchanged to PopupTiming.
      /// </summary>
      public void hidePopup(bool forcedHide = false, int hideTimeOut = -1)
      {
         myPopupTiming.queueHidePopup(forcedHide, _hidePopup, hideTimeOut);
      }

      virtual public void setPosition(Vector3 position, float minX, float maxX)
      {
         // Clamps to the background size rather than to this container's window size.
         float x = CameraUtils.getClampedX(position.x, myMultilineBack.getWindowWidth(), minX, maxX);
         float y = CameraUtils.getClampedY(position.y + myMultilineBack.getWindowHeight() / 2f, myMultilineBack.getWindowHeight());
         // Turns the clamped centre into a top-left origin. For example, width 2 at clamped x 5
         // gives origin x 4, and y is raised by half the height.
         Vector3 pos = new Vector3(x - myMultilineBack.getWindowWidth() / 2f, y + myMultilineBack.getWindowHeight() / 2f, position.z);
         transform.position = pos;
         // The modification flag is cleared before the position is written to the
         // TransformDataComponent, matching the direct transform write above it.
         TransformDataComponent.hasLocalModifications = false;
         TransformDataComponent.setPosition(pos.x, pos.y, pos.z);
      }

      public void showPopup(Vector3 position, float minX, float maxX, int showTimeOut = -1)
      {
         if (myIsShowEnabled)
         {
           // Refresh, placement and activation all run inside the queued callback, so the layout
           // is computed at show time; _hidePopup is passed along as the hide callback.
           myPopupTiming.queueShowPopup(delegate
           {
             updatePopupInfo();
             setPosition(position, minX, maxX);
             showNow();
           }, _hidePopup, showTimeOut, true);
         }
      }

      /// <summary>
      /// Uses the camera's horizontal bounds as the clamp range.
      /// </summary>
      public void showPopup(Vector3 position = new Vector3(), int showTimeOut = -1)
      {
         if (myIsShowEnabled)
         {
            showPopup(position, CameraUtils.getMinX(), CameraUtils.getMaxX(), showTimeOut);
         }
      }
   }
}
