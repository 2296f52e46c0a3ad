using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.Xaml.Behaviors;
using WPFCommonControls.ExtensionMethods;

namespace Teams.Dialogs
{
    // Fixes a common issue with WPF WindowsStyleComboBox where the control releases focus after selecting an option from the
    // dropdown panel (e.g. via up/down arrow). This is achieved by focusing on the ToggleButton of the combobox (the entire
    // combobox itself is a toggle button).
    internal sealed class DropDownClosedFocusBehavior : Behavior<ComboBox>
    {
        public string FocusElementName { get; set; }

        protected override void OnAttached()
        {
            // This is unhooked in OnDetaching, so the handler does not stay on the combo box after
            // the behavior is removed.
            AssociatedObject.DropDownClosed += AssociatedObject_DropDownClosed;
        }

        private void AssociatedObject_DropDownClosed(object sender, EventArgs e)
        {
            // The name is looked up in the combo box's name scope. If no element is found, focus
            // is left where it is.
            var target = AssociatedObject.FindName(FocusElementName) as FrameworkElement;
            if (target != null)
            {
                // If the named element won't take focus itself, the first ToggleButton in its
                // visual tree is focused instead.
                if (!target.Focus())
                {
                    target.FindChildInVisualTree<ToggleButton>()?.Focus();
                }
            }
        }

        protected override void OnDetaching()
        {
            AssociatedObject.DropDownClosed -= AssociatedObject_DropDownClosed;
        }
    }
}
