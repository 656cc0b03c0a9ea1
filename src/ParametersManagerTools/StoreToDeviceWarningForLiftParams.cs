/*
 * Warning dialog for storing lift parameters to the device, with OK and Cancel buttons and a
 * message label. ShowModal finds the function-manager brick by a fixed path and asks it to display
 * this dialog by name with userData. SetUserData shows the message when exactly one text line is
 * given. The button handlers write the chosen ModalResult as an integer into the first result
 * slot, and ShowModal casts that value back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using GUILibraryInterfaces.Common.PropertyModel;
using FM = DD.FM.Architecture;
using SysDev = DD.SysDev.Architecture;
using SM = ArchitectureLayer.Services;
using GUILibraryInterfaces.DialogBox;

namespace ATV71SystemCommonServices.ParametersManagerTools
{
    public class StoreToDeviceWarningForLiftParams : PSDialogBoxGeneric
    {
        /// <summary>
        /// Integer values follow declaration order, with mrCancel as 0 and mrOk as 1; the buttons
        /// store these numbers and ShowModal casts them back, so reordering the members changes the
        /// outcome.
        /// </summary>
        public enum ModalResult
        {
            mrCancel,
            mrOk,
            mrNone,
            mrError
        }

        private const string cFunctionManagerBrickPath = "ATVLIFT#FunctionModule#FunctionModule.DD.UserFunctions";
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.PictureBox pictureBoxExclam;
        private System.Windows.Forms.Label confirmationLabel;

        public StoreToDeviceWarningForLiftParams()
        {
            InitializeComponent();
            // Avoir an empty titlebar
            ShowTitleBar = true;
        }

        #region Methods : Public Override
        public override void BuildLayout(string context)
        {
            base.BuildLayout(context);
        }
        #endregion


        #region "Methods"

        /// <summary>
        /// Returns mrNone when the brick is missing or the dialog returns no result, and mrError
        /// when any exception is thrown, including a first result that cannot be cast to
        /// ModalResult. Otherwise it returns the value the dialog reported.
        /// </summary>
        public static StoreToDeviceWarningForLiftParams.ModalResult ShowModal(ArchitectureLayer.Architecture.IKernel kernel, object[] userData)
        {
            StoreToDeviceWarningForLiftParams.ModalResult result = StoreToDeviceWarningForLiftParams.ModalResult.mrNone;

            try
            {
                FM.FunctionsManagerBrick functionManagerBrick = kernel.ElementsProvider.GetElement<FM.FunctionsManagerBrick>(cFunctionManagerBrickPath);
                if (functionManagerBrick != null)
                {
                    object[] results = functionManagerBrick.DisplayComplexDialogBox("StoreToDeviceWarningForLiftParams", userData);
                    if ((results != null) && (results.Length > 0))
                    {
                        result = (StoreToDeviceWarningForLiftParams.ModalResult)results[0];
                    }
                }
            }
            catch (Exception)
            {
                // Do not display error 
                result = StoreToDeviceWarningForLiftParams.ModalResult.mrError;
            }

            return result;
        }
        public override void SetUserData(params object[] userData)
        {
            base.SetUserData(userData);

            // userData[0] is expected to be a list of strings; the label text is replaced only
            // when the list holds exactly one line, otherwise the placeholder remains.
            IList<String> textLines = userData[0] as IList<String>;
            if (textLines.Count == 1)
            {
                confirmationLabel.Text = textLines[0];
            }
        }


        #endregion

        #region Events Management
        // Event of confirmation btn
        private void btnOk_Click(object sender, EventArgs e)
        {
            ((object[])base.Result)[0] = Convert.ToInt32(ModalResult.mrOk);

            // The result is written before closing so that it is in place when the dialog ends.
            CloseDialogBox();
        }

        // Event of cancel btn
        private void btnCancel_Click(object sender, EventArgs e)
        {
            ((object[])base.Result)[0] = Convert.ToInt32(ModalResult.mrCancel);
            CloseDialogBox();
        }
        #endregion
        #region Windows Form Designer generated code
        #region Private Methods : Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StoreToDeviceWarningForLiftParams));
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOk = new System.Windows.Forms.Button();
            this.pictureBoxExclam = new System.Windows.Forms.PictureBox();
            this.confirmationLabel = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxExclam)).BeginInit();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btnCancel.Location = new System.Drawing.Point(192, 89);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 19;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOk
            // 
            this.btnOk.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btnOk.Location = new System.Drawing.Point(98, 89);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 18;
            this.btnOk.Text = "OK";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // pictureBoxExclam
            // 
            this.pictureBoxExclam.BackColor = System.Drawing.Color.Transparent;
            this.pictureBoxExclam.Image = ((System.Drawing.Image)(resources.GetObject("pictureBoxExclam.Image")));
            this.pictureBoxExclam.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.pictureBoxExclam.InitialImage = null;
            this.pictureBoxExclam.Location = new System.Drawing.Point(9, 9);
            this.pictureBoxExclam.Name = "pictureBoxExclam";
            this.pictureBoxExclam.Size = new System.Drawing.Size(50, 45);
            this.pictureBoxExclam.TabIndex = 16;
            this.pictureBoxExclam.TabStop = false;
            // 
            // confirmationLabel
            // 
            this.confirmationLabel.BackColor = System.Drawing.SystemColors.Control;
            this.confirmationLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.confirmationLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.confirmationLabel.Location = new System.Drawing.Point(69, 9);
            this.confirmationLabel.Name = "confirmationLabel";
            this.confirmationLabel.Size = new System.Drawing.Size(254, 63);
            this.confirmationLabel.TabIndex = 17;
            this.confirmationLabel.Text = "DT_???";
            // 
            // StoreToDeviceWarningForLiftParams
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.pictureBoxExclam);
            this.Controls.Add(this.confirmationLabel);
            this.Name = "StoreToDeviceWarningForLiftParams";
            this.PSBackColor.AttributeName = "";
            this.PSBackColor.AttributeType = "";
            this.PSBackColor.Operation = GUILibraryInterfaces.Common.PropertyModel.OperationValue.OperationNone;
            this.PSVisible.AttributeName = "";
            this.PSVisible.AttributeType = "";
            this.PSVisible.Operation = GUILibraryInterfaces.Common.PropertyModel.OperationValue.OperationNone;
            this.PSWidgetIdentifer.AttributeName = "";
            this.PSWidgetIdentifer.AttributeType = "";
            this.PSWidgetIdentifer.Operation = GUILibraryInterfaces.Common.PropertyModel.OperationValue.OperationNone;
            this.Size = new System.Drawing.Size(336, 125);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxExclam)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion


        #endregion WindowsForm

    }
}
