// Stand-in of the host's GUI library and functions manager. A complex dialog box is a WinForms
// UserControl that the functions manager shows modally in a window; the buttons named in Clicks
// (or in the STUB_DIALOG_CLICKS variable, comma separated) are clicked for the user once it shows.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ArchitectureLayer.Architecture;
using GUILibraryInterfaces.Common.PropertyModel;
using GUILibraryInterfaces.DialogBox;

namespace GUILibraryInterfaces.Common.PropertyModel
{
    public enum OperationValue
    {
        None,
        OperationNone = None
    }

    public class PropertyModel
    {
        public string AttributeName { get; set; }
        public string AttributeType { get; set; }
        public OperationValue Operation { get; set; }
    }
}

namespace GUILibraryInterfaces.DialogBox
{
    public class PSDialogBoxGeneric : UserControl
    {
        private readonly PropertyModel backColor = new PropertyModel();
        private readonly PropertyModel visible = new PropertyModel();
        private readonly PropertyModel widgetIdentifier = new PropertyModel();

        public PSDialogBoxGeneric()
        {
            Result = new object[1];
        }

        public PropertyModel PSBackColor { get { return backColor; } }
        public PropertyModel PSVisible { get { return visible; } }
        public PropertyModel PSWidgetIdentifer { get { return widgetIdentifier; } }
        public bool ShowTitleBar { get; set; }
        public object Result { get; protected set; }

        public virtual void BuildLayout(string context)
        {
        }

        public virtual void SetUserData(params object[] userData)
        {
        }

        public void CloseDialogBox()
        {
            Form form = FindForm();
            if (form != null)
            {
                form.Close();
            }
        }
    }
}

namespace DD.FM.Architecture
{
    public class FunctionsManagerBrick : IArchitectureElement
    {
        private readonly Kernel kernel;

        /// <summary>The texts of the controls to click, in order, in the dialogs to come.</summary>
        public readonly Queue<string> Clicks = new Queue<string>(
            (Environment.GetEnvironmentVariable("STUB_DIALOG_CLICKS") ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));

        internal FunctionsManagerBrick(Kernel kernel)
        {
            this.kernel = kernel;
        }

        public virtual object[] DisplayComplexDialogBox(string name, object[] userData)
        {
            return Display(name, userData, FormBorderStyle.FixedDialog);
        }

        public virtual object[] DisplayComplexDialogBoxNoBorder(string name, object[] userData)
        {
            return Display(name, userData, FormBorderStyle.None);
        }

        /// <summary>
        /// Shows the dialog class of that name and returns its Result; a name with no dialog class
        /// is a panel of the host's GUI, only printed.
        /// </summary>
        private object[] Display(string name, object[] userData, FormBorderStyle border)
        {
            Type type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
                .FirstOrDefault(t => t.Name == name && typeof(PSDialogBoxGeneric).IsAssignableFrom(t));
            if (type == null)
            {
                kernel.Print("dialog " + name);
                return null;
            }
            PSDialogBoxGeneric box = (PSDialogBoxGeneric)Activator.CreateInstance(type);
            box.SetUserData(userData);
            box.BuildLayout(name);
            using (Form form = new Form { Text = name, ClientSize = box.Size, FormBorderStyle = border, StartPosition = FormStartPosition.CenterScreen })
            {
                box.Dock = DockStyle.Fill;
                form.Controls.Add(box);
                form.Shown += (sender, e) =>
                {
                    kernel.Print("dialog " + name + ": " + string.Join(" | ", Describe(box)));
                    form.BeginInvoke(new Action(() => ClickFor(box)));
                };
                form.ShowDialog();
            }
            return (object[])box.Result;
        }

        private static IEnumerable<string> Describe(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                PictureBox picture = c as PictureBox;
                yield return picture == null ? c.GetType().Name + " " + c.Text
                    : "PictureBox " + (picture.Image == null ? "none" : picture.Image.Width + "x" + picture.Image.Height);
            }
        }

        private void ClickFor(Control box)
        {
            while (Clicks.Count > 0 && !box.IsDisposed)
            {
                string text = Clicks.Dequeue();
                Control control = box.Controls.Cast<Control>().First(c => c.Text == text);
                kernel.Print("click " + text);
                if (control is RadioButton)
                {
                    ((RadioButton)control).Checked = true;
                }
                else
                {
                    ((Button)control).PerformClick();
                    return;
                }
            }
        }
    }
}

namespace ATV71CommonMessageBox
{
    public static class CommonMessageBox
    {
        public static void ShowInformation(string title, string text, IKernel kernel)
        {
            ((Kernel)kernel).Print("message " + title + ": " + text);
        }
    }
}
