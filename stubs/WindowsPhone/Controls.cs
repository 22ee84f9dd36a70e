// Stand-in for the Windows Phone SDK: the controls of System.Windows.Controls that the app's pages use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media;
using System.Windows.Navigation;

namespace System.Windows.Controls
{
    /// <summary>
    /// Children of a panel or items of a list; each added element takes the owner as its parent.
    /// </summary>
    public class UIElementCollection : Collection<object>
    {
        private readonly FrameworkElement _owner;

        internal UIElementCollection(FrameworkElement owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// An element that already has a parent is silently moved here; Silverlight throws when an
        /// element is added while it is still another element's child.
        /// </summary>
        protected override void InsertItem(int index, object item)
        {
            if (item is FrameworkElement)
            {
                ((FrameworkElement)item).Parent = _owner;
            }
            base.InsertItem(index, item);
        }
    }

    public class ItemCollection : List<object>
    {
    }

    public class Control : FrameworkElement
    {
        public bool IsEnabled
        {
            get { return GetValue<bool>("IsEnabled", true); }
            set { SetValue("IsEnabled", value); }
        }
    }

    public class ContentControl : Control
    {
        public object Content
        {
            get { return GetValue<object>("Content"); }
            set
            {
                if (value is FrameworkElement)
                {
                    ((FrameworkElement)value).Parent = this;
                }
                SetValue("Content", value);
            }
        }
    }

    public class UserControl : ContentControl
    {
    }

    public class Page : UserControl
    {
        public NavigationService NavigationService { get; internal set; }

        public NavigationContext NavigationContext { get; internal set; }

        protected virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        protected virtual void OnNavigatedFrom(NavigationEventArgs e)
        {
        }

        internal void RaiseNavigatedTo(NavigationEventArgs e)
        {
            OnNavigatedTo(e);
        }

        internal void RaiseNavigatedFrom(NavigationEventArgs e)
        {
            OnNavigatedFrom(e);
        }
    }

    public class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;

        internal void RaiseClick()
        {
            if (Click != null)
            {
                Click(this, new RoutedEventArgs());
            }
        }
    }

    public class Button : ButtonBase
    {
    }

    public class HyperlinkButton : ButtonBase
    {
    }

    public class TextBlock : FrameworkElement
    {
        public string Text
        {
            get { return GetValue<string>("Text"); }
            set { SetValue("Text", value); }
        }

        public Brush Foreground
        {
            get { return GetValue<Brush>("Foreground"); }
            set { SetValue("Foreground", value); }
        }
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source
        {
            get { return GetValue<ImageSource>("Source"); }
            set { SetValue("Source", value); }
        }
    }

    public class ProgressBar : Control
    {
        public double Value
        {
            get { return GetValue<double>("Value"); }
            set { SetValue("Value", value); }
        }

        public double Maximum
        {
            get { return GetValue<double>("Maximum", 100); }
            set { SetValue("Maximum", value); }
        }
    }

    public class Panel : FrameworkElement
    {
        private readonly UIElementCollection _children;

        public Panel()
        {
            _children = new UIElementCollection(this);
        }

        public UIElementCollection Children
        {
            get { return _children; }
        }
    }

    public class Grid : Panel
    {
    }

    public class StackPanel : Panel
    {
    }

    public class ItemsControl : Control
    {
        private readonly UIElementCollection _items;

        public ItemsControl()
        {
            _items = new UIElementCollection(this);
        }

        /// <summary>
        /// The items of ItemsSource when it is set, else the items the XAML lists.
        /// </summary>
        public ItemCollection Items
        {
            // Each get builds a new list, so adding to Items changes nothing shown, unlike
            // Silverlight, where Items is the control's own live collection.
            get
            {
                ItemCollection items = new ItemCollection();
                foreach (object item in (IEnumerable)ItemsSource ?? _items)
                {
                    items.Add(item);
                }
                return items;
            }
        }

        internal UIElementCollection LiteralItems
        {
            get { return _items; }
        }

        public IEnumerable ItemsSource
        {
            get { return GetValue<IEnumerable>("ItemsSource"); }
            set { SetValue("ItemsSource", value); }
        }

        public DataTemplate ItemTemplate { get; set; }
    }

    /// <summary>
    /// Carries no AddedItems or RemovedItems, unlike the Silverlight class, so handlers here learn
    /// of the change only from the list's SelectedIndex or SelectedItem.
    /// </summary>
    public class SelectionChangedEventArgs : RoutedEventArgs
    {
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class ListBox : ItemsControl
    {
        private int _selectedIndex = -1;

        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                if (_selectedIndex != value)
                {
                    _selectedIndex = value;
                    if (SelectionChanged != null)
                    {
                        SelectionChanged(this, new SelectionChangedEventArgs());
                    }
                }
            }
        }

        public object SelectedItem
        {
            get { return _selectedIndex < 0 ? null : Items[_selectedIndex]; }
        }

        public event SelectionChangedEventHandler SelectionChanged;
    }
}
