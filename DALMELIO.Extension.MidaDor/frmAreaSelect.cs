using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DALMELIO.Extension.MidaDor
{
    public class frmAreaSelect : Form
    {
        private IContainer components;

        private PicButton pBtn_FJArea;

        private PicButton pBtn_PTArea;

        private ImageList imgs_PTArea;

        private ImageList imgs_FJArea;

        private Label label1;

        private Panel panel1;

        private PicButton pic_close;

        private ImageList imgs_Close;

        private Panel panel2;

        private Panel panel3;

        private Panel panel4;

        private Panel panel5;

        public frmAreaSelect()
        {
            this.InitializeComponent();
        }

        private void pBtn_FJArea_Click(object sender, EventArgs e)
        {
            WorkPad.InterfaceParasOneBid.Area = "福建";
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.Close();
        }

        private void pBtn_PTArea_Click(object sender, EventArgs e)
        {
            WorkPad.InterfaceParasOneBid.Area = "平潭";
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.Close();
        }

        private void pBtn_Close_Click(object sender, EventArgs e)
        {
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmAreaSelect));
            this.imgs_PTArea = new System.Windows.Forms.ImageList(this.components);
            this.imgs_FJArea = new System.Windows.Forms.ImageList(this.components);
            this.label1 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.imgs_Close = new System.Windows.Forms.ImageList(this.components);
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.panel4 = new System.Windows.Forms.Panel();
            this.panel5 = new System.Windows.Forms.Panel();
            this.pic_close = new PicButton();
            this.pBtn_PTArea = new PicButton();
            this.pBtn_FJArea = new PicButton();
            this.SuspendLayout();
            this.imgs_PTArea.ImageStream = (System.Windows.Forms.ImageListStreamer)resources.GetObject("imgs_PTArea.ImageStream");
            this.imgs_PTArea.TransparentColor = System.Drawing.Color.Transparent;
            this.imgs_PTArea.Images.SetKeyName(0, "default.png");
            this.imgs_PTArea.Images.SetKeyName(1, "hover.png");
            this.imgs_PTArea.Images.SetKeyName(2, "click.png");
            this.imgs_FJArea.ImageStream = (System.Windows.Forms.ImageListStreamer)resources.GetObject("imgs_FJArea.ImageStream");
            this.imgs_FJArea.TransparentColor = System.Drawing.Color.Transparent;
            this.imgs_FJArea.Images.SetKeyName(0, "default.png");
            this.imgs_FJArea.Images.SetKeyName(1, "hover.png");
            this.imgs_FJArea.Images.SetKeyName(2, "click.png");
            this.label1.AutoSize = true;
            this.label1.Dock = System.Windows.Forms.DockStyle.Top;
            this.label1.Font = new System.Drawing.Font("微软雅黑", 13f);
            this.label1.ForeColor = System.Drawing.Color.Black;
            this.label1.Location = new System.Drawing.Point(1, 1);
            this.label1.Name = "label1";
            this.label1.Padding = new System.Windows.Forms.Padding(15);
            this.label1.Size = new System.Drawing.Size(175, 60);
            this.label1.TabIndex = 4;
            this.label1.Text = "请选择地区：";
            this.label1.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.panel1.BackColor = System.Drawing.Color.White;
            this.panel1.BackgroundImage = (System.Drawing.Image)resources.GetObject("panel1.BackgroundImage");
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.ForeColor = System.Drawing.Color.Black;
            this.panel1.Location = new System.Drawing.Point(1, 61);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(488, 3);
            this.panel1.TabIndex = 5;
            this.imgs_Close.ImageStream = (System.Windows.Forms.ImageListStreamer)resources.GetObject("imgs_Close.ImageStream");
            this.imgs_Close.TransparentColor = System.Drawing.Color.Transparent;
            this.imgs_Close.Images.SetKeyName(0, "default.png");
            this.imgs_Close.Images.SetKeyName(1, "hover.png");
            this.imgs_Close.Images.SetKeyName(2, "click.png");
            this.panel2.BackColor = System.Drawing.Color.Gray;
            this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel2.ForeColor = System.Drawing.Color.Black;
            this.panel2.Location = new System.Drawing.Point(1, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(488, 1);
            this.panel2.TabIndex = 7;
            this.panel3.BackColor = System.Drawing.Color.Gray;
            this.panel3.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel3.ForeColor = System.Drawing.Color.Black;
            this.panel3.Location = new System.Drawing.Point(1, 304);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(488, 1);
            this.panel3.TabIndex = 8;
            this.panel4.BackColor = System.Drawing.Color.Gray;
            this.panel4.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel4.ForeColor = System.Drawing.Color.Black;
            this.panel4.Location = new System.Drawing.Point(0, 0);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(1, 305);
            this.panel4.TabIndex = 9;
            this.panel5.BackColor = System.Drawing.Color.Gray;
            this.panel5.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel5.ForeColor = System.Drawing.Color.Black;
            this.panel5.Location = new System.Drawing.Point(489, 0);
            this.panel5.Name = "panel5";
            this.panel5.Size = new System.Drawing.Size(1, 305);
            this.panel5.TabIndex = 10;
            this.pic_close.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.pic_close.BackColor = System.Drawing.Color.White;
            this.pic_close.BackgroundImage = (System.Drawing.Image)resources.GetObject("pic_close.BackgroundImage");
            this.pic_close.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pic_close.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pic_close.ImageList = this.imgs_Close;
            this.pic_close.Location = new System.Drawing.Point(449, 16);
            this.pic_close.Margin = new System.Windows.Forms.Padding(4);
            this.pic_close.Name = "pic_close";
            this.pic_close.Size = new System.Drawing.Size(24, 24);
            this.pic_close.TabIndex = 6;
            this.pic_close.Click += new System.EventHandler(this.pBtn_Close_Click);
            this.pBtn_PTArea.BackColor = System.Drawing.Color.White;
            this.pBtn_PTArea.BackgroundImage = (System.Drawing.Image)resources.GetObject("pBtn_PTArea.BackgroundImage");
            this.pBtn_PTArea.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pBtn_PTArea.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pBtn_PTArea.ImageList = this.imgs_PTArea;
            this.pBtn_PTArea.Location = new System.Drawing.Point(272, 90);
            this.pBtn_PTArea.Margin = new System.Windows.Forms.Padding(4);
            this.pBtn_PTArea.Name = "pBtn_PTArea";
            this.pBtn_PTArea.Size = new System.Drawing.Size(192, 192);
            this.pBtn_PTArea.TabIndex = 2;
            this.pBtn_PTArea.Click += new System.EventHandler(this.pBtn_PTArea_Click);
            this.pBtn_FJArea.BackColor = System.Drawing.Color.White;
            this.pBtn_FJArea.BackgroundImage = (System.Drawing.Image)resources.GetObject("pBtn_FJArea.BackgroundImage");
            this.pBtn_FJArea.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pBtn_FJArea.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pBtn_FJArea.ImageList = this.imgs_FJArea;
            this.pBtn_FJArea.Location = new System.Drawing.Point(31, 90);
            this.pBtn_FJArea.Margin = new System.Windows.Forms.Padding(4);
            this.pBtn_FJArea.Name = "pBtn_FJArea";
            this.pBtn_FJArea.Size = new System.Drawing.Size(192, 192);
            this.pBtn_FJArea.TabIndex = 1;
            this.pBtn_FJArea.Click += new System.EventHandler(this.pBtn_FJArea_Click);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(490, 305);
            this.Controls.Add(this.pic_close);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.pBtn_PTArea);
            this.Controls.Add(this.pBtn_FJArea);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.panel4);
            this.Controls.Add(this.panel5);
            this.ForeColor = System.Drawing.Color.White;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "frmAreaSelect";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "frmSelect";
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
