// Stand-in for the commercial ActiveX report grid (AxXtremeReportControl / XtremeReportControl),
// which cannot be had here. A managed Control with only the members the Security Center calls:
// columns, records and items, Populate building one group row per caption of the first GroupsOrder
// column followed by its item rows, painting, HitTest, checkbox clicks raising ItemCheck, and
// MouseDownEvent (button 1 left, 2 right).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using XtremeReportControl;

namespace XtremeReportControl
{
    public enum XTPReportBorderStyle { xtpReportBorderNone, xtpReportBorderFlat, xtpReportBorderSingle }
    public enum XTPReportColumnStyle { xtpReportColumnShaded, xtpReportColumnFlat, xtpReportColumnExplorer }
    public enum XTPColumnAlignment { xtpAlignmentLeft, xtpAlignmentCenter, xtpAlignmentRight, xtpAlignmentIconCenter }
    public enum XTPReportHitTestInfoCode { xtpReportHitTestUnknown, xtpReportHitTestHeader, xtpReportHitTestGroup, xtpReportHitTestItem }
    public enum XTPImageState { xtpImageNormal }

    public class ReportColumn
    {
        public int ItemIndex;
        public string Caption;
        public int Width;
        public bool Visible = true;
        public bool Sortable = true;
        public XTPColumnAlignment HeaderAlignment;
    }

    public class ReportColumns : IEnumerable
    {
        internal List<ReportColumn> _columns = new List<ReportColumn>();

        public ReportColumn Add(int index, string caption, int width, bool resizable)
        {
            ReportColumn column = new ReportColumn { ItemIndex = index, Caption = caption, Width = width };
            _columns.Add(column);
            return column;
        }

        public ReportColumn get_Column(int index)
        {
            return _columns[index];
        }

        public IEnumerator GetEnumerator()
        {
            return _columns.GetEnumerator();
        }
    }

    public class ReportRecordItem
    {
        public object Value;
        public bool HasCheckbox;
        public bool Editable = true;
        public bool Checked;
        public uint ForeColor;
        public XTPColumnAlignment Alignment;
        public string GroupCaption = string.Empty;
        public int Icon;
        public int Index;
        public ReportRecord Record;
    }

    public class ReportRecord : IEnumerable
    {
        private List<ReportRecordItem> _items = new List<ReportRecordItem>();
        public object Tag;

        public ReportRecordItem AddItem(object value)
        {
            ReportRecordItem item = new ReportRecordItem { Value = value, Index = _items.Count, Record = this };
            _items.Add(item);
            return item;
        }

        public ReportRecordItem this[int index]
        {
            get { return _items[index]; }
        }

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }

    public class ReportRecords : IEnumerable
    {
        internal List<ReportRecord> _records = new List<ReportRecord>();

        public ReportRecord Add()
        {
            ReportRecord record = new ReportRecord();
            _records.Add(record);
            return record;
        }

        public IEnumerator GetEnumerator()
        {
            return _records.GetEnumerator();
        }
    }

    public class ReportRow
    {
        public bool GroupRow;
        public ReportRecord Record;
        public string Caption;
        public ReportRows Childs = new ReportRows();
    }

    public class ReportRows : IEnumerable
    {
        internal List<ReportRow> _rows = new List<ReportRow>();

        public int Count
        {
            get { return _rows.Count; }
        }

        public ReportRow get_Row(int index)
        {
            return _rows[index];
        }

        public void DeleteAll()
        {
            _rows.Clear();
        }

        public IEnumerator GetEnumerator()
        {
            return _rows.GetEnumerator();
        }
    }

    public class ReportHitTestInfo
    {
        public XTPReportHitTestInfoCode ht;
        public ReportRow Row;
        public ReportColumn Column;
    }

    public class ReportPaintManager
    {
        public XTPReportColumnStyle ColumnStyle;
    }

    public class ReportImageManager
    {
        internal Dictionary<int, Image> _images = new Dictionary<int, Image>();

        /// <summary>
        /// The image is copied, so the file may be deleted once this returns.
        /// </summary>
        public void LoadBitmap(string path, int id, XTPImageState state)
        {
            using (Image image = Image.FromFile(path))
            {
                _images[id] = new Bitmap(image);
            }
        }
    }
}

namespace AxXtremeReportControl
{
    public class _DReportControlEvents_MouseDownEvent
    {
        public short button;
        public short shift;
        public int x;
        public int y;

        public _DReportControlEvents_MouseDownEvent(short button, short shift, int x, int y)
        {
            this.button = button;
            this.shift = shift;
            this.x = x;
            this.y = y;
        }
    }

    public class _DReportControlEvents_ItemCheckEvent
    {
        public ReportRow row;
        public ReportRecordItem item;

        public _DReportControlEvents_ItemCheckEvent(ReportRow row, ReportRecordItem item)
        {
            this.row = row;
            this.item = item;
        }
    }

    public delegate void _DReportControlEvents_MouseDownEventHandler(object sender, _DReportControlEvents_MouseDownEvent e);
    public delegate void _DReportControlEvents_ItemCheckEventHandler(object sender, _DReportControlEvents_ItemCheckEvent e);

    public class AxReportControl : Control, ISupportInitialize
    {
        private const int HeaderHeight = 20;
        private const int RowHeight = 18;
        private ContextMenuStrip _contextMenuStrip;
        private int _topRowIndex;

        public XTPReportBorderStyle BorderStyle;
        public bool AllowColumnRemove;
        public bool AllowColumnReorder;
        public bool AllowColumnSort;
        public bool SelectionEnable;
        public bool ShowRowFocus;
        public bool MultipleSelection;
        /// <summary>
        /// A plain field that nothing in this stub reads, unlike AxHost, where OcxState is a
        /// property that applies the persisted state of the ActiveX control.
        /// </summary>
        public AxHost.State OcxState;
        public ReportPaintManager PaintManager = new ReportPaintManager();
        public ReportColumns Columns = new ReportColumns();
        public List<ReportColumn> GroupsOrder = new List<ReportColumn>();
        public ReportRecords Records = new ReportRecords();
        public ReportRows Rows = new ReportRows();
        public ReportRows SelectedRows = new ReportRows();
        public ReportImageManager Icons = new ReportImageManager();

        public event _DReportControlEvents_MouseDownEventHandler MouseDownEvent;
        public event _DReportControlEvents_ItemCheckEventHandler ItemCheck;

        public AxReportControl()
        {
            this.DoubleBuffered = true;
            this.BackColor = SystemColors.Window;
        }

        /// <summary>
        /// Kept here rather than in Control.ContextMenuStrip, so that only the owner shows the menu.
        /// </summary>
        public new ContextMenuStrip ContextMenuStrip
        {
            get { return _contextMenuStrip; }
            set { _contextMenuStrip = value; }
        }

        public int TopRowIndex
        {
            get { return _topRowIndex; }
            set
            {
                _topRowIndex = Math.Max(0, Math.Min(value, Math.Max(0, Rows.Count - 1)));
                Invalidate();
            }
        }

        /// <summary>
        /// BeginInit and EndInit do nothing in this stub; on AxHost, EndInit is where the ActiveX
        /// control is created once initialization ends.
        /// </summary>
        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        public void Populate()
        {
            Rows.DeleteAll();
            Dictionary<string, ReportRow> groups = new Dictionary<string, ReportRow>();
            List<ReportRow> order = new List<ReportRow>();
            foreach (ReportRecord record in Records)
            {
                ReportRow row = new ReportRow { Record = record };
                if (GroupsOrder.Count == 0)
                {
                    order.Add(row);
                    continue;
                }
                ReportRecordItem groupItem = record[GroupsOrder[0].ItemIndex];
                string caption = string.IsNullOrEmpty(groupItem.GroupCaption) ? Convert.ToString(groupItem.Value) : groupItem.GroupCaption;
                ReportRow group;
                if (!groups.TryGetValue(caption, out group))
                {
                    group = new ReportRow { GroupRow = true, Caption = caption };
                    groups.Add(caption, group);
                    order.Add(group);
                }
                group.Childs._rows.Add(row);
            }
            foreach (ReportRow row in order)
            {
                Rows._rows.Add(row);
                Rows._rows.AddRange(row.Childs._rows);
            }
            TopRowIndex = _topRowIndex;
        }

        public void Redraw()
        {
            Invalidate();
        }

        public ReportHitTestInfo HitTest(int x, int y)
        {
            ReportHitTestInfo info = new ReportHitTestInfo();
            info.Column = ColumnAt(x);
            if (y < HeaderHeight)
            {
                info.ht = XTPReportHitTestInfoCode.xtpReportHitTestHeader;
                return info;
            }
            int index = _topRowIndex + (y - HeaderHeight) / RowHeight;
            if (index >= Rows.Count)
            {
                // Empty space below the rows counts as a group hit with no row.
                info.ht = XTPReportHitTestInfoCode.xtpReportHitTestGroup;
                return info;
            }
            info.Row = Rows.get_Row(index);
            info.ht = info.Row.GroupRow ? XTPReportHitTestInfoCode.xtpReportHitTestGroup : XTPReportHitTestInfoCode.xtpReportHitTestItem;
            return info;
        }

        private ReportColumn ColumnAt(int x)
        {
            int left = 0;
            foreach (ReportColumn column in Columns)
            {
                if (!column.Visible)
                {
                    continue;
                }
                if (x >= left && x < left + column.Width)
                {
                    return column;
                }
                left += column.Width;
            }
            return null;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            short button = (short)(e.Button == MouseButtons.Left ? 1 : e.Button == MouseButtons.Right ? 2 : 4);
            if (MouseDownEvent != null)
            {
                // The shift argument is always 0 in this stub, unlike the ActiveX MouseDown event,
                // which reports the Shift, Ctrl and Alt keys held down.
                MouseDownEvent(this, new _DReportControlEvents_MouseDownEvent(button, 0, e.X, e.Y));
            }
            if (button != 1)
            {
                return;
            }
            ReportHitTestInfo info = HitTest(e.X, e.Y);
            if (info.ht == XTPReportHitTestInfoCode.xtpReportHitTestItem && info.Column != null)
            {
                ReportRecordItem item = info.Row.Record[info.Column.ItemIndex];
                if (item.HasCheckbox && item.Editable)
                {
                    item.Checked = !item.Checked;
                    if (ItemCheck != null)
                    {
                        ItemCheck(this, new _DReportControlEvents_ItemCheckEvent(info.Row, item));
                    }
                    Invalidate();
                }
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            int left = 0;
            foreach (ReportColumn column in Columns)
            {
                if (!column.Visible)
                {
                    continue;
                }
                Rectangle cell = new Rectangle(left, 0, column.Width, HeaderHeight);
                g.FillRectangle(SystemBrushes.Control, cell);
                ControlPaint.DrawBorder3D(g, cell, Border3DStyle.Etched);
                TextRenderer.DrawText(g, column.Caption, Font, cell, SystemColors.ControlText, Flags(column.HeaderAlignment));
                left += column.Width;
            }
            int y = HeaderHeight;
            for (int index = _topRowIndex; index < Rows.Count && y < Height; index++, y += RowHeight)
            {
                ReportRow row = Rows.get_Row(index);
                if (row.GroupRow)
                {
                    Rectangle band = new Rectangle(0, y, Width, RowHeight);
                    g.FillRectangle(SystemBrushes.ControlLight, band);
                    using (Font bold = new Font(Font, FontStyle.Bold))
                    {
                        TextRenderer.DrawText(g, row.Caption, bold, band, SystemColors.ControlText, TextFormatFlags.VerticalCenter);
                    }
                    continue;
                }
                left = 0;
                foreach (ReportColumn column in Columns)
                {
                    if (!column.Visible)
                    {
                        continue;
                    }
                    Rectangle cell = new Rectangle(left, y, column.Width, RowHeight);
                    ReportRecordItem item = row.Record[column.ItemIndex];
                    Image icon;
                    if (item.HasCheckbox)
                    {
                        Rectangle box = new Rectangle(cell.X + (cell.Width - 13) / 2, cell.Y + (cell.Height - 13) / 2, 13, 13);
                        ControlPaint.DrawCheckBox(g, box, (item.Checked ? ButtonState.Checked : ButtonState.Normal) | (item.Editable ? 0 : ButtonState.Inactive));
                    }
                    else if (item.Icon != 0 && Icons._images.TryGetValue(item.Icon, out icon))
                    {
                        g.DrawImage(icon, cell.X + (cell.Width - icon.Width) / 2, cell.Y + (cell.Height - icon.Height) / 2);
                    }
                    else
                    {
                        Color color = Color.FromArgb((int)(0xFF000000 | item.ForeColor));
                        TextRenderer.DrawText(g, Convert.ToString(item.Value), Font, cell, color, Flags(item.Alignment));
                    }
                    left += column.Width;
                }
            }
            if (BorderStyle != XTPReportBorderStyle.xtpReportBorderNone)
            {
                ControlPaint.DrawBorder(g, ClientRectangle, SystemColors.ControlDark, ButtonBorderStyle.Solid);
            }
        }

        private static TextFormatFlags Flags(XTPColumnAlignment alignment)
        {
            TextFormatFlags flags = TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis;
            return alignment == XTPColumnAlignment.xtpAlignmentLeft ? flags : flags | TextFormatFlags.HorizontalCenter;
        }
    }
}
