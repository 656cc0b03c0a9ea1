/*
 * Shows a modal OK/Cancel warning whose message comes from the single string in the user data. The
 * parameters manager shows it before writing the SIU parameter. ShowModal hands the display to a
 * function-module brick and maps the outcome to ModalResult.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DD.FM.Architecture;
using GUILibraryInterfaces.DialogBox;
using ArchitectureLayer.Architecture;

namespace ATV71SystemCommonServices.ParametersManagerTools
{
	public class FactorySettingSafetyWarningForSIU : PSDialogBoxGeneric
	{
		public enum ModalResult
		{
			mrCancel,
			mrOk,
			mrNone,
			mrError
		}
		
		private Button btnCancel;
		private Button btnOk;
		private PictureBox pictureBoxExclam;
		private Label confirmationLabel;

		const string cFunctionManagerBrickPath = @"ATVLIFT#FunctionModule#FunctionModule.DD.UserFunctions";

		public FactorySettingSafetyWarningForSIU()
		{
			InitializeComponent();
			this.ShowTitleBar = true;
		}
		
		void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FactorySettingSafetyWarningForSIU));
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOk = new System.Windows.Forms.Button();
			this.pictureBoxExclam = new System.Windows.Forms.PictureBox();
			this.confirmationLabel = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxExclam)).BeginInit();
			this.SuspendLayout();
			this.btnCancel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.btnCancel.Location = new System.Drawing.Point(192, 89);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 19;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			this.btnOk.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.btnOk.Location = new System.Drawing.Point(98, 89);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(75, 23);
			this.btnOk.TabIndex = 18;
			this.btnOk.Text = "OK";
			this.btnOk.UseVisualStyleBackColor = true;
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			this.pictureBoxExclam.BackColor = System.Drawing.Color.Transparent;
			this.pictureBoxExclam.Image = ((System.Drawing.Image)(resources.GetObject("pictureBoxExclam.Image")));
			this.pictureBoxExclam.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.pictureBoxExclam.InitialImage = null;
			this.pictureBoxExclam.Location = new System.Drawing.Point(9, 9);
			this.pictureBoxExclam.Name = "pictureBoxExclam";
			this.pictureBoxExclam.Size = new System.Drawing.Size(50, 45);
			this.pictureBoxExclam.TabIndex = 16;
			this.pictureBoxExclam.TabStop = false;
			this.confirmationLabel.BackColor = System.Drawing.SystemColors.Control;
			this.confirmationLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.confirmationLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.confirmationLabel.Location = new System.Drawing.Point(69, 9);
			this.confirmationLabel.Name = "confirmationLabel";
			this.confirmationLabel.Size = new System.Drawing.Size(254, 63);
			this.confirmationLabel.TabIndex = 17;
			this.confirmationLabel.Text = "DT_???";
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.pictureBoxExclam);
			this.Controls.Add(this.confirmationLabel);
			this.Name = "FactorySettingSafetyWarningForSIU";
			this.PSBackColor.AttributeName = "";
			this.PSBackColor.AttributeType = "";
			this.PSBackColor.Operation = GUILibraryInterfaces.Common.PropertyModel.OperationValue.None;
			this.PSVisible.AttributeName = "";
			this.PSVisible.AttributeType = "";
			this.PSVisible.Operation = GUILibraryInterfaces.Common.PropertyModel.OperationValue.None;
			this.PSWidgetIdentifer.AttributeName = "";
			this.PSWidgetIdentifer.AttributeType = "";
			this.PSWidgetIdentifer.Operation = GUILibraryInterfaces.Common.PropertyModel.OperationValue.None;
			this.Size = new System.Drawing.Size(336, 125);
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxExclam)).EndInit();
			this.ResumeLayout(false);
		}
		
		public override void BuildLayout(string context)
		{
			base.BuildLayout(context);
		}
		
		/// <summary>
		/// Gets the brick at the fixed path and asks it to show this dialog by name. The first
		/// returned object is cast to ModalResult; mrNone stays when the brick is missing or
		/// returns nothing.
		/// </summary>
		public static ModalResult ShowModal(IKernel kernel, object[] userData)
		{
			ModalResult returnValue = ModalResult.mrNone;
			
			try {
				FunctionsManagerBrick functionsManagerBrick = kernel.ElementsProvider.GetElement<FunctionsManagerBrick>(cFunctionManagerBrickPath);
				if (null != functionsManagerBrick) {
					object[] returnObjList = functionsManagerBrick.DisplayComplexDialogBox("FactorySettingSafetyWarningForSIU", userData);
					if (null != returnObjList && returnObjList.Length > 0) {
						returnValue = (ModalResult) returnObjList[0];
					}
				}
			} catch (Exception) {
				// The caller only treats mrCancel as refusal, so mrError and mrNone let the write
				// proceed.
				returnValue = ModalResult.mrError;
			}
			return returnValue;
		}
		
		public override void SetUserData(params object[] userData)
		{
			base.SetUserData(userData);
			IList<string> listString = userData[0] as IList<string>;
			// The label changes only when the list holds exactly one string; otherwise it keeps
			// its designer text.
			if (listString.Count == 1) {
				this.confirmationLabel.Text = listString[0];
			}
		}

		/// <summary>
		/// Stores the choice in the first slot of Result before closing. The cast requires Result
		/// to be an object array with at least one element.
		/// </summary>
		void btnOk_Click(object sender, EventArgs e)
		{
			((object[]) this.Result)[0] = ModalResult.mrOk;
			this.CloseDialogBox();
		}
		
		void btnCancel_Click(object sender, EventArgs e)
		{
			((object[]) this.Result)[0] = ModalResult.mrCancel;
			this.CloseDialogBox();
		}
	}
}//namespace
