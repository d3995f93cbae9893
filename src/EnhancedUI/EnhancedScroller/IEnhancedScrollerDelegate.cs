using UnityEngine;

namespace EnhancedUI.EnhancedScroller
{
    /// <summary>
    /// This interface must be implemented on any script that feeds data to an EnhancedScroller
    /// </summary>
    public interface IEnhancedScrollerDelegate
    {
        /// <summary>
        /// The EnhancedScroller will call this method to determine how many cells are in the list
        /// </summary>
        /// <param name="scroller">A reference to the scroller that is requesting the data size</param>
        /// <returns>The number of cells the EnhancedScroller should generate</returns>
        int GetNumberOfCells(EnhancedScroller scroller);

        /// <summary>
        /// The EnhancedScroller will call this method to determine what the size of the
        /// cell will be at the specified dataIndex.
        /// </summary>
        /// <param name="scroller">A reference to the scroller that is requesting the cell size</param>
        /// <param name="dataIndex">The index position of the data cell, from 0 to one less than what is returned by GetNumberOfCells</param>
        /// <returns>The size of the cell (height or width, depending on the type of scroller). This returned value should not exceed the height or width of the scroller's chosen viewport size.</returns>
        float GetCellViewSize(EnhancedScroller scroller, int dataIndex);

        /// <summary>
        /// This method is called if you want to define each cell manually. This is
        /// optional. You can call static methods on the Example[].cs classes
        /// for some basic defaults in your callback 
        /// </summary>
        /// <param name="scroller">A reference to the scroller that is requesting the cell</param>
        /// <param name="dataIndex">The index position of the data cell, from 0 to one less than what is returned by GetNumberOfCells</param>
        /// <param name="cellIndex">The BaseScrollerCell index</param>
        /// <returns>The EnhancedScrollerCellView instance requested</returns>
        EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex);
    }
}
