using UnityEngine;
using EnhancedUI;
using EnhancedUI.EnhancedScroller;
using UnityEngine.UI;

namespace EnhancedScrollerDemos.SelectionDemo
{
	/// <summary>
	/// Callback for when a view is selected
	/// </summary>
	public delegate void SelectedDelegate(EnhancedScrollerCellView cellView);

	/// <summary>
	/// Callback for when selection changes on a card
	/// </summary>
	public delegate void SelectedChangedDelegate(bool val);
}
