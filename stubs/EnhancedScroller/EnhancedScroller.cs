// Stand-in for the EnhancedScroller plug-in: the two types its delegates name, empty.
using UnityEngine;

namespace EnhancedUI.EnhancedScroller {
    public class EnhancedScroller : MonoBehaviour {
    }

    public class EnhancedScrollerCellView : MonoBehaviour {
    }
}
