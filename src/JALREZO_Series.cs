/*
 * Keeps a catalog of series entries, each with a tag, rating, material and .rfa name, plus a
 * grouping of those entries by rating. Add stores an entry, derives its key from series and
 * material, and selects the first entry added. MakeRatingRows rebuilds the rating rows from all
 * entries. Lookups go by tag or by key and rating, and SelectPos changes the selected entry and
 * writes its tag to App.Globals.TSeries.ItemText.
 */
using Autodesk.Revit.UI;
using Microsoft.Win32;

namespace LorroRel
{
    class SeriesObject
    {
        public string series = null;
        public string tag = null;
        /// <summary>
        /// The series name alone, or series and material joined by a space when a material is
        /// given.
        /// </summary>
        public string key = null;
        public int rating = 0;
        public string material = null;
        public string rfa = null;
    }

    class RatingRow
    {
        public int rating = 0;
        public int SeriesListLength = 0;
        /// <summary>
        /// Holds up to 20 keys per rating, filled from index 0 up to SeriesListLength.
        /// </summary>
        public string[] SeriesList = new string[20];
    }

    class JALREZO_Series
    {
        private int nCount = 0;
        /// <summary>
        /// Fixed room for 100 entries; nCount counts the ones filled.
        /// </summary>
        public SeriesObject[] S = new SeriesObject[100];

        private int nRatingCount = 0;
        /// <summary>
        /// Up to 50 rating rows, valid below nRatingCount.
        /// </summary>
        public RatingRow[] R = new RatingRow[50];

        /// <summary>
        /// Starts as an empty object with a null tag, which Add reads as meaning nothing is
        /// selected yet.
        /// </summary>
        public SeriesObject SelectedSeries = new SeriesObject();
        /// <summary>
        /// Stays -1 until SelectPos is called with a non-negative position.
        /// </summary>
        public int SelectedPos = -1;

        //////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        static void Main()
        {
        }

        //////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        public void Add(string series, string tag, int rating, string material, string rfa)
        {
            S[nCount] = new SeriesObject();
            S[nCount].series = series;
            S[nCount].tag = tag;
            S[nCount].rating = rating;
            S[nCount].material = material;
            S[nCount].rfa = rfa;
            string key;
            // Example: series "A" with material "Steel" gives key "A Steel"; with material "" the
            // key is just "A".
            if (material == "")
            {
                key = series;
            }
            else
            {
                key = series + " " + material;
            }
            S[nCount].key = key;
            // Only the first entry added is selected this way, as long as its tag is not null.
            if (SelectedSeries.tag == null)
            {
                SelectPos(nCount);
            }
            nCount++;
        }

        //////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        public void AddRating(int rating, string key)
        {
            // Always starts a new row holding just this key; MakeRatingRows checks for an existing
            // row before calling it.
            int i = nRatingCount;
            R[i] = new RatingRow();
            R[i].rating = rating;
            R[i].SeriesList[R[i].SeriesListLength] = key;
            R[i].SeriesListLength++;
            nRatingCount++;
        }

        //////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        public void MakeRatingRows()
        {
            string key;
            // Resetting the count rebuilds the rows from scratch, in the order each rating first
            // appears. Example: entries rated 10, 20, 10 give row 0 for rating 10 with the first
            // and third keys, and row 1 for rating 20 with the second key.
            nRatingCount = 0;
            for (int i = 0; i < nCount; i++)
            {
                // The key is derived the same way as in Add; duplicate keys within one rating are
                // not filtered out.
                if (S[i].material == "")
                {
                    key = S[i].series;
                }
                else
                {
                    key = S[i].series + " " + S[i].material;
                }
                int rr = SearchRating(S[i].rating);
                if (rr == -1)
                {
                    AddRating(S[i].rating, key);
                }
                else
                {
                    R[rr].SeriesList[R[rr].SeriesListLength] = key;
                    R[rr].SeriesListLength++;
                }
            }
        }

        //////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        public int SearchRating(int rating)
        {
            for (int i = 0; i < nRatingCount; i++)
            {
                if (R[i].rating == rating)
                {
                    return i;
                }
            }
            return -1;
        }

        //////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        public int SearchTag(string tag)
        {
            // The first entry with this tag wins; -1 means there is no such tag.
            for (int i = 0; i < nCount; i++)
            {
                if (S[i].tag == tag)
                {
                    return i;
                }
            }
            return -1;
        }

        //////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        public string GetRFA(string tag)
        {
            for (int i = 0; i < nCount; i++)
            {
                if (S[i].tag == tag)
                {
                    return S[i].rfa;
                }
            }
            return null;
        }

        //////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        public string ComposeTag(string key, int rating)
        {
            // The first entry that matches both key and rating supplies the tag.
            for (int i = 0; i < nCount; i++)
            {
                if ((S[i].key == key) && (S[i].rating == rating))
                {
                    return S[i].tag;
                }
            }

            // A miss gives an empty string here, while GetRFA gives null and SearchTag gives -1.
            return "";
        }

        //////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        public void SelectPos(int npos)
        {
            // A negative position, such as -1 from a failed SearchTag, leaves the selection
            // unchanged.
            if (npos >= 0)
            {
                SelectedSeries = S[npos];
                SelectedPos = npos;
                App.Globals.TSeries.ItemText = S[npos].tag;
            }
        }
    }
}
