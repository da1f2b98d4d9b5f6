// Stand-in for ObjectListView (namespace BrightIdeasSoftware), which NuGet does not serve:
// a plain ListView that shows each model object's AspectName values in its columns, with
// only the members that the window sets and calls.
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace BrightIdeasSoftware
{
    public class OLVColumn : ColumnHeader
    {
        public string AspectName { get; set; }
        public Rectangle? CellPadding { get; set; }
        public bool FillsFreeSpace { get; set; }

        public string GetStringValue(object model)
        {
            object value = model.GetType().GetProperty(AspectName)?.GetValue(model, null);
            return value?.ToString() ?? "";
        }
    }

    public class ObjectListView : ListView, ISupportInitialize
    {
        public enum ColumnSelectBehaviour { None, InlineMenu, Submenu, ModelDialog }

        readonly List<object> objects = new List<object>();

        public List<OLVColumn> AllColumns { get; } = new List<OLVColumn>();
        /// <summary>
        /// These settings are only stored in this stub, and none of them changes drawing, filtering
        /// or column menus, unlike ObjectListView, where they do.
        /// </summary>
        public bool HeaderWordWrap { get; set; }
        public bool IncludeColumnHeadersInCopy { get; set; }
        public int RowHeight { get; set; }
        public ColumnSelectBehaviour SelectColumnsOnRightClickBehaviour { get; set; }
        public bool ShowImagesOnSubItems { get; set; }
        public bool UseSubItemCheckBoxes { get; set; }
        public bool UseExplorerTheme { get; set; }
        public bool UseFiltering { get; set; }

        // The stand-in keeps every row as a real item, so a "virtual" list shows and selects them too.
        public new bool VirtualMode { get; set; }

        public ListViewItem SelectedItem => SelectedItems.Count > 0 ? SelectedItems[0] : null;

        public void AddObject(object model) => AddObjects(new[] { model });

        public void AddObjects(ICollection models)
        {
            foreach (object model in models)
            {
                objects.Add(model);
                var item = new ListViewItem();
                for (int i = 1; i < Columns.Count; i++)
                {
                    item.SubItems.Add("");
                }
                Items.Add(item);
                RefreshObject(model);
            }
        }

        public void RefreshObject(object model)
        {
            int index = objects.IndexOf(model);
            if (index >= 0)
            {
                for (int i = 0; i < Columns.Count; i++)
                {
                    Items[index].SubItems[i].Text = ((OLVColumn)Columns[i]).GetStringValue(model);
                }
            }
        }

        public int GetItemCount() => Items.Count;

        void ISupportInitialize.BeginInit() { }

        void ISupportInitialize.EndInit() { }
    }

    public class FastObjectListView : ObjectListView
    {
    }
}
