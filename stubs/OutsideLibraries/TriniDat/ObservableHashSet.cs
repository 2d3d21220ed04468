// Stand-in for TriniDat.AFW.Shared.ObservableHashSet<T> (TriniDat application framework): a set that
// reports its changes like an ObservableCollection. Only the members 004 calls.
using System.Collections;
using System.Collections.Specialized;

namespace TriniDat.AFW.Shared
{
    public class ObservableHashSet<T> : IEnumerable<T>, INotifyCollectionChanged
    {
        private readonly HashSet<T> _items = new HashSet<T>();

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public int Count => _items.Count;

        public bool Add(T item)
        {
            if (!_items.Add(item))
            {
                return false;
            }
            OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new List<T> { item }));
            return true;
        }

        public void UnionWith(IEnumerable<T> items)
        {
            // Reported as a reset: WPF collection views take no multi-item adds.
            if (items.Where(_items.Add).ToList().Count > 0)
            {
                OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        public bool Remove(T item)
        {
            if (!_items.Remove(item))
            {
                return false;
            }
            OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, new List<T> { item }));
            return true;
        }

        public void Clear()
        {
            if (_items.Count == 0)
            {
                return;
            }
            _items.Clear();
            OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public bool Contains(T item) => _items.Contains(item);
        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();

        private void OnChanged(NotifyCollectionChangedEventArgs e)
        {
            CollectionChanged?.Invoke(this, e);
        }
    }
}
