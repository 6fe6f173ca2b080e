namespace LorroRel {
  using System;
  using System.Windows.Forms;

  /// <summary>
  /// One move of Draw with Measures: the axis (up, norm or right) and a length in millimetres. OK
  /// sets axis and length; closing the dialog leaves axis at CASE_CANCEL. Texts come from the
  /// message ids in the Tags.
  /// </summary>
  class frm_Measure : Form {
    public int axis = JALREZO_PathCommand.CASE_CANCEL;
    public string length = null;
    public RadioButton rbUp = new RadioButton();
    public RadioButton rbNorm = new RadioButton();
    public RadioButton rbRight = new RadioButton();
    public Label lblLength = new Label();
    public TextBox txtLength = new TextBox();
    public Button btnOK = new Button();
    public Button btnClose = new Button();

    public frm_Measure() {
      Tag = "ID_FRM_MEASURE";
      ClientSize = new System.Drawing.Size(260, 170);
      FormBorderStyle = FormBorderStyle.FixedDialog;
      StartPosition = FormStartPosition.CenterScreen;
      rbUp.SetBounds(10, 10, 240, 22);
      rbUp.Tag = "ID_FRM_UP";
      rbUp.Checked = true;
      rbNorm.SetBounds(10, 35, 240, 22);
      rbNorm.Tag = "ID_FRM_NORM";
      rbRight.SetBounds(10, 60, 240, 22);
      rbRight.Tag = "ID_FRM_RIGHT";
      lblLength.SetBounds(10, 95, 120, 22);
      lblLength.Tag = "ID_FRM_LENGTH";
      txtLength.SetBounds(140, 92, 110, 22);
      btnOK.SetBounds(80, 130, 80, 28);
      btnOK.Tag = "ID_FRM_OK";
      btnOK.Click += (s, e) => {
        axis = rbUp.Checked ? JALREZO_PathCommand.CASE_UP : rbNorm.Checked ? JALREZO_PathCommand.CASE_NORM : JALREZO_PathCommand.CASE_RIGHT;
        length = txtLength.Text;
        Close();
      };
      AcceptButton = btnOK;
      btnClose.SetBounds(170, 130, 80, 28);
      btnClose.Tag = "ID_FRM_CLOSE";
      btnClose.DialogResult = DialogResult.Cancel;
      CancelButton = btnClose;
      Controls.AddRange(new Control[] { rbUp, rbNorm, rbRight, lblLength, txtLength, btnOK, btnClose });
      App.Globals.lang.FormRefresh(this);
    }
  }
}
