namespace Jalbevio.Development.E4UpgradeTool
{
    partial class Form2FirmwareSelect
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
            this.listBoxExistingFwImages = new System.Windows.Forms.ListBox();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonProgram = new System.Windows.Forms.Button();
            this.groupBoxSelect = new System.Windows.Forms.GroupBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.textBoxDateCreated = new System.Windows.Forms.TextBox();
            this.textBoxSelectedVersion = new System.Windows.Forms.TextBox();
            this.textBoxInstruction = new System.Windows.Forms.TextBox();
            this.groupBoxSelect.SuspendLayout();
            this.SuspendLayout();
            // 
            // listBoxExistingFwImages
            // 
            this.listBoxExistingFwImages.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.listBoxExistingFwImages.FormattingEnabled = true;
            this.listBoxExistingFwImages.ItemHeight = 20;
            this.listBoxExistingFwImages.Location = new System.Drawing.Point(15, 34);
            this.listBoxExistingFwImages.Name = "listBoxExistingFwImages";
            this.listBoxExistingFwImages.Size = new System.Drawing.Size(140, 104);
            this.listBoxExistingFwImages.TabIndex = 0;
            this.listBoxExistingFwImages.SelectedIndexChanged += new System.EventHandler(this.listBoxExistingFwImages_SelectedIndexChanged);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonCancel.Location = new System.Drawing.Point(227, 290);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(110, 55);
            this.buttonCancel.TabIndex = 1;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // buttonProgram
            // 
            this.buttonProgram.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonProgram.Location = new System.Drawing.Point(37, 290);
            this.buttonProgram.Name = "buttonProgram";
            this.buttonProgram.Size = new System.Drawing.Size(110, 55);
            this.buttonProgram.TabIndex = 2;
            this.buttonProgram.Text = "Program";
            this.buttonProgram.UseVisualStyleBackColor = true;
            this.buttonProgram.Click += new System.EventHandler(this.buttonProgram_Click);
            // 
            // groupBoxSelect
            // 
            this.groupBoxSelect.Controls.Add(this.label3);
            this.groupBoxSelect.Controls.Add(this.label2);
            this.groupBoxSelect.Controls.Add(this.label1);
            this.groupBoxSelect.Controls.Add(this.textBoxDateCreated);
            this.groupBoxSelect.Controls.Add(this.textBoxSelectedVersion);
            this.groupBoxSelect.Controls.Add(this.listBoxExistingFwImages);
            this.groupBoxSelect.Location = new System.Drawing.Point(25, 115);
            this.groupBoxSelect.Name = "groupBoxSelect";
            this.groupBoxSelect.Size = new System.Drawing.Size(323, 158);
            this.groupBoxSelect.TabIndex = 3;
            this.groupBoxSelect.TabStop = false;
            this.groupBoxSelect.Text = "Select";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 18);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(132, 13);
            this.label3.TabIndex = 5;
            this.label3.Text = "Archived Firmware Version";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(172, 78);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(70, 13);
            this.label2.TabIndex = 4;
            this.label2.Text = "Date Created";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(172, 19);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(87, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "Selected Version";
            // 
            // textBoxDateCreated
            // 
            this.textBoxDateCreated.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBoxDateCreated.Location = new System.Drawing.Point(175, 94);
            this.textBoxDateCreated.Name = "textBoxDateCreated";
            this.textBoxDateCreated.Size = new System.Drawing.Size(140, 26);
            this.textBoxDateCreated.TabIndex = 2;
            // 
            // textBoxSelectedVersion
            // 
            this.textBoxSelectedVersion.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBoxSelectedVersion.Location = new System.Drawing.Point(175, 34);
            this.textBoxSelectedVersion.Name = "textBoxSelectedVersion";
            this.textBoxSelectedVersion.Size = new System.Drawing.Size(140, 26);
            this.textBoxSelectedVersion.TabIndex = 1;
            // 
            // textBoxInstruction
            // 
            this.textBoxInstruction.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBoxInstruction.Location = new System.Drawing.Point(25, 13);
            this.textBoxInstruction.Multiline = true;
            this.textBoxInstruction.Name = "textBoxInstruction";
            this.textBoxInstruction.ReadOnly = true;
            this.textBoxInstruction.Size = new System.Drawing.Size(323, 96);
            this.textBoxInstruction.TabIndex = 4;
            // 
            // Form2FirmwareSelect
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(378, 366);
            this.Controls.Add(this.textBoxInstruction);
            this.Controls.Add(this.groupBoxSelect);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonProgram);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "Form2FirmwareSelect";
            this.Text = "Select Firmware";
            this.Load += new System.EventHandler(this.OnFormLoadEvent);
            this.groupBoxSelect.ResumeLayout(false);
            this.groupBoxSelect.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ListBox listBoxExistingFwImages;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonProgram;
        private System.Windows.Forms.GroupBox groupBoxSelect;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textBoxDateCreated;
        private System.Windows.Forms.TextBox textBoxSelectedVersion;
        private System.Windows.Forms.TextBox textBoxInstruction;
        private System.Windows.Forms.Label label3;
    }
}
