// Stand-in for ObjectListView's TreeListView, OLVColumn and OLVListItem: only what this
// project calls. A virtual ListView that shows each row object's column texts by the columns'
// AspectName, with the children of every row that can expand listed beneath it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace BrightIdeasSoftware
{
    public delegate bool CanExpandGetterDelegate(object model);
    public delegate IEnumerable ChildrenGetterDelegate(object model);

    public class OLVColumn : ColumnHeader
    {
        public string AspectName { get; set; }
        public bool FillsFreeSpace { get; set; }
    }

    public class OLVListItem : ListViewItem
    {
        public OLVListItem(object rowObject)
        {
            RowObject = rowObject;
        }

        public object RowObject { get; private set; }
    }

    public class TreeListView : ListView, ISupportInitialize
    {
        private readonly List<object> rows = new List<object>();

        public TreeListView()
        {
            RetrieveVirtualItem += OnRetrieveVirtualItem;
        }

        public CanExpandGetterDelegate CanExpandGetter { get; set; }
        public ChildrenGetterDelegate ChildrenGetter { get; set; }
        public bool UseAlternatingBackColors { get; set; }

        /// <summary>
        /// A ListView's rows are as tall as its small images, so a blank image list sets it.
        /// </summary>
        public int RowHeight
        {
            get { return (SmallImageList == null ? Font.Height : SmallImageList.ImageSize.Height); }
            set { SmallImageList = new ImageList { ImageSize = new Size(1, value) }; }
        }

        public OLVListItem SelectedItem
        {
            get { return (SelectedIndices.Count == 0 ? null : (OLVListItem)Items[SelectedIndices[0]]); }
            set
            {
                SelectedIndices.Clear();
                if (value != null)
                {
                    SelectedIndices.Add(rows.IndexOf(value.RowObject));
                }
            }
        }

        public void SetObjects(IEnumerable objects)
        {
            // The selection is cleared while its rows are still there.
            SelectedIndices.Clear();
            rows.Clear();
            foreach (object model in objects)
            {
                AddRow(model);
            }
            VirtualListSize = rows.Count;
            FillFreeSpace();
            Invalidate();
            OnSelectedIndexChanged(EventArgs.Empty);
        }

        public void BeginInit() { }

        public void EndInit() { }

        /// <summary>
        /// Every expandable row's children are listed at once, recursively, in this stub, unlike
        /// ObjectListView's TreeListView, which starts with branches collapsed and shows children
        /// only after a row is expanded.
        /// </summary>
        private void AddRow(object model)
        {
            rows.Add(model);
            if ((CanExpandGetter != null) && (ChildrenGetter != null) && CanExpandGetter(model))
            {
                foreach (object child in ChildrenGetter(model))
                {
                    AddRow(child);
                }
            }
        }

        private void OnRetrieveVirtualItem(object sender, RetrieveVirtualItemEventArgs e)
        {
            object model = rows[e.ItemIndex];
            OLVListItem item = new OLVListItem(model);
            for (int i = 0; i < Columns.Count; i++)
            {
                OLVColumn column = Columns[i] as OLVColumn;
                // Only a single property name works as AspectName here, unlike ObjectListView,
                // which also follows dotted paths.
                object aspect = ((column == null) || (column.AspectName == null)) ? null : model.GetType().GetProperty(column.AspectName).GetValue(model, null);
                string text = Convert.ToString(aspect);
                if (i == 0)
                {
                    item.Text = text;
                }
                else
                {
                    item.SubItems.Add(text);
                }
            }
            if (UseAlternatingBackColors && (e.ItemIndex % 2 == 1))
            {
                item.BackColor = Color.Lavender;
            }
            e.Item = item;
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            FillFreeSpace();
        }

        private void FillFreeSpace()
        {
            int used = 0;
            foreach (ColumnHeader column in Columns)
            {
                used += (column is OLVColumn && ((OLVColumn)column).FillsFreeSpace) ? 0 : column.Width;
            }
            foreach (ColumnHeader column in Columns)
            {
                if (column is OLVColumn && ((OLVColumn)column).FillsFreeSpace)
                {
                    column.Width = Math.Max(ClientSize.Width - used, 0);
                }
            }
        }

        protected override void OnDrawColumnHeader(DrawListViewColumnHeaderEventArgs e)
        {
            e.DrawDefault = true;
        }

        protected override void OnDrawItem(DrawListViewItemEventArgs e)
        {
            e.DrawDefault = true;
        }

        protected override void OnDrawSubItem(DrawListViewSubItemEventArgs e)
        {
            e.DrawDefault = true;
        }
    }
}
