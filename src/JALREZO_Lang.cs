/*
 * Holds a table of localized messages, one row per message id with one text per language column,
 * and looks texts up by the current language index in App.Globals.nLanguage. The row whose id is
 * "(language)" is the header: its other columns are language names, and it sets the language
 * count. GetSetting and SaveSetting move that index to and from the "lang" value under
 * HKEY_CURRENT_USER\SOFTWARE\LorroRel. FormRefresh relabels a form by treating each Tag as a
 * message id.
 */
using Autodesk.Revit.UI;
using Microsoft.Win32;

namespace LorroRel
{
    /// <summary>
    /// Column 0 is the message id and the later columns hold the texts chosen by language index.
    /// Unused columns stay empty, and lookups treat an empty text as missing.
    /// </summary>
    class langMessage { public string[] txt = { "", "", "", "", "", "", "", "", "", "", "" }; }

    class JALREZO_Lang
    {
        private const string userRoot = "HKEY_CURRENT_USER";
        private const string subkey = "LorroRel";
        private const string keyName = userRoot + "\\" + subkey;
        /// <summary>
        /// Rows filled so far in M, and also the index the next Add writes to.
        /// </summary>
        private int nCount = 0;
        /// <summary>
        /// Number of language columns, taken from the header row; it stays 0 until that row is
        /// added.
        /// </summary>
        private int nLangCount = 0;
        /// <summary>
        /// Fixed room for 100 rows; slots at nCount and above are null.
        /// </summary>
        public langMessage[] M = new langMessage[100];

        //////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        static void Main()
        {
        }

        //////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        public void Add(params string[] txt)
        {
            // Each call fills the next row, so there can be at most 100 rows, and one row takes at
            // most 11 strings, the id included.
            M[nCount] = new langMessage();
            int i = 0;
            foreach (string s in txt)
            {
                M[nCount].txt[i] = s;
                i++;
            }
            // Example: Add("(language)", "English", "Japanese") stores three strings, so i is 3
            // and the language count becomes 2.
            if (M[nCount].txt[0] == "(language)")
            {
                nLangCount = i - 1;
            }
            nCount++;
        }

        //////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        public int GetSetting()
        {
            int n;

            n = App.Globals.nLanguage;
            // When the key is absent, the current global index is returned unchanged; when the key
            // exists, its stored "lang" value replaces it.
            RegistryKey rk = Registry.CurrentUser.OpenSubKey("SOFTWARE\\LorroRel");
            if (rk != null)
            {
                n = (int)rk.GetValue("lang");
                rk.Close();
            }
            return n;
        }

        //////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        public void SaveSetting()
        {
            int n;

            n = App.Globals.nLanguage;
            // CreateSubKey opens the key or creates it, so saving also works the first time.
            RegistryKey rk = Registry.CurrentUser.CreateSubKey("SOFTWARE\\LorroRel");
            rk.SetValue("lang", n);
            rk.Close();
        }

        //////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        public int GetLanguageCount()
        {
            return nLangCount;
        }

        //////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        public int GetLanguage(string txt)
        {
            int n = 0;

            // Only columns 1 to nLangCount of row 0 are compared, so the header row must be the
            // first row added. No match returns 0, and with duplicate names the last matching
            // column wins because the loop does not stop early.
            for (int i = 1; i <= nLangCount; i++)
            {
                if (M[0].txt[i] == txt)
                {
                    n = i;
                }
            }
            return n;
        }

        //////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        public void SetLanguage(int n)
        {
            App.Globals.nLanguage = n;
        }

        //////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        public string GetMessage(string id)
        {
            string txt;

            // The first row with a matching id is used. Example: with language 2 and a row
            // ("ID_OK", "OK", ""), the empty text makes "ID_OK" itself the result, as does an id
            // with no row.
            for (int i = 0; i < nCount; i++)
            {
                if (M[i].txt[0] == id)
                {
                    txt = M[i].txt[App.Globals.nLanguage];
                    if (txt == "")
                    {
                        return id;
                    }
                    else
                    {
                        return txt;
                    }
                }
            }
            return id;
        }

        //////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        public string GetMessageLang(string id, int n)
        {
            string txt;

            // Same lookup and fallback to the id as GetMessage, but the column n comes from the
            // caller instead of the global language.
            for (int i = 0; i < nCount; i++)
            {
                if (M[i].txt[0] == id)
                {
                    txt = M[i].txt[n];
                    if (txt == "")
                    {
                        return id;
                    }
                    else
                    {
                        return txt;
                    }
                }
            }
            return id;
        }

        //////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        public void FormRefresh(System.Windows.Forms.Form frm)
        {
            string tag;
            string txt;

            // A null or empty Tag leaves the caption untouched; the texts come from
            // App.Globals.lang rather than from this instance.
            if ((frm.Tag != null) && (frm.Tag.ToString() != ""))
            {
                tag = frm.Tag.ToString();
                txt = App.Globals.lang.GetMessage(tag);
                frm.Text = txt;
            }

            // Only the form's direct controls are visited, so controls placed inside containers
            // keep their text.
            foreach (System.Windows.Forms.Control c in frm.Controls)
            {
                if (c != null)
                {
                    if ((c.Tag != null) && (c.Tag.ToString() != ""))
                    {
                        tag = c.Tag.ToString();
                        txt = App.Globals.lang.GetMessage(tag);
                        c.Text = txt;
                    }
                }
            }
        }
    }
}
