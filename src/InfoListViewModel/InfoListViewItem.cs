using System.Collections.Generic;

namespace dBadge2_Upgrade_Utility.InfoListViewModel
{
    /// <summary>
    /// A row of the main window's list: the texts of its five columns, and the rows beneath it.
    /// </summary>
    public class InfoListViewItem
    {
        public List<InfoListViewItem> subItems = new List<InfoListViewItem>();

        public virtual string Column1 { get { return (string.Empty); } }
        public virtual string Column2 { get { return (string.Empty); } }
        public virtual string Column3 { get { return (string.Empty); } }
        public virtual string Column4 { get { return (string.Empty); } }
        public virtual string Column5 { get { return (string.Empty); } }
    }
}
