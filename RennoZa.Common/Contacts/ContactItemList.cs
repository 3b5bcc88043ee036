/*
 * Keeps an ordered list of contact items and renumbers each item's Rank to its index after every
 * add, remove or update. The re-sort uses the item type's default comparer. itemByRank depends on
 * this renumbering, because it simply reads the item at index rank. The Primary setter flags only
 * the given item and clears every other; the getter returns the first flagged item, or null if
 * none is flagged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RennoZa.Common.Common.Interfaces;

namespace RennoZa.Common.Contacts
{
    /// <summary>
    /// Generic class which is used as storage for all contact item elements. (Addresses, Phones, Profiles, Customs).
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class ContactItemList<T> : IEnumerable<T> where T : ContactItem
    {
        List<T> list;

        public ContactItemList()
        {
            list = new List<T>();
        }

        public T Primary
        {
            get { return GetPriItem(); }
            set { SetPriItem(value); }
        }

        public void Sort(Comparison<T> comparison)
        {
            if (list != null)
            {
                list.Sort(comparison);
            }
        }

        protected void SetPriItem(T primary)
        {
            foreach (T item in list)
            {
                item.Primary = (item == primary);
            }
        }

        protected T GetPriItem()
        {
            foreach (T item in list)
            {
                if (item.Primary)
                {
                    return item;
                }
            }
            return null;
        }

        //abstraction for an item
        public T itemAt(int ind)
        {
            // An index outside the list returns null instead of throwing.
            if (ind >= 0 && ind < this.list.Count())
                return this.list[ind];
            return null;
        }
        public T itemByRank(int rank)
        {
            return itemAt(rank);
        }
        public Int32 Count()
        {
            return this.list.Count();
        }

        public void incrementRanksAbove(int rank)
        {
            for (int i = 0; i < this.list.Count(); i++)
            {
                T item = (T)this.list[i];
                if (item.Rank >= rank)
                {
                    this.list[i].Rank += 1;
                }
            }
        }
        public void recalculateRank()
        {
            for (int i = 0; i < this.list.Count(); i++)
            {
                T item = (T)this.list[i];

                item.Rank = i;
            }
        }

        public void itemAdd(T item)
        {
            // Ranks at or above the new item's rank move up by one to make room. For example, with
            // ranks 0, 1, 2, adding an item of rank 1 makes the old ranks 0, 2, 3. After the sort,
            // recalculateRank sets every rank to its position.
            incrementRanksAbove(item.Rank);
            this.list.Add(item);
            this.list.Sort();
            recalculateRank();
        }

        public void itemAddEnd(T item)
        {
            // The item gets the next free rank before the sort and renumbering.
            item.Rank = this.list.Count();
            this.list.Add(item);
            this.list.Sort();
            recalculateRank();
        }

        public void itemRemove(T item)
        {
            this.list.Remove(item);
            recalculateRank();
        }

        public void Clear()
        {            
            while (list.Count>0)
                list.RemoveAt(0);
        }

        public void itemUpdate(T item)
        {
            // An item not yet in the list is added. The list is re-sorted and renumbered in both
            // cases, so a change to an existing item's sort key is reflected.
            if (list.IndexOf(item) < 0)
                this.itemAdd((T)item);
            this.list.Sort();
            this.recalculateRank();
        }

        #region IEnumerable<T> Members

        public IEnumerator<T> GetEnumerator()
        {
            return list.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return list.GetEnumerator();
        }

        #endregion
    }
}
