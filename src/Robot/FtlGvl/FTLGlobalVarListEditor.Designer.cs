namespace Zallevia.Robotics.Robot.FtlGvl
{
  partial class FTLGlobalVarListEditor
  {
    #region Vom Komponenten-Designer generierter Code

    /// <summary> 
    /// Erforderliche Methode für die Designerunterstützung. 
    /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
    /// </summary>
    private void InitializeComponent()
    {
      this._elementHostWpf = new System.Windows.Forms.Integration.ElementHost();
      this.SuspendLayout();
      // 
      // _elementHostWpf
      // 
      this._elementHostWpf.Dock = System.Windows.Forms.DockStyle.Fill;
      this._elementHostWpf.Location = new System.Drawing.Point(0, 0);
      this._elementHostWpf.Name = "_elementHostWpf";
      this._elementHostWpf.Size = new System.Drawing.Size(848, 594);
      this._elementHostWpf.TabIndex = 0;
      this._elementHostWpf.Text = "elementHost1";
      this._elementHostWpf.Child = null;
      // 
      // FTLGlobalVarListEditor
      // 
      this.Controls.Add(this._elementHostWpf);
      this.Name = "FTLGlobalVarListEditor";
      this.Size = new System.Drawing.Size(848, 594);
      this.ResumeLayout(false);

    }

    #endregion

    private System.Windows.Forms.Integration.ElementHost _elementHostWpf;
  }
}
