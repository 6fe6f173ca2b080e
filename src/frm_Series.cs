namespace LorroRel {
  using System;
  using System.Windows.Forms;

  /// <summary>
  /// Lists the ratings of the series catalogue and, for the chosen rating, its series keys; opens on
  /// the selected series. OK sets key and rating, Cancel leaves key null. Texts come from the
  /// message ids in the Tags.
  /// </summary>
  class frm_Series : Form {
    public string key = null;
    public int rating = 0;
    public ListBox lstRatings = new ListBox();
    public ListBox lstKeys = new ListBox();
    public Label lblRating = new Label();
    public Label lblKey = new Label();
    public Button btnOK = new Button();
    public Button btnCancel = new Button();

    public frm_Series() {
      JALREZO_Series series = App.Globals.series;
      Tag = "ID_FRM_SERIES";
      ClientSize = new System.Drawing.Size(320, 300);
      FormBorderStyle = FormBorderStyle.FixedDialog;
      StartPosition = FormStartPosition.CenterScreen;
      lblRating.SetBounds(10, 10, 100, 20);
      lblRating.Tag = "ID_FRM_RATING";
      lblKey.SetBounds(120, 10, 190, 20);
      lblKey.Tag = "ID_FRM_KEY";
      lstRatings.SetBounds(10, 35, 100, 215);
      lstKeys.SetBounds(120, 35, 190, 215);
      // The rating rows end at the first empty slot.
      for (int i = 0; i < series.R.Length && series.R[i] != null; i++) {
        lstRatings.Items.Add(series.R[i].rating);
      }
      lstRatings.SelectedIndexChanged += (s, e) => {
        lstKeys.Items.Clear();
        RatingRow row = series.R[lstRatings.SelectedIndex];
        for (int i = 0; i < row.SeriesListLength; i++) {
          lstKeys.Items.Add(row.SeriesList[i]);
        }
      };
      lstRatings.SelectedItem = series.SelectedSeries.rating;
      lstKeys.SelectedItem = series.SelectedSeries.key;
      btnOK.SetBounds(140, 260, 80, 28);
      btnOK.Tag = "ID_FRM_OK";
      btnOK.Click += (s, e) => {
        key = lstKeys.SelectedItem as string;
        rating = (lstRatings.SelectedItem == null) ? 0 : (int)lstRatings.SelectedItem;
        Close();
      };
      btnCancel.SetBounds(230, 260, 80, 28);
      btnCancel.Tag = "ID_FRM_CANCEL";
      btnCancel.DialogResult = DialogResult.Cancel;
      CancelButton = btnCancel;
      Controls.AddRange(new Control[] { lblRating, lblKey, lstRatings, lstKeys, btnOK, btnCancel });
      App.Globals.lang.FormRefresh(this);
    }
  }
}
