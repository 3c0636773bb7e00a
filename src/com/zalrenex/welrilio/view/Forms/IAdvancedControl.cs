/*
 * Contract for a control that reports whether it holds a unit and accepts unit-change updates from
 * UnitHelper.
 */
using com.zalrenex.units;

namespace com.zalrenex.welrilio.view.Forms
{
    public interface IAdvancedControl
    {
        bool getContainsUnit();

        void updateUnit(UIElement uIElement, UnitHelper.UnitHelperChangeEvent e);
    }
}
