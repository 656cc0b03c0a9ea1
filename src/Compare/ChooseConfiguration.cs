/*
 * Dialog that lets the user pick one of three saved configurations, Conf0 to Conf2, to compare
 * with. The choice is kept in the static Config property, so it is shared by every instance and
 * lasts beyond the dialog. It starts as "Conf0" and keeps the last selection between showings.
 * ShowModal does not create the dialog itself: it finds the function manager brick for the
 * kernel's domain, asks it to display the dialog by name, and reads a ModalResult from the first
 * returned object.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using ArchitectureLayer.Architecture;

using GUILibraryInterfaces.DialogBox;

using DD.FM.Architecture;

namespace ATV71SystemCommonServices.src.Compare
{
    public class ChooseConfiguration : PSDialogBoxGeneric
    {
        /// <summary>
        /// {0} is replaced by the kernel's DomainId to locate the function manager brick.
        /// </summary>
        private const string cFunctionManagerBrickPath = "{0}#FunctionModule#FunctionModule.DD.UserFunctions";
        /// <summary>
        /// Static backing field, written by the radio button handlers and read by whoever uses
        /// Config after the dialog closes.
        /// </summary>
        private static string config = "Conf0";

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.RadioButton radioButtonConf0;
        private System.Windows.Forms.RadioButton radioButtonConf1;
        private System.Windows.Forms.RadioButton radioButtonConf2;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Label label1;

        /// <summary>
        /// The chosen configuration
        /// </summary>
        public static string Config
        {
            get { return config; }
            set { config = value; }
        }

        /// <summary>
        /// The modal result
        /// </summary>
        public enum ModalResult
        {
            /// <summary>
            /// mrNone is returned when no brick is found or it returns nothing; mrError is returned
            /// when any step throws.
            /// </summary>
            mrCancel, mrOk, mrNone, mrError
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ChooseConfiguration()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container only on an explicit Dispose, not on finalization.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.radioButtonConf0 = new System.Windows.Forms.RadioButton();
            this.radioButtonConf1 = new System.Windows.Forms.RadioButton();
            this.radioButtonConf2 = new System.Windows.Forms.RadioButton();
            this.btnOk = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // radioButtonConf0
            // 
            this.radioButtonConf0.AutoSize = true;
            this.radioButtonConf0.Location = new System.Drawing.Point(105, 69);
            this.radioButtonConf0.Name = "radioButtonConf0";
            this.radioButtonConf0.Size = new System.Drawing.Size(56, 17);
            this.radioButtonConf0.TabIndex = 0;
            this.radioButtonConf0.TabStop = true;
            this.radioButtonConf0.Text = "Conf 0";
            this.radioButtonConf0.UseVisualStyleBackColor = true;
            this.radioButtonConf0.CheckedChanged += new System.EventHandler(this.radioButtonConf0_CheckedChanged);
            // 
            // radioButtonConf1
            // 
            this.radioButtonConf1.AutoSize = true;
            this.radioButtonConf1.Location = new System.Drawing.Point(105, 106);
            this.radioButtonConf1.Name = "radioButtonConf1";
            this.radioButtonConf1.Size = new System.Drawing.Size(56, 17);
            this.radioButtonConf1.TabIndex = 1;
            this.radioButtonConf1.TabStop = true;
            this.radioButtonConf1.Text = "Conf 1";
            this.radioButtonConf1.UseVisualStyleBackColor = true;
            this.radioButtonConf1.CheckedChanged += new System.EventHandler(this.radioButtonConf1_CheckedChanged);
            // 
            // radioButtonConf2
            // 
            this.radioButtonConf2.AutoSize = true;
            this.radioButtonConf2.Location = new System.Drawing.Point(105, 144);
            this.radioButtonConf2.Name = "radioButtonConf2";
            this.radioButtonConf2.Size = new System.Drawing.Size(56, 17);
            this.radioButtonConf2.TabIndex = 2;
            this.radioButtonConf2.TabStop = true;
            this.radioButtonConf2.Text = "Conf 2";
            this.radioButtonConf2.UseVisualStyleBackColor = true;
            this.radioButtonConf2.CheckedChanged += new System.EventHandler(this.radioButtonConf2_CheckedChanged);
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(81, 183);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(92, 23);
            this.btnOk.TabIndex = 3;
            this.btnOk.Text = "OK";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(31, 17);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(201, 26);
            this.label1.TabIndex = 4;
            this.label1.Text = "Choose the configuration from the saved \r\nproject that you want to compare with";
            // 
            // ChooseConfiguration
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.radioButtonConf2);
            this.Controls.Add(this.radioButtonConf1);
            this.Controls.Add(this.radioButtonConf0);
            this.Name = "ChooseConfiguration";
            this.PSBackColor.AttributeName = "";
            this.PSBackColor.AttributeType = "";
            this.PSBackColor.Operation = default(GUILibraryInterfaces.Common.PropertyModel.OperationValue);
            this.PSVisible.AttributeName = "";
            this.PSVisible.AttributeType = "";
            this.PSVisible.Operation = default(GUILibraryInterfaces.Common.PropertyModel.OperationValue);
            this.PSWidgetIdentifer.AttributeName = "";
            this.PSWidgetIdentifer.AttributeType = "";
            this.PSWidgetIdentifer.Operation = default(GUILibraryInterfaces.Common.PropertyModel.OperationValue);
            this.Size = new System.Drawing.Size(266, 254);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// The show modal of dialog.
        /// </summary>
        /// <param name="kernel">Kernel</param>
        /// <returns>The result</returns>
        static public ModalResult ShowModal(IKernel kernel)
        {
            // Stays mrNone unless the brick returns a non-empty result.
            ModalResult result = ModalResult.mrNone;

            try
            {
                // With a domain id of "D1", the lookup path becomes
                // "D1#FunctionModule#FunctionModule.DD.UserFunctions".
                FunctionsManagerBrick functionManagerBrick = kernel.ElementsProvider.GetElement<FunctionsManagerBrick>(String.Format(cFunctionManagerBrickPath, kernel.DomainId));

                if (functionManagerBrick != null)
                {
                    // The dialog is requested by name with no arguments.
                    object[] resultObject = functionManagerBrick.DisplayComplexDialogBoxNoBorder("ChooseConfiguration", new object[0]);
                    if (resultObject != null && resultObject.Length > 0)
                    {
                        // A first element that cannot be unboxed to ModalResult throws and ends in
                        // mrError.
                        result = (ModalResult)resultObject[0];
                    }
                }
            }
            catch (Exception)
            {
                result = ModalResult.mrError;
            }

            return result;
        }

        /// <summary>
        /// CheckedChanged fires on both the button losing and the button gaining the check; the
        /// Checked test keeps only the newly selected one.
        /// </summary>
        private void radioButtonConf0_CheckedChanged(object sender, EventArgs e)
        {
            if(radioButtonConf0.Checked)
                Config = "Conf0";
        }

        private void radioButtonConf1_CheckedChanged(object sender, EventArgs e)
        {
            if (radioButtonConf1.Checked)
                Config = "Conf1";
        }

        private void radioButtonConf2_CheckedChanged(object sender, EventArgs e)
        {
            if (radioButtonConf2.Checked)
                Config = "Conf2";
        }

        /// <summary>
        /// Only closes the dialog. The selection has already been stored by the radio handlers.
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
            this.CloseDialogBox();
        }

   
    }
}
