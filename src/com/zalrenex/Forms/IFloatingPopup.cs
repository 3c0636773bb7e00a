/*
 * Contract for a popup form hosting a user control, with cancelable events before showing or
 * hiding, notifications after, forced showing and automatic placement.
 */
namespace com.zalrenex.Forms
{
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;

    public interface IFloatingPopup
    {
        event CancelEventHandler PopupHiding;

        event CancelEventHandler PopupShowing;

        event EventHandler PopupHidden;

        event EventHandler PopupShown;

        void Show();

        void Hide();
        void ForceShow();

        Control UserControl { get; set; }

        void SetAutoLocation();

        Form PopupForm { get; }
    }
}
