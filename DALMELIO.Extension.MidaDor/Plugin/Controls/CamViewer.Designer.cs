namespace DALMELIO.Extension.MidaDor.Plugin.Controls
{
    partial class CamViewer
    {
        /// <summary> 
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 组件设计器生成的代码

        /// <summary> 
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CamViewer));
            this.panel1 = new System.Windows.Forms.Panel();
            this.buttonSign = new System.Windows.Forms.Button();
            this.panel2 = new System.Windows.Forms.Panel();
            this.axCamViewOCX1 = new AxCamView.AxCamViewOCX();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.axCamViewOCX1)).BeginInit();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.buttonSign);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(620, 44);
            this.panel1.TabIndex = 0;
            // 
            // buttonSign
            // 
            this.buttonSign.Dock = System.Windows.Forms.DockStyle.Left;
            this.buttonSign.Location = new System.Drawing.Point(0, 0);
            this.buttonSign.Name = "buttonSign";
            this.buttonSign.Size = new System.Drawing.Size(142, 44);
            this.buttonSign.TabIndex = 0;
            this.buttonSign.Text = "福建省统一签章";
            this.buttonSign.UseVisualStyleBackColor = true;
            this.buttonSign.Click += new System.EventHandler(this.buttonSign_Click);
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.axCamViewOCX1);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 44);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(620, 282);
            this.panel2.TabIndex = 1;
            // 
            // axCamViewOCX1
            // 
            this.axCamViewOCX1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.axCamViewOCX1.Location = new System.Drawing.Point(0, 0);
            this.axCamViewOCX1.Name = "axCamViewOCX1";
            this.axCamViewOCX1.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axCamViewOCX1.OcxState")));
            this.axCamViewOCX1.Size = new System.Drawing.Size(620, 282);
            this.axCamViewOCX1.TabIndex = 0;
            // 
            // CamViewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Name = "CamViewer";
            this.Size = new System.Drawing.Size(620, 326);
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.axCamViewOCX1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Button buttonSign;
        private AxCamView.AxCamViewOCX axCamViewOCX1;
    }
}
