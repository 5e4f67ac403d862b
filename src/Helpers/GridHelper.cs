using System;
using System.Linq;
using System.Xml.Linq;
using DevExpress.Xpf.Grid;

namespace Alnotor.RFID.KIZ.WPF
{
    /// <summary>
    /// Saves and restores the layout of a grid's columns (visibility and order) as an XML string
    /// that starts with "&lt;XtraSerializer", the form GridColumnSaverBehavior looks for.
    /// </summary>
    public static class GridHelper
    {
        public static string SaveView(GridControl grid)
        {
            var root = new XElement("XtraSerializer",
                grid.Columns.Where(c => !string.IsNullOrEmpty(c.FieldName)).Select(c =>
                    new XElement("Column",
                        new XAttribute("FieldName", c.FieldName),
                        new XAttribute("Visible", c.Visible),
                        new XAttribute("VisibleIndex", c.VisibleIndex))));
            return root.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Columns the layout does not name keep their state; an empty or broken layout changes
        /// nothing.
        /// </summary>
        public static void LoadView(GridControl grid, string layout)
        {
            if (string.IsNullOrEmpty(layout))
                return;

            XElement root;
            try
            {
                root = XElement.Parse(layout);
            }
            catch (Exception ex)
            {
                Log.Write("GridHelper.LoadView", ex);
                return;
            }

            foreach (var element in root.Elements("Column").OrderBy(x => (int)x.Attribute("VisibleIndex")))
            {
                var column = grid.Columns[(string)element.Attribute("FieldName")];
                if (column == null)
                    continue;
                column.Visible = (bool)element.Attribute("Visible");
                if (column.Visible)
                    column.VisibleIndex = (int)element.Attribute("VisibleIndex");
            }
        }
    }
}
