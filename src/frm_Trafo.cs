namespace LorroRel {
  using System;
  using System.IO;
  using System.Windows.Forms;

  /// <summary>
  /// Lists the .rfa families of the supplier library folder. OK sets filename to the chosen file
  /// name, the load-family button sets it to "LOAD_FAMILY", Cancel leaves it null. Texts come from
  /// the message ids in the Tags.
  /// </summary>
  class frm_Trafo : Form {
    public string filename = null;
    public ListBox lstFamilies = new ListBox();
    public Button btnOK = new Button();
    public Button btnCancel = new Button();
    public Button btnLoadFamily = new Button();

    public frm_Trafo() : this("ID_FRM_TRAFO") {
    }

    protected frm_Trafo(string tag) {
      Tag = tag;
      ClientSize = new System.Drawing.Size(320, 300);
      FormBorderStyle = FormBorderStyle.FixedDialog;
      StartPosition = FormStartPosition.CenterScreen;
      lstFamilies.SetBounds(10, 10, 300, 240);
      lstFamilies.Sorted = true;
      foreach (string f in Directory.GetFiles("C:\\JALREZO_Supplier\\REVITM\\trafo\\", "*.rfa")) {
        lstFamilies.Items.Add(Path.GetFileName(f));
      }
      btnLoadFamily.SetBounds(10, 260, 120, 28);
      btnLoadFamily.Tag = "ID_FRM_LOAD_FAMILY";
      btnLoadFamily.Click += (s, e) => { filename = "LOAD_FAMILY"; Close(); };
      btnOK.SetBounds(140, 260, 80, 28);
      btnOK.Tag = "ID_FRM_OK";
      btnOK.Click += (s, e) => { filename = lstFamilies.SelectedItem as string; Close(); };
      btnCancel.SetBounds(230, 260, 80, 28);
      btnCancel.Tag = "ID_FRM_CANCEL";
      btnCancel.DialogResult = DialogResult.Cancel;
      CancelButton = btnCancel;
      Controls.AddRange(new Control[] { lstFamilies, btnLoadFamily, btnOK, btnCancel });
      App.Globals.lang.FormRefresh(this);
    }
  }

  /// <summary>
  /// The same library dialog, titled for cabinets.
  /// </summary>
  class frm_Cabinets : frm_Trafo {
    public frm_Cabinets() : base("ID_FRM_CABINETS") {
    }
  }
}
