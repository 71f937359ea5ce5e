/*
 * Keeps an ObservableCollection together with one selected item, exposed as the item, its
 * zero-based SelectedIndex and its one-based SelectedNum. Only the SelectedItem setter recomputes
 * the stored index and number. The other two setters route into it, so every change of selection
 * ends with the same notifications and the SelectedChanged event.
 */
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace selleVik.WpfToolkits.SimpleMVVM
{
    //数据集合包装器
    public class SelectedDataWrapper<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Starts with no items and no selection: SelectedIndex -1, SelectedNum 0.
        /// </summary>
        public SelectedDataWrapper()
        {
        }

        /// <summary>
        /// The collection is empty at this point, so a non-null item is always added and becomes
        /// index 0, number 1. A null item for a reference T is still added, but it equals the null
        /// field, so the selection stays at -1.
        /// </summary>
        public SelectedDataWrapper(T defaultItem)
        {
            if (!Contains(defaultItem)) Add(defaultItem);
            SelectedItem = defaultItem;
        }

        //当前选中项变化
        public event System.EventHandler SelectedChanged;

        /// <summary>
        /// Raised by the SelectedItem setter after the index and number notifications and before
        /// the final PropertyChangedArgs notification.
        /// </summary>
        protected void OnSelectedChanged()
        {
            SelectedChanged?.Invoke(this, System.EventArgs.Empty);
        }

        private T _selectedItem = default(T);

        public T SelectedItem
        {
            get => _selectedItem;
            set
            {
                if (Equals(_selectedItem, value)) return;
                Set(nameof(SelectedItem), ref _selectedItem, value);
                // A null item, or one not in the collection, gives index -1, so SelectedNum
                // becomes 0.
                if (_selectedItem == null || !Contains(_selectedItem))
                {
                    _selectedIndex = -1;
                }
                else
                {
                    _selectedIndex = IndexOf(_selectedItem);
                }

                _selectedNum = _selectedIndex + 1;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SelectedIndex)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SelectedNum)));
                OnSelectedChanged();
                OnPropertyChanged(PropertyChangedArgs.SelectedItem);
            }
        }

        private string _title = "";

        public string Title
        {
            get => _title;
            set
            {
                if (string.Equals(_title, value, System.StringComparison.Ordinal)) return;
                Set(nameof(Title), ref _title, value);
                OnPropertyChanged(PropertyChangedArgs.Title);
            }
        }

        private bool _isfocus = false;

        public bool IsFocus
        {
            get => _isfocus;
            set
            {
                if (_isfocus == value) return;
                Set(nameof(IsFocus), ref _isfocus, value);
                OnPropertyChanged(PropertyChangedArgs.IsFocus);
            }
        }

        private int _selectedIndex = -1;

        public int SelectedIndex
        {
            get => _selectedIndex;
            set
            {
                if (_selectedIndex == value) return;
                // An out-of-range value leaves the selection untouched, but the notification below
                // still fires, so a bound control rereads the old index. For example, with 3
                // items, setting 5 keeps the current selection.
                if (value >= 0 && value < Count) SelectedItem = Items[value];
                OnPropertyChanged(PropertyChangedArgs.SelectedIndex);
            }
        }

        private int _selectedNum = 0;

        public int SelectedNum
        {
            get => _selectedNum;
            set
            {
                if (_selectedNum == value) return;
                // Converts the one-based number: 2 selects Items[1], while 0 becomes -1 and
                // selects nothing.
                SelectedIndex = value - 1;
                OnPropertyChanged(PropertyChangedArgs.SelectedNum);
            }
        }


        private void Set<T1>(string pname, ref T1 ori, T1 value)
        {
            ori = value;
            OnPropertyChanged(new PropertyChangedEventArgs(pname));
        }
    }
}
