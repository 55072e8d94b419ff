/*
 * Decides whether keyboard focus sits inside a control that takes typed input, returning true when
 * machine key handling should be locked. It walks from the focused element up its parents. Each
 * step checks text boxes, password boxes and combo boxes, then type names containing known
 * input-control fragments, compared case-insensitively. A null element gives false.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Solsarel.Cnc.Machine.Jogging.Gui.WPF;

public static class MachineKeyboardFocusGuard
{
    public static bool RequiresMachineKeyLock(DependencyObject? focusedElement)
    {
        for (var element = focusedElement; element is not null; element = GetParent(element))
        {
            if (IsKeyboardInputControl(element))
            {
                return true;
            }
        }

        return false;
    }

    private static bool IsKeyboardInputControl(DependencyObject element)
    {
        if (element is TextBoxBase or PasswordBox)
        {
            return true;
        }

        if (element is ComboBox or ComboBoxItem)
        {
            return true;
        }

        // Matches by name types not referenced here; CommandKeyEntryView, for example, contains
        // "KeyEntryView" and matches.
        var typeName = element.GetType().Name;
        return Contains(typeName, "NumericUpDown")
            || Contains(typeName, "NumericInput")
            || Contains(typeName, "InputTextBox")
            || Contains(typeName, "EnterUpdatesTextBox")
            || Contains(typeName, "KeyEntryView")
            || Contains(typeName, "InputBindingSettingsView");
    }

    private static bool Contains(string value, string part)
    {
        return value.IndexOf(part, System.StringComparison.OrdinalIgnoreCase) >= 0;
    }

    private static DependencyObject? GetParent(DependencyObject element)
    {
        // The visual parent comes first because elements inside control templates may have no
        // logical parent; content elements aren't Visuals and fall through to their logical
        // parent.
        if (element is System.Windows.Media.Visual or System.Windows.Media.Media3D.Visual3D)
        {
            var parent = System.Windows.Media.VisualTreeHelper.GetParent(element);
            if (parent is not null)
            {
                return parent;
            }
        }

        if (element is FrameworkContentElement contentElement && contentElement.Parent is not null)
        {
            return contentElement.Parent;
        }

        if (element is FrameworkElement frameworkElement && frameworkElement.Parent is not null)
        {
            return frameworkElement.Parent;
        }

        // Can return null at the top of the tree, which ends the loop.
        return LogicalTreeHelper.GetParent(element);
    }
}
