/*
 * A profile selection window lists every saved player in a slide area. The user highlights one,
 * then switches to it, deletes it or creates a new profile through further windows. setup rebuilds
 * the list from persistence and resets the selection to the current player. It runs on creation,
 * on PlayerProfilesChangedEvent, when the window returns to the top, and when the delete or create
 * window closes. Layout row 0 always shows the current player, and the two index helpers map
 * between rows and player indices around it.
 */
using App.Events;
using ni.core;
using ni.events;
using ni.game.based;
using ni.game.based.text;
using ni.game.based.ui;
using ni.utils.str;

namespace ni.ui
{
	public class ChangePlayerWindow : UIWindowBase
	{
		public ChangePlayerWindow()
		{
		}

		/// <summary>
		/// Virtual so subclasses can swap child names, window paths, button meshes and font styles;
		/// onCreated calls it before base.onCreated, so every field is set first.
		/// </summary>
		protected virtual void setConstants()
		{
			this.mySlideAreaName = "NISlideAreaNew";
			this.mySelectPlayerButtonName = "SelectPlayerButton";
			this.myDeletePlayerButtonName = "DeletePlayerButton";
			this.myCreatePlayerButtonName = "CreatePlayerButton";
			this.myDeletePlayerWindowPath = Application.Configuration.GetDeletePlayerWindowPath();
			this.myCreatePlayerWindowPath1 = Application.Configuration.GetCreatePlayerWindowPath1();
			this.myInfoWindowPath = Application.Configuration.GetInfoWindowPath();
			this.myProfileActiveButtonName = Str.create("btnprofileactive");
			this.myProfileNotActiveButtonName = Str.create("btnprofilenoactive");
			this.myProfileActiveFontStyleName = Str.create("BrushtypeSemiboldNormalYellow38_OutlineDarkBlue");
			this.myProfileNotActiveFontStyleName = Str.create("BrushtypeSemiboldNormalBlue38_OutlineDarkBlue");
			this.myPlayerNameItemTemplatePath = "Data/Windows/PlayerNameItem";
			this.myPlayerNameItemGap = 0.05f;
		}

		protected override void onCreated()
		{
			this.setConstants();
			base.onCreated();
			this.mySlider = base.getChildByName<NISlideAreaNew>(this.mySlideAreaName);
			NIButtonMesh childByName = base.getChildByName<NIButtonMesh>(this.mySelectPlayerButtonName);
			if (childByName != null)
			{
				childByName.addListener(delegate(NIButtonBaseMesh btn)
				{
					// Ignored while no player is selected (-1); setup normally sets the selection
					// from persistence before any click.
					if (this.mySelectedPlayerIndex >= 0)
					{
						BaseBootManager.tryToChangePlayer(this.mySelectedPlayerIndex, null);
						this.destroy();
					}
				});
			}
			NIButtonMesh childByName2 = base.getChildByName<NIButtonMesh>(this.myDeletePlayerButtonName);
			if (childByName2 != null)
			{
				childByName2.addListener(delegate(NIButtonBaseMesh btn)
				{
					if (this.mySelectedPlayerIndex >= 0)
					{
						// The last remaining profile cannot be deleted; an info window says so
						// instead.
						if (Application.Game2.Persistence.GetPlayersCount() > 1)
						{
							DeletePlayerWindow deletePlayerWindow = Application.Game2.Windows.openWindowWithFog<DeletePlayerWindow>(this.myDeletePlayerWindowPath, WindowType.System, null);
							// When the delete window closes, the list is rebuilt so a removed
							// profile disappears.
							deletePlayerWindow.setClosedDelegate(delegate()
							{
								this.setup();
							});
							deletePlayerWindow.setPlayerIndex(this.mySelectedPlayerIndex);
							return;
						}
						InfoWindow infoWindow = Application.Game2.Windows.openWindowWithFog<InfoWindow>(this.myInfoWindowPath, WindowType.System, null);
						infoWindow.setInfoText("%UNABLE_TO_DELETE_SINGLE_PROFILE%");
					}
				});
			}
			NIButtonMesh childByName3 = base.getChildByName<NIButtonMesh>(this.myCreatePlayerButtonName);
			if (childByName3 != null)
			{
				childByName3.addListener(delegate(NIButtonBaseMesh btn)
				{
					// Creating a profile is refused once the profile count reaches the configured
					// maximum.
					if (Application.Game2.Persistence.GetPlayersCount() >= Application.Configuration.GetMaxPlayerProfilesNumber())
					{
						InfoWindow infoWindow2 = Application.Game2.Windows.openWindowWithFog<InfoWindow>(this.myInfoWindowPath, WindowType.System, null);
						infoWindow2.setInfoText("%REACHED_MAXIMUM_PLAYERS_NUMBER%");
						return;
					}
					Application.Game2.Windows.openWindowWithFog<CreatePlayerWindow>(this.myCreatePlayerWindowPath1, WindowType.System, null).setClosedDelegate(delegate()
					{
						this.setup();
					});
				});
			}
			this.listenEvents<PlayerProfilesChangedEvent>(delegate(PlayerProfilesChangedEvent evt)
			{
				this.setup();
			});
			this.setup();
		}

		public override void onWindowOnTopEvent()
		{
			this.setup();
		}

		private void setup()
		{
			this.myLoggedPlayerIndex = Application.Game2.Persistence.GetCurrentPlayerIndex();
			this.mySelectedPlayerIndex = Application.Game2.Persistence.GetCurrentPlayerIndex();
			// Content is reset before the grid is set up again with the current player count.
			this.mySlider.resetContent();
			IGridLayout contentContainer = this.mySlider.getContentContainer();
			contentContainer.setGridItemTemplate(this.myPlayerNameItemTemplatePath);
			contentContainer.setParameters(1U, 0U, 0f, this.myPlayerNameItemGap);
			contentContainer.setup((uint)Application.Game2.Persistence.GetPlayersCount(), delegate(int id, IWindowControl control)
			{
				BaseObject baseObject = (BaseObject)control;
				// Converts the row to a player index; with current player 2 of 4, rows 0, 1, 2, 3
				// show players 2, 0, 1, 3.
				int playerIndexByLayoutItemId = this.getPlayerIndexByLayoutItemId(id);
				NIButtonMesh childByName = baseObject.getChildByName<NIButtonMesh>("PlayerButton");
				TextObjectTMP playerTextName = baseObject.getChildByName<TextObjectTMP>("PlayerName");
				playerTextName.setTextAsIs(Application.Game2.Persistence.GetPlayerName(playerIndexByLayoutItemId));
				if (childByName != null)
				{
					// The selected player's row gets the active mesh and font style, and every
					// other row gets the inactive ones.
					childByName.setMesh((playerIndexByLayoutItemId == this.mySelectedPlayerIndex) ? this.myProfileActiveButtonName : this.myProfileNotActiveButtonName);
					// The button renderer and the text material get the same stencil mask and
					// compare values, so both are masked alike.
					childByName.myMeshAnimator.rendererHolder.StencilMask = 255;
					childByName.myMeshAnimator.rendererHolder.StencilComp = 3;
					childByName.myMeshAnimator.rendererHolder.updateShader();
					playerTextName.setFontStyle((playerIndexByLayoutItemId == this.mySelectedPlayerIndex) ? this.myProfileActiveFontStyleName : this.myProfileNotActiveFontStyleName);
					playerTextName.getTextMesh().fontSharedMaterial.SetFloat("_Stencil", 255f);
					playerTextName.getTextMesh().fontSharedMaterial.SetFloat("_StencilComp", 3f);
					// Clearing first keeps repeated setup calls from stacking handlers on the same
					// button.
					childByName.removeAllListeners();
					childByName.addListener(delegate(NIButtonBaseMesh btn)
					{
						// Restyles the previously selected row back to inactive; if no view comes
						// back for it, only the clicked row is restyled.
						BaseObject baseObject2 = (BaseObject)this.mySlider.getContentContainer().getVisibleItemView(this.getLayoutItemIdByPlayerIndex(this.mySelectedPlayerIndex));
						if (baseObject2 != null)
						{
							NIButtonMesh childByName2 = baseObject2.getChildByName<NIButtonMesh>("PlayerButton");
							if (childByName2 != null)
							{
								childByName2.setMesh(this.myProfileNotActiveButtonName);
								childByName2.myMeshAnimator.rendererHolder.StencilMask = 255;
								childByName2.myMeshAnimator.rendererHolder.StencilComp = 3;
								childByName2.myMeshAnimator.rendererHolder.updateShader();
							}
							TextObjectTMP textObjectTMP = baseObject2.getChildByName<TextObjectTMP>("PlayerName");
							if (textObjectTMP != null)
							{
								textObjectTMP.setFontStyle(this.myProfileNotActiveFontStyleName);
							}
						}
						btn.setMesh(this.myProfileActiveButtonName);
						btn.myMeshAnimator.rendererHolder.StencilMask = 255;
						btn.myMeshAnimator.rendererHolder.StencilComp = 3;
						btn.myMeshAnimator.rendererHolder.updateShader();
						playerTextName.setFontStyle(this.myProfileActiveFontStyleName);
						// The captured player index becomes the selection that the Select and
						// Delete buttons act on.
						this.mySelectedPlayerIndex = playerIndexByLayoutItemId;
					});
				}
			});
		}

		/// <summary>
		/// Row 0 is the current player, and rows after it skip that player's slot; with current
		/// index 2, row 1 maps to 0, row 2 to 1 and row 3 to 3.
		/// </summary>
		private int getPlayerIndexByLayoutItemId(int id)
		{
			if (id == 0)
			{
				return Application.Game2.Persistence.GetCurrentPlayerIndex();
			}
			if (id > Application.Game2.Persistence.GetCurrentPlayerIndex())
			{
				return id;
			}
			return id - 1;
		}

		/// <summary>
		/// The inverse of getPlayerIndexByLayoutItemId: with current index 2, player 0 maps to row
		/// 1, player 1 to row 2, player 2 to row 0 and player 3 to row 3.
		/// </summary>
		private int getLayoutItemIdByPlayerIndex(int playerIndex)
		{
			if (playerIndex == Application.Game2.Persistence.GetCurrentPlayerIndex())
			{
				return 0;
			}
			if (playerIndex > Application.Game2.Persistence.GetCurrentPlayerIndex())
			{
				return playerIndex;
			}
			return playerIndex + 1;
		}

		/// <summary>
		/// -1 means nothing is selected; the Select and Delete handlers do nothing while it is
		/// negative.
		/// </summary>
		protected int mySelectedPlayerIndex = -1;

		protected int myLoggedPlayerIndex;

		protected NISlideAreaNew mySlider;

		protected string mySlideAreaName;

		protected string mySelectPlayerButtonName;

		protected string myDeletePlayerButtonName;

		protected string myCreatePlayerButtonName;

		protected Str myDeletePlayerWindowPath;

		protected Str myCreatePlayerWindowPath1;

		protected Str myInfoWindowPath;

		protected Str myProfileActiveButtonName;

		protected Str myProfileNotActiveButtonName;

		protected Str myProfileActiveFontStyleName;

		protected Str myProfileNotActiveFontStyleName;

		protected string myPlayerNameItemTemplatePath;

		protected float myPlayerNameItemGap;
	}
}
