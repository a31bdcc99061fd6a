/*
 * Keeps a dropdown of the selected entity's dots in step with the level editor's dot selection, in
 * both directions. Entry 0 of the dropdown is always a "<< Select dot >>" placeholder, so dropdown
 * index = dot index + 1. A user pick is forwarded to the level editor, and a DotSelectedEvent from
 * elsewhere moves the dropdown to match.
 */
using Application;
using EditorEvents;
using Game;
using Gameplay;
using ni.events;
using ni.game.based.ui;
using ni.game.spots;
using ni.ui;
using ni.utils.str;
using System.Collections.Generic;

namespace Editor.Panels
{
  public class DotSelectorPanel : FoldablePanel
  {
    private static readonly Str DOTS_LIST_PANEL = Str.create("Data/windows/EditorDotsListPanel");
    private PreviewDropDownList myDotsList;
    private List<Dot> myDots;
    private static readonly Str NO_DOT_SELECTED_STR = Str.create("<< Select dot >>");

    protected override void onCreated()
    {
      // Set before base.onCreated, which uses this name for the folded component and the "_Folded"
      // config key.
      this.componentName = "DotsComponent";
      this.windowPanel = Game2.Windows.createAsControl<UIWindowBaseObject>("DotsListPanel");
      this.windowPanel.loadFromFile(DOTS_LIST_PANEL);
      this.addChild(this.windowPanel);
      base.onCreated();
      this.myDotsList = this.getChildByName<PreviewDropDownList>("DotsList");
      this.myDotsList.setOnSelectItemDelegate(new NIDropDownList.OnSelectItemDelegate(OnDotSelectedByUser));
      this.listenEvents<DotSelectedEvent>(new EventCallback<DotSelectedEvent>(this.OnDotSelectedEvent));
    }

    /// <summary>
    /// Does nothing while the panel is folded, so myDots keeps its previous list, or stays null if
    /// no refresh has run yet.
    /// </summary>
    public void RefreshDots(List<Dot> dots)
    {
      if (this.UpdateFolded())
        return;
      this.myDots = dots;
      List<Str> items = new List<Str>();
      items.Add(NO_DOT_SELECTED_STR);
      for (int index = 0; index < dots.Count; ++index)
        items.Add(Str.create(dots[index].myData + (dots[index].myIsVisibleInEditor ? string.Empty : " (hidden)") + " id#" + (object) dots[index].myId));
      this.myDotsList.initialize(items);
      Dot selectedDot = DebugTools.GetLevelEditor().brm;
      if (selectedDot != null)
      {
        int index = this.myDots.IndexOf(selectedDot);
        // If the level editor's dot is not in this list, the dropdown keeps whatever selection
        // initialize left it with.
        if (index == -1)
          return;
        this.myDotsList.setSelectedItemIndex(index + 1);
      }
      else
        this.myDotsList.setSelectedItemIndex(0);
    }

    private void OnDotSelectedByUser()
    {
      GameEntity mainEntity = SelectionManager.GetSingle();
      if (mainEntity == null)
        return;
      int selectedIndex = this.myDotsList.getSelectedItemIndex();
      // Index 0 is the placeholder; in that case the entity itself is passed to the level editor's
      // `a` instead of a dot.
      if (selectedIndex > 0)
        DebugTools.GetLevelEditor().b(this.myDots[selectedIndex - 1]);
      else
        DebugTools.GetLevelEditor().a(mainEntity);
    }

    private void OnDotSelectedEvent(DotSelectedEvent e)
    {
      // myDots is null until the first unfolded RefreshDots.
      if (this.myDots == null)
        return;
      int index = this.myDots.IndexOf(e.dot);
      if (index == -1)
        return;
      this.myDotsList.setSelectedItemIndex(index + 1);
    }
  }
}
