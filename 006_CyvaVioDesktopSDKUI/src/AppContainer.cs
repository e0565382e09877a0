/*
 * Declares a templated content control with a header for a toolbar panel and a combo list, plus
 * the plain item type the combo shows. The control holds no logic of its own: its four dependency
 * properties only store values for its default style's template to bind to, and the main content
 * goes in the inherited Content. The attribute on the class marks it obsolete and tells callers to
 * use a standard panel instead.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace CyvaVio.Desktop.SDK.UI
{
    /// <summary>
    /// Content control with a header that can hold a toolbar and a combo of items.
    /// <para>Primary content placed into ContentControl's Content.</para>
    /// </summary>
    [Obsolete("This class is no more supported. Replace usage by any other container (StackPanel, Grid...).")]
    public class AppContainer : ContentControl
    {
        /// <summary>
        /// Items for the header combo; the default is null, so the combo has nothing to show until
        /// a sequence is assigned.
        /// </summary>
        public static readonly DependencyProperty ComboItemsSourceProperty =
            DependencyProperty.Register("ComboItemsSource", typeof(System.Collections.Generic.IEnumerable<AppToolbarComboItem>), typeof(AppContainer), new PropertyMetadata(null));

        /// <summary>
        /// Visible by default; setting Collapsed or Hidden is the only switch the control offers
        /// for hiding the whole header.
        /// </summary>
        public static readonly DependencyProperty HeaderVisibilityProperty =
            DependencyProperty.Register("HeaderVisibility", typeof(Visibility), typeof(AppContainer), new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Stored separately from ComboItemsSource; nothing here checks that the selected item
        /// belongs to that sequence.
        /// </summary>
        public static readonly DependencyProperty SelectedComboItemProperty =
            DependencyProperty.Register("SelectedComboItem", typeof(AppToolbarComboItem), typeof(AppContainer), new PropertyMetadata(null));

        /// <summary>
        /// Registered without metadata, so the default is null and no toolbar panel is shown until
        /// one is set.
        /// </summary>
        public static readonly DependencyProperty ToolbarContentProperty =
            DependencyProperty.Register("ToolbarContent", typeof(Panel), typeof(AppContainer));

        static AppContainer()
        {
            // Makes the control look up a style keyed by its own type, so a default style for
            // AppContainer must exist or nothing is drawn.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AppContainer), new FrameworkPropertyMetadata(typeof(AppContainer)));
        }

        public System.Collections.Generic.IEnumerable<AppToolbarComboItem> ComboItemsSource
        {
            get { return (System.Collections.Generic.IEnumerable<AppToolbarComboItem>)GetValue(ComboItemsSourceProperty); }
            set { SetValue(ComboItemsSourceProperty, value); }
        }

        public Visibility HeaderVisibility
        {
            get { return (Visibility)GetValue(HeaderVisibilityProperty); }
            set { SetValue(HeaderVisibilityProperty, value); }
        }

        public AppToolbarComboItem SelectedComboItem
        {
            get { return (AppToolbarComboItem)GetValue(SelectedComboItemProperty); }
            set { SetValue(SelectedComboItemProperty, value); }
        }

        public Panel ToolbarContent
        {
            get { return (Panel)GetValue(ToolbarContentProperty); }
            set { SetValue(ToolbarContentProperty, value); }
        }
    }

    /// <summary>
    /// Plain data holder for one combo entry; both labels are unvalidated strings and may be null.
    /// </summary>
    public class AppToolbarComboItem
    {
        public string ComponentLabel { get; set; }
        public string FeatureLabel { get; set; }
    }
}
