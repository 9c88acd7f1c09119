using System.Drawing.Printing;
using System.Windows.Forms;

namespace DALMELIO.Extension.MidaDor.Plugin.Controls
{
    /// <summary>
    /// 选择打印机：OK 时 printerName 为所选打印机，取消则不选。
    /// </summary>
    public class SelectPrintForm : Form
    {
        public string printerName = string.Empty;
        private readonly ComboBox comboPrinter = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Left = 12, Top = 36, Width = 290 };

        public SelectPrintForm()
        {
            Text = "选择打印机";
            ClientSize = new System.Drawing.Size(314, 110);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = MinimizeBox = false;
            var buttonOK = new Button { Text = "确定", Left = 136, Top = 72, DialogResult = DialogResult.OK };
            var buttonCancel = new Button { Text = "取消", Left = 222, Top = 72, DialogResult = DialogResult.Cancel };
            Controls.Add(new Label { Text = "打印机：", Left = 12, Top = 12, AutoSize = true });
            Controls.AddRange(new Control[] { comboPrinter, buttonOK, buttonCancel });
            AcceptButton = buttonOK;
            CancelButton = buttonCancel;

            foreach (string printer in PrinterSettings.InstalledPrinters)
            {
                comboPrinter.Items.Add(printer);
            }
            // The system's default printer is chosen first when there is one.
            var defaultPrinter = new PrinterSettings().PrinterName;
            comboPrinter.SelectedIndex = comboPrinter.Items.IndexOf(defaultPrinter) >= 0 ? comboPrinter.Items.IndexOf(defaultPrinter) : (comboPrinter.Items.Count > 0 ? 0 : -1);
            buttonOK.Enabled = comboPrinter.Items.Count > 0;
            buttonOK.Click += (s, e) => printerName = comboPrinter.SelectedItem as string ?? string.Empty;
        }
    }
}
