/*
 * A window control that lays items out in a grid. setParameters takes unsigned column and row
 * counts plus float gaps. setup takes an unsigned item count and a delegate that provides each
 * item's view.
 */
namespace ni.game.based.ui {
  using UnityEngine;
  
  using ni.ui;

  public interface IGridLayout : IWindowControl {
    
    void setParameters(uint columns, uint rows, float columnGap, float rowGap);
    
    string getGridItemTemplate();
    
    void setItemHeight(float itemHeight);
    
    void setGridItemTemplate(string templatePath);
    
    void setup(uint count, OnProvideViewDelegate onProvideView);
    
    IWindowControl getVisibleItemView(int index);
  }
}
