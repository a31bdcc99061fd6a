/*
 * Adds standard window chrome to the base window: after creation it finds the children named
 * "BackButton" and "Logo", makes back-button presses close the window, and positions both. The
 * back button may be an NIButton or an NIButtonMesh under the same name, and whichever lookup
 * succeeds gets a listener. Layout runs again each time a screen resolution is applied, through
 * the overridable setLogoPosition and setBackButtonPosition. Deserialization holds back onCreated
 * until all base loading has finished, so the child lookups find the rebuilt children.
 */
using ni.game.based;
using ni.game.based.ui;
using ni.utils.str;
using ni.ui.std;

namespace ni.ui
{
	public class UIWindowBase : UIWindowBaseObject
	{
		protected MeshAnimatorObject myLogo;
		private NIButton myBackButton;
		protected NIButtonMesh myBackButtonMesh;
		
		protected override void onCreated()
		{
			base.onCreated();	
			myBackButton = getChildByName<NIButton>("BackButton");
			myLogo       = getChildByName<MeshAnimatorObject>("Logo");
			if (myLogo != null)
			{
				// Guarded by the null check because trySetStandartEditionLogo dereferences myLogo.
				trySetStandartEditionLogo();
			}
			if (myBackButton != null)
			{
				// Presses whose BUTTON_ACTION is not "CLOSE_WINDOW" are ignored here.
				myBackButton.addListener((NIButtonBase btn) =>
				{
					if (btn.BUTTON_ACTION == "CLOSE_WINDOW")
					{
						destroy();
					}
				});
			}
			myBackButtonMesh = getChildByName<NIButtonMesh>("BackButton");
			if (myBackButtonMesh != null)
			{
				myBackButtonMesh.addListener((NIButtonBaseMesh btn) =>
				{
					if (btn.BUTTON_ACTION == "CLOSE_WINDOW")
					{
						destroy();
					}
					if (btn.BUTTON_ACTION == "CLOSE_WINDOW_WITH_SHADING")
					{
						// Destruction goes through the UIHelper shading tween instead of happening
						// at once.
						UIHelper.destroyWindowWithShadingTween(this);
					}
				});
			}
			// Runs after the lookups, so overrides can rely on the fields being filled.
			setLogoPosition();
			setBackButtonPosition();
		}		
		
		/// <summary>
		/// Outside the collector's edition, swaps the logo for the resource named with "2"
		/// appended, e.g. "Logo" becomes "Logo2"; the caller must make sure myLogo is not null.
		/// </summary>
		protected void trySetStandartEditionLogo()
		{
			if (!Application.Configuration.GetCollectorsEdition())
			{
				myLogo.setMesh(Str.create(myLogo.getResName().String+"2"));
			}
		}
		
		public MeshAnimatorObject getLogo()
		{
			return myLogo;
		}

		protected virtual void setBackButtonPosition()
		{
			if (myBackButton != null)
			{
				// Sets the button's centre half its width inside the left edge of the 16:9 area,
				// e.g. min X -8 and width 2 gives X -7.
				Application.TransformUtils.SetPositionX(myBackButton.transform, ni.camera.CameraUtils.getMinX16x9() + myBackButton.getSize().x / 2);
			}
		}
		
		protected override void _unSerializeImpl(ni.serialization.JsonSerializer serializer, bool callOnCreate)
		{
			// Passing false keeps the base chain from calling onCreated, so it runs once here,
			// after every base class has loaded.
			base._unSerializeImpl(serializer, false);
			if (callOnCreate)
			{
				onCreated();
			}
		}
		
		protected override void onChangeScreenSize(App.Events.ScreenResolutionAppliedEvent evt)
		{
			base.onChangeScreenSize(evt);
			setLogoPosition();
			setBackButtonPosition();
		}
		
		protected virtual void setLogoPosition()
		{
		}
	}
}
