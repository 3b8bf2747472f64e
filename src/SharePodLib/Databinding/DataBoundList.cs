using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace SharePodLib.Databinding
{
    /// <summary>
    /// Diese Klasse ist für die Bindung der Daten an das GUI-Grid zuständig.
    /// Sie sollte nie direkt konstruiert werden, sondern immer von der jeweiligen Liste ausgegeben werden.
    /// </summary>
    /// <typeparam name="T">Typ des zugrundeliegenden Objektes.</typeparam>
    public class DataBoundList<T> : SortableFilteringBindingList<T>
    {
        /// <summary>
        /// Diese Funktion ist intern und kann nur aus dem Projekt durch aufgerufen werden. Man sollte sie auch zu keiner Zeit von außen aufrufen.
        /// </summary>
        internal DataBoundList()
            : base()
        {
            //Bindung einstellen:
            AllowRemove = false;
            AllowEdit = true;
            AllowNew = false;
            base.ListChanged += new ListChangedEventHandler(BasedList_ListChanged);
            // Set last so the settings above raise no change notifications; the grid then gets no
            // ListChanged events from this list until this flag is set back.
            RaiseListChangedEvents = false;
        }

        /// <summary>
        /// Entfernt einen Wert aus der DataBoundList und der ursprünglichen Liste
        /// </summary>
        /// <param name="index">Index des Wertes, welcher gelöscht werden soll</param>
        protected override void RemoveItem(int index)
        {
            if (base.OriginalList.Count > 0)
            {
                // The item is read by index before base.RemoveItem drops it, since the index no
                // longer points at it afterwards. An empty original list is left alone.
                base.OriginalList.Remove(base[index]);
            }
            base.RemoveItem(index);
        }

        /// <summary>
        /// Wird ein neuer Wert hinzugefügt so wird dieser Event geworfen. Dieser fügt den Wert zur ursprünglichen Liste hinzu.
        /// </summary>
        /// <param name="sender">DataBoundList, bei der Änderung aufgetreten ist </param>
        /// <param name="e">Änderung</param>
        private void BasedList_ListChanged(object sender, ListChangedEventArgs e)
        {
            if (e.ListChangedType == ListChangedType.ItemAdded)
            {
                if (base.OriginalList.Count > 0)
                {
                    // Only an ItemAdded change copies the new item into a non-empty original list;
                    // into an empty one nothing is copied.
                    base.OriginalList.Add(base[e.NewIndex]);
                }
            }
        }

        public List<T> FindAll(Predicate<T> match)
        {
            // The cast holds only while Items is backed by a List<T>; otherwise it throws
            // InvalidCastException.
            return ((List<T>)this.Items).FindAll(match);
        }
    }
}
