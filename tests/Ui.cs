using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using AxXtremeReportControl;
using XtremeReportControl;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Seagull.Security.Tests
{
    /// <summary>
    /// Drives the screens as a user would: private controls are reached by name, and a dialog or
    /// message box opened modally is answered from a timer running inside its loop.
    /// </summary>
    internal static class Ui
    {
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        public static T Get<T>(object owner, string name)
        {
            for (Type type = owner.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, Any);
                if (field != null)
                {
                    return (T)field.GetValue(owner);
                }
            }
            throw new ArgumentException(name);
        }

        public static object Call(object owner, string name, params object[] args)
        {
            return owner.GetType().GetMethod(name, Any).Invoke(owner, args);
        }

        public static void Click(object owner, string buttonName)
        {
            Get<Button>(owner, buttonName).PerformClick();
        }

        public static void Mouse(AxReportControl grid, int x, int y, MouseButtons button)
        {
            Call(grid, "OnMouseDown", new MouseEventArgs(button, 1, x, y, 0));
        }

        /// <summary>
        /// Clicks the box of a permission's row in the given column, at the place the grid shows it.
        /// </summary>
        public static void ClickBox(PermissonReportControl control, SecurityPermission permission, int column)
        {
            AxReportControl grid = Get<AxReportControl>(control, "reportControl");
            int x = 0;
            for (int i = 0; i < column; i++)
            {
                x += grid.Columns.get_Column(i).Visible ? grid.Columns.get_Column(i).Width : 0;
            }
            Mouse(grid, x + 5, RowY(grid, row => !row.GroupRow && (SecurityPermission)row.Record.Tag == permission), MouseButtons.Left);
        }

        public static int RowY(AxReportControl grid, Predicate<ReportRow> match)
        {
            for (int y = 0; y < grid.Height; y += 4)
            {
                ReportHitTestInfo info = grid.HitTest(10, y);
                if (info.Row != null && match(info.Row))
                {
                    return y;
                }
            }
            throw new ArgumentException("row not shown");
        }

        /// <summary>
        /// Once a visible form whose type is named typeName opens, runs answer on it. An exception
        /// in answer closes the form and is rethrown by Check.
        /// </summary>
        public static Pending When(string typeName, Action<Form> answer)
        {
            Pending pending = new Pending();
            Timer timer = pending.Timer;
            timer.Interval = 100;
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (form.GetType().Name == typeName && form.Visible)
                    {
                        timer.Stop();
                        pending.Seen = true;
                        try
                        {
                            answer(form);
                        }
                        catch (Exception ex)
                        {
                            pending.Error = ex;
                            form.Close();
                        }
                        return;
                    }
                }
            };
            timer.Start();
            return pending;
        }

        /// <summary>
        /// Answers the next message box with the button whose text is given, and keeps its text.
        /// </summary>
        public static Pending Answer(string button)
        {
            Pending pending = null;
            pending = When("MessageBoxForm", box =>
            {
                pending.Text = Get<string>(box, "msgbox_text");
                foreach (Button control in Get<Button[]>(box, "buttons"))
                {
                    if (control != null && control.Text.Replace("&", "") == button)
                    {
                        control.PerformClick();
                        return;
                    }
                }
                box.Close();
            });
            return pending;
        }

        /// <summary>
        /// Starts every test from no local settings file and a reloaded cache.
        /// </summary>
        public static void ResetStorage()
        {
            if (File.Exists(StorageManager.LocalFile))
            {
                File.Delete(StorageManager.LocalFile);
            }
            SecurityDocCache.Refresh(RefreshCondition.Always);
        }

        internal class Pending
        {
            public bool Seen;
            public string Text;
            public Exception Error;
            public Timer Timer = new Timer();

            public void Check()
            {
                Application.DoEvents();
                Timer.Stop();
                if (Error != null)
                {
                    throw new Exception("While answering a dialog", Error);
                }
                Assert.True(Seen, "the dialog was not shown");
            }
        }
    }
}
