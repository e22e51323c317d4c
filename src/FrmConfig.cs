/*
 * Small dialog that asks for a service name: clicking Ok copies the text box into the public
 * serviceName field and closes the form. Closing it any other way leaves serviceName at its
 * initial value.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SyraVioCommunication.Generic.DataBase;
using SyraVioCommunication.Generic.Business;
using SyraVioCommunication.Cruiser;
using SyraVioCommunication;

namespace BelneLia
{
    public class FrmConfig : Form
    {
        private System.ComponentModel.IContainer components = null;
        private Label label1;
        private Button button1;
        public TextBox txtServiceName;

        /// <summary>
        /// Set only by button1_Click; read it after the form has closed.
        /// </summary>
        public string serviceName = "";

        public FrmConfig()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Copies the text box value before Close, so the field already holds the typed name by the
        /// time the form closes.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            serviceName = txtServiceName.Text;
            this.Close();
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources 
        /// should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.txtServiceName = new System.Windows.Forms.TextBox();
            this.button1 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(16, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(74, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Service Name";
            // 
            // txtServiceName
            // 
            this.txtServiceName.Location = new System.Drawing.Point(93, 12);
            this.txtServiceName.Name = "txtServiceName";
            this.txtServiceName.Size = new System.Drawing.Size(100, 20);
            this.txtServiceName.TabIndex = 1;
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(214, 61);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 2;
            this.button1.Text = "Ok";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // FrmConfig
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(314, 108);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.txtServiceName);
            this.Controls.Add(this.label1);
            this.Name = "FrmConfig";
            this.Text = "SyraVio Service Installation";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
