/*
 * Binds localized text and tooltip onto the associated element, keyed by the Lid string. Reset
 * clears and rebuilds two bindings, each from Lid through one shared converter. One targets a
 * chosen or inferred content property; the other targets ToolTip. The converter looks up
 * AppConfig.Current.FindUiString and returns Text or ToolTip according to its parameter. Set Masks
 * flags suppress either binding. Changes to Lid, Masks or BindingTargetProperty, and a language
 * change message, all rerun Reset. Detaching unregisters and calls Reset(true), which only clears.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interactivity;
using GalaSoft.MvvmLight.Messaging;
using evrorio.configuration;
using evrorio.configuration.messages;
using evrorio.corelib.localization;

namespace evrorio.ui.controls.behaviors
{
    public sealed class LidBehavior : Behavior<FrameworkElement>
    {
        public static readonly DependencyProperty LidProperty = DependencyProperty.Register(
            "Lid", typeof (String), typeof (LidBehavior), new FrameworkPropertyMetadata(String.Empty,
                FrameworkPropertyMetadataOptions.AffectsMeasure, Lid_OnPropertyChanged));

        private static void Lid_OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
	        (d as LidBehavior)?.Reset();
        }

        public String Lid
        {
            get { return (String) GetValue(LidProperty); }
            set { SetValue(LidProperty, value); }
        }

        public static readonly DependencyProperty MasksProperty = DependencyProperty.Register(
            "Masks", typeof (LidMasks), typeof (LidBehavior), new FrameworkPropertyMetadata(LidMasks.None,
                FrameworkPropertyMetadataOptions.AffectsMeasure, Masks_OnPropertyChanged));

        private static void Masks_OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as LidBehavior)?.Reset();
        }

        public LidMasks Masks
        {
            get { return (LidMasks) GetValue(MasksProperty); }
            set { SetValue(MasksProperty, value); }
        }

        public static readonly DependencyProperty BindingTargetPropertyProperty = DependencyProperty.Register(
            "BindingTargetProperty", typeof (DependencyProperty), typeof (LidBehavior),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None,
                BindingTargetProperty_PropertyChangedCallback));

        private static void BindingTargetProperty_PropertyChangedCallback(DependencyObject d,
                                                                          DependencyPropertyChangedEventArgs e)
        {
	        (d as LidBehavior)?.BindingTargetProperty_PropertyChangedCallback(e);
        }

        /// <summary>
        /// Reset clears only the current target, so the binding on the previous property has to be
        /// removed here. Otherwise the old property would keep showing localized text.
        /// </summary>
        private void BindingTargetProperty_PropertyChangedCallback(DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue != null)
            {
                BindingOperations.ClearBinding(AssociatedObject, (DependencyProperty) e.OldValue);
                BindingOperations.ClearBinding(AssociatedObject, FrameworkElement.ToolTipProperty);
            }

            Reset();
        }

        public DependencyProperty BindingTargetProperty
        {
            get { return (DependencyProperty) GetValue(BindingTargetPropertyProperty); }
            set { SetValue(BindingTargetPropertyProperty, value); }
        }

        /// <summary>
        /// With finalize true, Reset clears the bindings and creates none. Without an associated
        /// object there is nothing to bind yet; OnAttached calls Reset again later.
        /// </summary>
        private void Reset(Boolean finalize = false)
        {
            if (AssociatedObject == null)
            {
                return;
            }

            var bindingTargetProperty = BindingTargetProperty;
            if (bindingTargetProperty == null)
            {
                // HeaderedContentControl derives from ContentControl, so it must be tested first
                // or its Content would be bound instead of its Header. Other element types get no
                // text binding, only the tooltip.
                if (AssociatedObject is TextBlock)
                {
                    bindingTargetProperty = TextBlock.TextProperty;
                }
                else if (AssociatedObject is HeaderedContentControl || AssociatedObject is MenuItem)
                {
                    bindingTargetProperty = HeaderedItemsControl.HeaderProperty;
                }
                else if (AssociatedObject is ContentControl)
                {
                    bindingTargetProperty = ContentControl.ContentProperty;
                }
            }

            if (bindingTargetProperty != null)
            {
                // Clearing first matters when the Text mask is set or finalize is true. No new
                // binding replaces the old one then, so it would otherwise remain.
                BindingOperations.ClearBinding(AssociatedObject, bindingTargetProperty);

                // The text is bound only when the Text flag is absent from Masks.
                if (!finalize && (Masks & LidMasks.Text) == LidMasks.None)
                {
                    // The source is this behavior's own Lid, so a new Lid value reruns the
                    // converter through the binding.
                    var binding = new Binding("Lid")
                    {
                        Source = this,
                        Mode = BindingMode.OneWay,
                        Converter = _LidConverter,
                        ConverterParameter = LID_TEXT
                    };

                    BindingOperations.SetBinding(AssociatedObject, bindingTargetProperty, binding);
                }
            }

            BindingOperations.ClearBinding(AssociatedObject, FrameworkElement.ToolTipProperty);
            // Same rule as above, using the ToolTip flag.
            if (!finalize && (Masks & LidMasks.ToolTip) == LidMasks.None)
            {
                var tooltipBinding = new Binding("Lid")
                {
                    Source = this,
                    Mode = BindingMode.OneWay,
                    Converter = _LidConverter,
                    ConverterParameter = LID_TOOLTIP
                };

                BindingOperations.SetBinding(AssociatedObject, FrameworkElement.ToolTipProperty, tooltipBinding);
            }
        }

        private sealed class LidConverter : IValueConverter
        {
            /// <summary>
            /// A non-string value, an unknown lid or an unrecognized parameter returns
            /// Binding.DoNothing, which leaves the target's current value in place.
            /// </summary>
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                if (value is String)
                {
                    var lid = (String) value;
	                var uiString = AppConfig.Current.FindUiString(lid);

                    if (uiString != null && parameter is String)
                    {
                        switch ((String) parameter)
                        {
                            case LID_TEXT:
                                return uiString.Text;
                            case LID_TOOLTIP:
                                return uiString.ToolTip;
                        }
                    }
                }
                return Binding.DoNothing;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Lid itself does not change on a language switch, so the bindings would not convert again
        /// unless Reset rebuilds them.
        /// </summary>
        private void OnReceived_ConfigurationChangedMessage(ConfigurationChangedMessage message)
        {
            // Only a language change triggers a rebinding of Lid.
            if (message.OldSystem.Language != AppConfig.Current.System.Language)
            {
                Reset();
            }
        }

        #region Overriden Methods

        protected override void OnAttached()
        {
            base.OnAttached();
            // Binds before registering, so the element shows text even if no configuration message
            // ever arrives.
            Reset();
            Messenger.Default.Register<ConfigurationChangedMessage>(this, OnReceived_ConfigurationChangedMessage);
        }

        protected override void OnDetaching()
        {
            // Unregisters first, so a message arriving during detach cannot rebind what
            // Reset(true) clears.
            Messenger.Default.Unregister<ConfigurationChangedMessage>(this, OnReceived_ConfigurationChangedMessage);
            Reset(true);
            base.OnDetaching();
        }

        #endregion

        private const String LID_TEXT = "TEXT";
        private const String LID_TOOLTIP = "TOOLTIP";

        /// <summary>
        /// The converter has no fields, so one instance serves every behavior and both bindings,
        /// told apart by ConverterParameter.
        /// </summary>
        private static readonly LidConverter _LidConverter = new LidConverter();
    }
}
