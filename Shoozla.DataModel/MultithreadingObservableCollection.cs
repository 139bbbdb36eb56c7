/*
 * An ObservableCollection whose mutations are carried out on one Dispatcher's thread, so worker
 * threads can change it while its change notifications still fire on that thread. Each override
 * calls CheckAccess: on the owning thread it runs the base implementation, otherwise it re-invokes
 * itself through Dispatcher.Invoke at Send priority. Invoke blocks the calling thread until the
 * change is made. The dispatcher is either supplied to the constructor or taken from the
 * constructing thread.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Threading;

namespace Shoozla.DataModel
{
    public class MultithreadingObservableCollection<T> : ObservableCollection<T>
    {
        private delegate void SetItemCallback(int index, T item);
        private delegate void RemoveItemCallback(int index);
        private delegate void ClearItemsCallback();
        private delegate void InsertItemCallback(int index, T item);
        private delegate void MoveItemCallback(int oldIndex, int newIndex);

        private Dispatcher dispatcherUIThread;

        public Dispatcher Dispatcher
        {
            get
            {
                return dispatcherUIThread;
            }
        }

        public MultithreadingObservableCollection(Dispatcher dispatcher)
        {
            this.dispatcherUIThread = dispatcher;
        }

        public MultithreadingObservableCollection()
            : base()
        {
            this.dispatcherUIThread = Dispatcher.CurrentDispatcher;
        }

        /// <summary>
        /// Chains to the parameterless constructor, which captures the current dispatcher, then
        /// replaces it with the given one before adding items, so the adds go through that
        /// dispatcher.
        /// </summary>
        public MultithreadingObservableCollection(IEnumerable<T> collection, Dispatcher dispatcher): this()
        {
            this.dispatcherUIThread = dispatcher;
            foreach (T elem in collection)
            {
                this.Add(elem);
            }
        }

        /// <summary>
        /// A null collection leaves the contents unchanged. Otherwise Clear and each Add pass
        /// through the overrides below. From a worker thread that means one blocking dispatcher
        /// call per item and one Add notification per element after the Reset.
        /// </summary>
        public void ReplaceCollection(IEnumerable<T> collection)
        {
            if (collection != null)
            {
                Clear();
                foreach (T elem in collection)
                {
                    this.Add(elem);
                }
            }
        }

        protected override void SetItem(int index, T item)
        {
            if (this.dispatcherUIThread.CheckAccess())
            {
                base.SetItem(index, item);
            }
            else
            {
                // Index travels as the first argument and item in the params array. On the
                // dispatcher thread CheckAccess succeeds and base.SetItem runs.
                this.dispatcherUIThread.Invoke(DispatcherPriority.Send, new SetItemCallback(this.SetItem), index, new object[] { item });
            }
        }

        protected override void RemoveItem(int index)
        {
            if (this.dispatcherUIThread.CheckAccess())
            {
                base.RemoveItem(index);
            }
            else
            {
                this.dispatcherUIThread.Invoke(DispatcherPriority.Send, new RemoveItemCallback(this.RemoveItem), index);
            }
        }

        protected override void ClearItems()
        {
            if (this.dispatcherUIThread.CheckAccess())
            {
                base.ClearItems();
            }
            else
            {
                this.dispatcherUIThread.Invoke(DispatcherPriority.Send, new ClearItemsCallback(this.ClearItems));
            }
        }

        protected override void InsertItem(int index, T item)
        {
            // With no dispatcher, the insert runs directly on the calling thread without being
            // passed to another thread.
            if (this.dispatcherUIThread == null)
            {
                base.InsertItem(index, item);
                return; 
            }
            if (this.dispatcherUIThread.CheckAccess())
            {
                base.InsertItem(index, item);
            }
            else
            {
                this.dispatcherUIThread.Invoke(DispatcherPriority.Send, new InsertItemCallback(this.InsertItem), index, new object[] { item });
            }
        }

        protected override void MoveItem(int oldIndex, int newIndex)
        {
            if ((this.dispatcherUIThread.CheckAccess()))
            {
                base.MoveItem(oldIndex, newIndex);
            }
            else
            {
                // NewIndex goes in the params array, so the delegate receives (oldIndex, newIndex)
                // on the dispatcher thread.
                this.dispatcherUIThread.Invoke(DispatcherPriority.Send, new MoveItemCallback(this.MoveItem), oldIndex, new object[] { newIndex });
            }
        }
    }
}
