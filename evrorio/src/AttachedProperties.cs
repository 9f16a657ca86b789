/*
 * Lets command bindings be set on an element through a bindable attached property. When the value
 * is set, its bindings are copied into the element's own CommandBindings.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace evrorio
{
    public sealed class AttachedProperties
    {

        public static readonly DependencyProperty CommandBindingsProperty = DependencyProperty.RegisterAttached("CommandBindings", typeof(CommandBindingCollection), typeof(AttachedProperties), new PropertyMetadata(null, OnCommandBindingChanged));

        public static void SetCommandBindings(UIElement element, CommandBindingCollection value)
        {
            element?.SetValue(CommandBindingsProperty, value);
        }

        public static CommandBindingCollection GetCommandBindings(UIElement element)
        {
            return (CommandBindingCollection)element?.GetValue(CommandBindingsProperty);
        }

        /// <summary>
        /// Only a new non-null collection on a UIElement has any effect. Its bindings are appended,
        /// and bindings added by an earlier value are not removed, so setting the property twice
        /// keeps both sets.
        /// </summary>
        private static void OnCommandBindingChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var element = sender as UIElement;
            if (element != null)
            {
                var commandBindingCollection = e.NewValue as CommandBindingCollection;
                if (commandBindingCollection != null)
                {
                    element.CommandBindings.AddRange(commandBindingCollection);
                }
            }
        }

    }

}
