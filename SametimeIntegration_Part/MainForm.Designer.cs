using System.Drawing;
using System.Windows.Forms;

internal sealed partial class MainForm
{
    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        this.components = new System.ComponentModel.Container();
        this._hookStatusTextBox = new TextBox();
        this._commStatusTextBox = new TextBox();
        this._label1 = new Label();
        this._label2 = new Label();
        this.SuspendLayout();
        // 
        // _label1
        // 
        this._label1.AutoSize = true;
        this._label1.Location = new Point(8, 15);
        this._label1.Name = "_label1";
        this._label1.Size = new Size(68, 13);
        this._label1.TabIndex = 0;
        this._label1.Text = "Hook status:";
        // 
        // _hookStatusTextBox
        // 
        this._hookStatusTextBox.Location = new Point(102, 12);
        this._hookStatusTextBox.Name = "_hookStatusTextBox";
        this._hookStatusTextBox.ReadOnly = true;
        this._hookStatusTextBox.Size = new Size(257, 20);
        this._hookStatusTextBox.TabIndex = 1;
        this._hookStatusTextBox.TabStop = false;
        // 
        // _label2
        // 
        this._label2.AutoSize = true;
        this._label2.Location = new Point(8, 47);
        this._label2.Name = "_label2";
        this._label2.Size = new Size(70, 13);
        this._label2.TabIndex = 2;
        this._label2.Text = "Comm status:";
        // 
        // _commStatusTextBox
        // 
        this._commStatusTextBox.Location = new Point(102, 44);
        this._commStatusTextBox.Name = "_commStatusTextBox";
        this._commStatusTextBox.ReadOnly = true;
        this._commStatusTextBox.Size = new Size(257, 20);
        this._commStatusTextBox.TabIndex = 3;
        this._commStatusTextBox.TabStop = false;
        // 
        // MainForm
        // 
        this.AutoScaleDimensions = new SizeF(6F, 13F);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.ClientSize = new Size(370, 78);
        this.Controls.Add(this._label1);
        this.Controls.Add(this._hookStatusTextBox);
        this.Controls.Add(this._label2);
        this.Controls.Add(this._commStatusTextBox);
        this.FormBorderStyle = FormBorderStyle.FixedDialog;
        this.Name = "MainForm";
        this.ShowInTaskbar = false;
        this.Text = "Sametime Integration";
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    #endregion
}
