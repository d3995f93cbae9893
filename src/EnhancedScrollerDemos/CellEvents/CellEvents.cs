/*
 * Declares delegate types for cell button clicks that carry either an integer or a string value.
 */
using UnityEngine;
using EnhancedUI;
using EnhancedUI.EnhancedScroller;
using UnityEngine.UI;

namespace EnhancedScrollerDemos.CellEvents
{
	public delegate void CellButtonIntegerClickedDelegate(int value);
	public delegate void CellButtonTextClickedDelegate(string value);
}
