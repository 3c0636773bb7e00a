/*
 * Builds Windows Forms input panels from text view files in which blank lines and lines starting
 * with '#' are skipped, '[name]' lines open sections, and other lines give semicolon-separated
 * fields: control type and element name, each with optional {parameters}, then unit, visibility,
 * enablement, pre-text, line group and post-text. RetrievePanelFromDescription maps a type string
 * to a file through getFileForType and a cache, builds a TableLayoutPanel once per parent and
 * file, and then reuses it from a static pool. CreateInterfaceFromDescription places each element
 * with AddTableControl and packs same-group elements into a FlowLayoutPanel. Condition fields
 * become ViewElementTest objects kept in the panel's Tag and re-run on control changes and
 * whenever the panel is shown.
 */
using Net.Miginfocom.Winforms;
using com.zalrenex.Windows.Forms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace com.zalrenex.welrilio.view.Forms
{
    /// <summary>
    /// All state lives in static fields, so the panel pool and the type-to-file cache are shared by
    /// every caller in the process. RetrievePanelFromDescription works on them from the parent's UI
    /// thread.
    /// </summary>
    public static class ViewParser
    {
        #region Alias pour parseur de fichier descriptif de la vue.

        /// <summary>
        /// Pool of built panels. The outer key is the parent passed to RetrievePanelFromDescription
        /// and the inner key is the resolved .view file path. The value pairs the panel with the
        /// focusable-controls list returned when it was built. Because the inner key is the file,
        /// two type strings that resolve to the same file share one panel under a given parent.
        /// </summary>
        private static Dictionary<Control, Dictionary<string, KeyValuePair<TableLayoutPanel, IList<Control>>>> _controlPanels = new Dictionary<Control, Dictionary<string, KeyValuePair<TableLayoutPanel, IList<Control>>>>();

        /// <summary>
        /// Folder searched by getFileForType: a "views" subfolder of the path returned by
        /// LocalDirectory.getApplicationDataPath(). It is public and read on every search, so
        /// changing it affects later lookups but not types already cached in _typeToFileAlias.
        /// </summary>
        public static string _baseDirectory = Path.Combine(LocalDirectory.getApplicationDataPath(), "views");

        /// <summary>
        /// Cache from type string to the file path chosen by getFileForType. Only successful
        /// lookups are stored, so a type with no matching file is searched for again on every call.
        /// </summary>
        public static Dictionary<string, string> _typeToFileAlias = new Dictionary<string, string>();

        #endregion Alias pour parseur de fichier descriptif de la vue.

        #region Add Separator

        /// <summary>
        /// Label whose Text setter pads the assigned text with 1000 spaces. AddSeparator uses it
        /// for auto-sized section titles, so the padding makes the label much wider than the
        /// visible name.
        /// </summary>
        public class LabelWithSpaces : Label
        {
            public override string Text
            {
                get
                {
                    return base.Text;
                }
                set
                {
                    // The padding is stored in the base text, so reading Text back returns the
                    // padded string rather than the value assigned. Example: assigning "General"
                    // makes Text 1007 characters long.
                    base.Text = value + new string(' ', 1000);
                }
            }
        }

        /// <summary>
        /// Writes a section separator into the given row of the table. A null or empty name gives a
        /// thin black bar in an 8-pixel row; any other name gives an underlined title in a 23-pixel
        /// row. Both start at column 0 with span -1, so they run across every column except the
        /// last.
        /// </summary>
        public static void AddSeparator(TableLayoutPanel tlp, int row, string name, Localizer.Localizer localizer, string localizerPrefix)
        {
            if (string.IsNullOrEmpty(name))
            {
                Control labelAux = new PictureBox();
                {
                    labelAux.BackColor = Color.Black;
                    labelAux.Dock = DockStyle.Fill;
                    // A MaximumSize width of 0 leaves the width unbounded while capping the height
                    // at 1, so the Height of 2 assigned next cannot exceed one pixel and the bar
                    // stays a single line filling the cell's width.
                    labelAux.MaximumSize = new Size(0, 1);
                    labelAux.Height = 2;
                }
                // With the six columns made by CreatePanel, span -1 from column 0 gives 6 - 0 - 1
                // = 5 columns, which leaves out the zero-width last column.
                AddTableControl(tlp, labelAux, row, 0, -1, 8);
            }
            else
            {
                Label labelAux = new LabelWithSpaces();
                {
                    // The stored text is the name plus padding, while the localizer key below is
                    // built from the unpadded name.
                    labelAux.Text = name;
                    labelAux.Font = new Font(labelAux.Font, FontStyle.Underline);
                    labelAux.Padding = new Padding(0, 3, 0, 0);
                    labelAux.AutoSize = true;
                }
                // Only names made of letters, digits and underscores get a resource key, formed as
                // localizerPrefix + name. Other titles keep the text written in the file.
                if (localizer != null && isCorrectIdentifier(name)) localizer.SetResourceID(labelAux, localizerPrefix + name);
                ViewParser.AddTableControl(tlp, labelAux, row, 0, -1, 23);
            }
        }

        /// <summary>
        /// Places c at (column, row), first growing the table so that the row and the columns it
        /// needs exist, then sets the row's height rule and the control's span. A height of 0 or
        /// more makes the row absolute at that many pixels, and a negative height makes it
        /// auto-size. A positive columnSpan is used as given, a negative one stretches the control
        /// to every column after it except the last, and 0 leaves its span unchanged.
        /// </summary>
        public static void AddTableControl(TableLayoutPanel tlp, Control c, int row, int column, int columnSpan, int height)
        {

            //Add empty rows if necessary.
            if (row >= tlp.RowCount)
            {
                // RowCount becomes row + 1 and missing RowStyles are appended as AutoSize. This
                // keeps RowStyles[row] valid for the height setting below even when a call skips
                // several rows.
                tlp.RowCount = row + 1;
                while (tlp.RowStyles.Count < row + 1)
                {
                    tlp.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                }
            }

            //colonnes manquantes
            {
                // The highest column index needed is column + columnSpan for a positive span.
                // Example: column 1 with span 3 gives 4. ColumnCount is raised, to 5 with AutoSize
                // styles added, only when 4 >= ColumnCount, so a CreatePanel table with 6 columns
                // is left unchanged.
                int aux = column;
                if (columnSpan > 0)
                {
                    aux += columnSpan;
                }
                if (aux >= tlp.ColumnCount)
                {
                    tlp.ColumnCount = aux + 1;
                    while (tlp.ColumnStyles.Count < aux + 1)
                    {
                        tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                    }
                }
            }

            // A null c still grows the table and sets the row height when the span is 0, so a
            // caller can reserve or resize a row without adding a control.
            if (c != null) tlp.Controls.Add(c, column, row);
            if (height >= 0)
            {
                // This overwrites the row's previous height, so the last control placed on a row
                // decides its height.
                tlp.RowStyles[row].SizeType = SizeType.Absolute;
                tlp.RowStyles[row].Height = height;
            }
            else
            {
                tlp.RowStyles[row].SizeType = SizeType.AutoSize;
            }
            if (columnSpan > 0)
            {
                tlp.SetColumnSpan(c, columnSpan);
            }
            else if (columnSpan < 0)
            {
                // Example: column 1 in a 6-column table gives a span of 6 - 1 - 1 = 4, covering
                // columns 1 to 4.
                tlp.SetColumnSpan(c, tlp.ColumnCount - column - 1);
            }
        }

        #endregion Add Separator

        /// <summary>
        /// Retrieve group info without brackets.
        /// </summary>
        /// <param name="groupLine"></param>
        /// <returns></returns>
        public static string getGroupName(string groupLine)
        {
            // Returns the text between the first '[' and the first ']' when that ']' comes after
            // the '['. The result is not trimmed, so "[ Main ]" gives " Main " and "[Main]" gives
            // "Main". Input such as "]x[", "[]" or text without brackets gives an empty string.
            int first = -1;
            int last = -1;

            if ((first = groupLine.IndexOf("[")) >= 0 && (last = groupLine.IndexOf("]")) > first)
            {
                return groupLine.Substring(first + 1, last - first - 1);
            }
            return string.Empty;
        }

        /// <summary>
        /// Permet de récupérer les paramètres de l'élément.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string[] getParameters(string value)
        {
            // Splits the text between the first '{' and the first '}' on commas and trims each
            // piece; the '}' must come after the '{'. Example: "updown{Minimum=0, Maximum=10}"
            // gives "Minimum=0" and "Maximum=10". Text without braces gives an empty array, but
            // "{}" gives one empty string, so callers that test Length > 0 still see a parameter.
            int openBrace = -1;
            int closeBrace = -1;
            if ((openBrace = value.IndexOf("{")) >= 0 && (closeBrace = value.IndexOf("}")) > openBrace)
            {
                string[] tmp = value.Substring(openBrace + 1, closeBrace - openBrace - 1).Split(',');
                for (int i = 0; i < tmp.Length; i++)
                {
                    tmp[i] = tmp[i].Trim();
                }
                return tmp;
            }
            return new string[0];
        }

        /// <summary>
        /// True only for a non-empty string made entirely of Unicode letters, digits and
        /// underscores; a leading digit is accepted. The builders use it to decide whether a text
        /// may become a control Name, which makes the control findable with Controls.Find, and
        /// whether it may form a localizer resource key.
        /// </summary>
        public static bool isCorrectIdentifier(string id)
        {
            if (string.IsNullOrEmpty(id)) return false;
            for (int i = 0; i < id.Length; i++)
            {
                if (!char.IsLetterOrDigit(id[i]) && id[i] != '_')
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Parsed form of one description line. Fields the line does not supply stay as empty
        /// strings or empty arrays, so callers can test lengths without null checks.
        /// </summary>
        public class ViewElementInfos
        {
            #region Information recueillies

            public string Name = string.Empty;
            public string[] NameParameters = new string[0];
            /// <summary>
            /// Holds the type text before any '{', trimmed and lower-cased. The builders match it
            /// by substring; for example "checkupdown{Minimum=0}" becomes "checkupdown", with
            /// "Minimum=0" in ControlTypeParameters.
            /// </summary>
            public string ControlType = string.Empty; //"stringX", "updown", "combo", "label", "text"
            public string[] ControlTypeParameters = new string[0];
            public bool IsGroup = false;
            public string unit = string.Empty;
            /// <summary>
            /// visible and enabled follow the same rule. An empty value, or a single character
            /// other than '0', adds no condition. A value starting with '0' means never. A longer
            /// value is a condition expression handled by ViewElementTest.
            /// </summary>
            public string visible = string.Empty;
            public string enabled = string.Empty;
            public string pre_text = string.Empty;
            public string post_text = string.Empty;

            /// <summary>
            /// Line-group key. Successive placed elements with the same non-empty value are laid
            /// out side by side in one FlowLayoutPanel.
            /// </summary>
            public string LineGroup = string.Empty;

            /// <summary>
            /// Because of this test, a visibility condition cannot begin with the digit 0: such a
            /// value is read as "never visible".
            /// </summary>
            public bool isNeverVisible()
            {
                return visible.Length > 0 && visible[0] == '0';
            }

            public bool isNeverEnabled()
            {
                return enabled.Length > 0 && enabled[0] == '0';
            }

            #endregion Information recueillies

            /// <summary>
            /// A line starting with '[' only sets Name and IsGroup. Any other line is split on ';'
            /// and needs at least two fields; otherwise Name stays empty and the builders skip the
            /// line.
            /// </summary>
            public ViewElementInfos(string line)
            {
                //On identifie l'information
                if (line.StartsWith("["))
                {
                    //[ VData_File ]
                    Name = getGroupName(line);
                    IsGroup = true;
                }
                else
                {
                    // Field order is type;name;unit;visible;enabled;pre_text;line group;post_text.
                    // Example: "updown{Maximum=99};Speed;km/h;1;1;;row1" gives unit "km/h", no
                    // conditions and LineGroup "row1".
                    string[] fields = line.Split(';');
                    if (fields.Length >= 2)
                    {
                        ControlType = fields[0].Trim();
                        ControlTypeParameters = getParameters(ControlType);
                        if (ControlTypeParameters.Length > 0)
                        {
                            // Cuts the parameters off the type. IndexOf finds a '{' here because
                            // getParameters returns parameters only when one exists.
                            ControlType = ControlType.Substring(0, ControlType.IndexOf('{')).Trim();
                        }
                        ControlType = ControlType.ToLower();
                        Name = fields[1].Trim();
                        NameParameters = getParameters(Name);
                        if (NameParameters.Length > 0)
                        {
                            // Unlike the type, the name is not trimmed after the cut. "Speed
                            // {chkSpeed}" therefore leaves Name as "Speed " with a trailing space,
                            // which isCorrectIdentifier rejects.
                            Name = Name.Substring(0, Name.IndexOf('{'));
                        }
                        if (fields.Length > 2) unit = fields[2].Trim();
                        if (fields.Length > 3) visible = fields[3].Trim();
                        if (fields.Length > 4) enabled = fields[4].Trim();
                        if (fields.Length > 5) pre_text = fields[5].Trim();
                        if (fields.Length > 6) LineGroup = fields[6].Trim();
                        if (fields.Length > 7) post_text = fields[7].Trim();
                    }
                }
            }

            /// <summary>
            /// Returns the first name parameter that starts with the given text, ignoring case, or
            /// null. Matching is by prefix, so asking for "chk" also finds "chkSpeed".
            /// </summary>
            public string getNameParameter(string parameter)
            {
                foreach (string p in NameParameters)
                {
                    if (p.StartsWith(parameter, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return p;
                    }
                }
                return null;
            }

            /// <summary>
            /// Same prefix search over the control-type parameters. Asking for "Min" also finds
            /// "Minimum=5", and "span" is found by any parameter beginning with those letters.
            /// </summary>
            public string getControlTypeParameter(string parameter)
            {
                foreach (string p in ControlTypeParameters)
                {
                    if (p.StartsWith(parameter, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return p;
                    }
                }
                return null;
            }


            /// <summary>
            /// Finds the control-type parameter by prefix and passes everything after its first '='
            /// to StringUtilities.getDecimalValue, returning that result. Returns null when the
            /// parameter is missing, has no '=', or starts with '=', because idx is then -1 or 0.
            /// </summary>
            public decimal? getParameterValue(string parameter)
            {
                string ct = getControlTypeParameter(parameter);
                if (ct == null) return null;
                int idx;
                idx = ct.IndexOf("=");
                if (idx <= 0) return null;
                // idx is reused as the out argument, and its value after the call is not read.
                return StringUtilities.getDecimalValue(ct, idx + 1, ct.Length, out idx);
            }
        }

        /// <summary>
        /// Cette version autorise le fluent interface tout en gardant un pool de TableLayoutPanel par controle.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="controlsList"></param>
        /// <param name="type"></param>
        /// <param name="localizer"></param>
        /// <param name="localizerPrefix"></param>
        /// <returns></returns>
        public static TableLayoutPanel RetrievePanelFromDescription(Control parent, IDictionary<string, Control> controlsList, string type, Localizer.Localizer localizer, string localizerPrefix)
        {
            // A null parent returns null without creating a pool entry.
            if (parent != null)
            {
                if (parent.InvokeRequired)
                {
                    // A call from another thread is re-run synchronously on the parent's UI thread
                    // with the same arguments, so the pool, the cache and the control creation
                    // below run on that thread.
                    return (TableLayoutPanel)parent.Invoke(new RetrievePanelDelegate(RetrievePanelFromDescription), parent, controlsList, type, localizer, localizerPrefix);
                }
                else
                {
                    bool hasInterface = _controlPanels.ContainsKey(parent);
                    if (!hasInterface)
                    {
                        // The first request for a parent creates its empty file-to-panel map.
                        _controlPanels.Add(parent, new Dictionary<string, KeyValuePair<TableLayoutPanel, IList<Control>>>());
                    }

                    Dictionary<string, KeyValuePair<TableLayoutPanel, IList<Control>>> thisControlsPooling = _controlPanels[parent];
                    TableLayoutPanel tlp = null;
                    KeyValuePair<TableLayoutPanel, IList<Control>> tlpkvp;

                    // On récupère l'alias qui correspond au fichier à utiliser
                    string vfile;
                    // Resolves the type from the cache first, otherwise through getFileForType. An
                    // empty result returns null and is not cached. Directory.GetFiles inside
                    // getFileForType throws when the views folder does not exist, and that
                    // exception leaves this method.
                    if (!_typeToFileAlias.TryGetValue(type, out vfile))
                    {
                        vfile = ViewParser.getFileForType(type);
                        if (string.IsNullOrEmpty(vfile))
                        {
                            return null;
                        }
                        _typeToFileAlias.Add(type, vfile);
                    }

                    // A pool miss builds the panel from File.ReadAllLines of the chosen file.
                    // Later requests for the same parent and file skip parsing and return the
                    // existing panel, whose controls keep whatever values they already hold.
                    bool b = thisControlsPooling.TryGetValue(vfile, out tlpkvp);
                    if (!b) //si on ne l'avait pas dans la pool
                    {
                        //On crée la vue sur base du fichier
                        tlp = ViewParser.CreatePanel();
                        parent.Controls.Add(tlp); //il faut le faire avant pour que les Binding fonctionnent.

                        // The focusable-controls list from the builder is stored next to the
                        // panel; this method returns only the panel.
                        tlpkvp = new KeyValuePair<TableLayoutPanel, IList<Control>>(tlp, ViewParser.CreateInterfaceFromDescription(tlp, File.ReadAllLines(vfile), localizer, localizerPrefix));

                        //puis on le met dans la pool
                        thisControlsPooling[vfile] = tlpkvp;
                    }

                    tlp = tlpkvp.Key;

                    if (controlsList != null)
                    {
                        // The caller's dictionary is emptied and refilled from this panel by
                        // FormsUtilities.AddControls on every call, pooled or new, so it never
                        // mixes in controls from a panel returned earlier.
                        controlsList.Clear();
                        FormsUtilities.AddControls(tlp, controlsList);
                    }

                    // Setting Visible raises VisibleChanged when the panel was hidden, which makes
                    // Panel_VisibleChanged re-run every stored test. BringToFront then puts the
                    // panel above the other pooled panels of the same parent, which are not hidden
                    // here.
                    tlp.Visible = true;
                    tlp.BringToFront();

                    return tlpkvp.Key;
                }
            }
            return null;
        }

        /// <summary>
        /// Chooses the .view file whose name best matches the type string. The part before the
        /// first '_' is the prefix, and only files named prefix + "_*.view" are listed. Each name
        /// without extension is compared with the type character by character from the end of the
        /// prefix, ignoring case. A file counts when it matches to the end of either string, or has
        /// '_' where the type goes on. The furthest match wins; on a tie the file listed first is
        /// kept.
        /// </summary>
        public static string getFileForType(string type)
        {
            if (string.IsNullOrEmpty(type)) return string.Empty;

            string[] base_vfiles_list = type.Split('_');
            string vfiles = string.Empty;
            if (base_vfiles_list.Length > 0) vfiles = base_vfiles_list[0];
            // A type starting with '_' has an empty prefix, so every .view file in the folder is
            // listed.
            string[] fvfiles = Directory.GetFiles(_baseDirectory, vfiles != string.Empty ? vfiles + "_*.view" : "*.view");
            int best = 0;
            string bestfile = string.Empty;
            foreach (string file in fvfiles)
            {
                string base_fvfile_list = Path.GetFileNameWithoutExtension(file);
                // Example with type "Pump_Main_A": Pump_Main reaches its last character at index 8
                // and is kept with best 8. Pump_Main_A reaches index 10 and replaces it. Pump_X
                // differs at index 5 with 'X', which is not '_', and is dropped. A type without
                // '_', such as "Pump", never enters the loop because comparison starts at its own
                // length, so the result is an empty string.
                for (int chc = vfiles.Length; chc < type.Length && chc < base_fvfile_list.Length; chc++)
                {
                    if (char.ToLowerInvariant(type[chc]) != char.ToLowerInvariant(base_fvfile_list[chc]))
                    {
                        // A mismatch against '_' in the file name counts as a match up to this
                        // index. A mismatch against any other character rejects the file.
                        if (base_fvfile_list[chc] != '_')
                        {
                            break;
                        }
                        else
                        {
                            // best only grows, so a later file must match strictly further to
                            // replace the current choice. The break leaves only this file's loop.
                            if ( chc > best)
                            {
                                best = chc;
                                bestfile = file;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Reaching the last character of either name with every character equal
                        // counts as a match at this index.
                        if((chc == (base_fvfile_list.Length-1)) || (chc == (type.Length - 1)))
                        {
                            if (chc > best)
                            {
                                best = chc;
                                bestfile = file;
                                break;
                            }
                        }
                    }
                }
            }

            // An empty string means no file matched, which RetrievePanelFromDescription turns into
            // a null result.
            return bestfile;
        }

        /// <summary>
        /// Creates the empty table that every pooled view starts from. It has six columns: columns
        /// 0 to 2 and 4 size to their content, column 3 takes all remaining width, and column 5 is
        /// fixed at 0 pixels. It also has one 23-pixel row. A span of -1 from column 0 ends at
        /// column 4, so content stays out of the zero-width column.
        /// </summary>
        public static TableLayoutPanel CreatePanel()
        {
            TableLayoutPanel PanelGenerique = new TableLayoutPanel();
            // Layout is suspended while the styles are set and resumed without an immediate
            // layout; PerformLayout then lays the table out once.
            PanelGenerique.SuspendLayout();

            PanelGenerique.ColumnCount = 6;
            PanelGenerique.ColumnStyles.Add(new ColumnStyle());
            PanelGenerique.ColumnStyles.Add(new ColumnStyle());
            PanelGenerique.ColumnStyles.Add(new ColumnStyle());
            PanelGenerique.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            PanelGenerique.ColumnStyles.Add(new ColumnStyle());
            PanelGenerique.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 0));
            PanelGenerique.RowCount = 1;
            PanelGenerique.RowStyles.Add(new RowStyle(SizeType.Absolute, 23F));
            PanelGenerique.Dock = DockStyle.Fill;
            // The panel fills its parent, grows and shrinks with its content, and scrolls when the
            // content exceeds the space available, with a 10-pixel horizontal scroll margin.
            PanelGenerique.AutoScroll = true;
            PanelGenerique.AutoScrollMargin = new Size(10, 0);
            PanelGenerique.AutoSize = true;
            PanelGenerique.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            PanelGenerique.Margin = new Padding(0);
            PanelGenerique.ResumeLayout(false);
            PanelGenerique.PerformLayout();
            return PanelGenerique;
        }

        /// <summary>
        /// Returns a MigLayout container with fixed layout, column and row constraint strings. It
        /// is the container type taken by the MigLayout overload of CreateInterfaceFromDescription.
        /// </summary>
        public static MigLayout CreateMigPanel()
        {
            return new MigLayout("hidemode 2,ins 0", "[para]0[][80lp, fill][60lp][35lp, grow, fill]", "[al top, min!]0");
        }

        /// <summary>
        /// Switches every control in the dictionary between editable and locked. Controls
        /// implementing IReadOnly, and RichTextBoxes, get ReadOnly instead of Enabled. Labels are
        /// left as they are.
        /// </summary>
        public static void setEnabled(IDictionary<string, Control> controlsList, bool enabled)
        {
            foreach (Control c in controlsList.Values)
            {
                // IReadOnly is tested first, so a control implementing it never has Enabled
                // changed here, whatever its type.
                IReadOnly isReadOnly = c as IReadOnly;
                if (isReadOnly != null)
                {
                    isReadOnly.ReadOnly = !enabled;
                    continue;
                }

                // A RichTextBox keeps Enabled as it is and gets ReadOnly plus a background colour:
                // white when editable, the ControlLight system colour when locked.
                RichTextBox richTextBox = c as RichTextBox;
                if (richTextBox != null)
                {
                    richTextBox.ReadOnly = !enabled;
                    if (enabled)
                    {
                        c.BackColor = System.Drawing.Color.White;
                    }
                    else
                    {
                        c.BackColor = System.Drawing.Color.FromKnownColor(KnownColor.ControlLight);
                    }
                    continue;
                }

                if (c is Label)
                {
                    continue;
                }

                c.Enabled = enabled;
            }
        }

        #region Layout

#pragma warning disable IDE1006 // Styles de nommage
        /// <summary>
        /// Parses the same line format as the TableLayoutPanel overload into controls, after
        /// clearing the container, and returns those that can take focus. Row counting, line groups
        /// and control-type rules work as described in the steps below.
        /// </summary>
        public static List<Control> CreateInterfaceFromDescription(MigLayout tlp, string[] lines, Localizer.Localizer localizer, string localizerPrefix)
#pragma warning restore IDE1006 // Styles de nommage
        {
            int row = 0;

            List<Control> focusableControls = new List<Control>();
            // The handler re-runs the tests found in the container's Tag whenever the container
            // becomes visible; Tag is set at the end of the build. Each call adds one more
            // subscription.
            tlp.VisibleChanged += Panel_VisibleChanged;
            // Layout stays suspended until the finally block, so an exception while building still
            // resumes it.
            tlp.SuspendLayout();
            try
            {
                //On supprime les Control du tlp
                while (tlp.Controls.Count > 0)
                {
                    // Existing children are removed from the end one by one, so rebuilding the
                    // same container starts from an empty control collection.
                    tlp.Controls.RemoveAt(tlp.Controls.Count - 1);
                }

                List<ViewElementTest> tests = new List<ViewElementTest>();
                string groupName = string.Empty;
                string prevLineGroup = string.Empty;
                string currLineGroup = string.Empty;
                FlowLayoutPanel flp = null;

                bool addFlowPanel = false;
                foreach (string line in lines)
                {
                    try
                    {
                        // prevLineGroup is the group of the last flow panel opened, not the group
                        // of the previous line, because currLineGroup changes only when a new flow
                        // panel starts. Comment lines, invisible elements and headers in between
                        // therefore do not end a line group.
                        prevLineGroup = currLineGroup;
                        addFlowPanel = false;
                        Control c = null;
                        CheckBox cbActivate = null;
                        Label unitLabel = null;
                        // A line must start exactly with '#' to count as a comment. A line with
                        // spaces before the '#' is handed to ViewElementInfos.
                        if (line.StartsWith("#") || line.Length == 0) continue;

                        ViewElementInfos eltInfos = new ViewElementInfos(line);

                        // A header records the section name used to indent captions. It moves the
                        // row counter by two when a flow panel is open and by one otherwise.
                        if (eltInfos.IsGroup)
                        {
                            groupName = eltInfos.Name;
                            if (flp != null)
                            {
                                row++;
                            }
                            row++;
                            continue;
                        }

                        // Lines that yield no name, and elements marked never visible, create
                        // nothing and leave the row counter and any open line group as they are.
                        if (eltInfos.Name == string.Empty || eltInfos.isNeverVisible())
                        {
                            continue;
                        }

                        if (!string.IsNullOrEmpty(eltInfos.LineGroup))
                        {
                            // A new flow panel starts when the line group differs from the last
                            // one opened or none is open. An open panel is closed first by moving
                            // to the next row. Example: groups "a", "a", "b" give one panel for
                            // the first two elements and a second panel one row lower for the
                            // third.
                            if (!eltInfos.LineGroup.Equals(prevLineGroup) || flp == null)
                            {
                                if (flp != null)
                                {
                                    row++;
                                }

                                // The panel is named "_pnl" + group only when that forms a valid
                                // identifier, which lets Controls.Find locate it. It sizes to its
                                // content and keeps all its children on one line.
                                flp = new FlowLayoutPanel();
                                {
                                    if (isCorrectIdentifier("_pnl" + eltInfos.LineGroup))
                                    {
                                        flp.Name = "_pnl" + eltInfos.LineGroup;
                                    }
                                    flp.Dock = DockStyle.Fill;
                                    flp.Margin = new Padding(0);
                                    flp.Padding = new Padding(0);
                                    flp.AutoSize = true;
                                    flp.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                                    flp.WrapContents = false;
                                }
                                currLineGroup = eltInfos.LineGroup;
                                // addFlowPanel marks only the first element of a group. That
                                // element gets the caption and, in the table overload, places the
                                // flow panel itself.
                                addFlowPanel = true;
                            }
                        }
                        else if (flp != null)
                        {
                            // An element without a line group closes the open flow panel and moves
                            // below its row.
                            flp = null;
                            row++;
                        }

                        // The type is matched by substring in a fixed order, and the first match
                        // wins: "label", then "string", "text", "updown", "combo" and "date". So
                        // "2label" gives a Label, "updownf" an up-down, and "datetime" a date
                        // picker with time.
                        if (eltInfos.ControlType.Contains("label"))
                        {
                            c = new Label();
                            c.Text = eltInfos.Name;
                            ((Label)c).AutoSize = true;
                            c.Margin = new Padding(0);
                            c.Padding = new Padding(0, 3, 0, 0);
                            if (localizer != null && isCorrectIdentifier(eltInfos.Name)) localizer.SetResourceID(c, localizerPrefix + eltInfos.Name);
                        }
                        else if (eltInfos.ControlType.Contains("string"))
                        {
                            // "string" gives a single-line SelectAllTextBox at least 80 by 20
                            // pixels.
                            c = new SelectAllTextBox();
                            c.MinimumSize = new Size(80, 20);
                            c.Dock = DockStyle.Fill;
                        }
                        else if (eltInfos.ControlType.Contains("text"))
                        {
                            // "text" gives a RichTextBox between 30 and 80 pixels high.
                            c = new RichTextBox();
                            c.Dock = DockStyle.Fill;
                            c.MaximumSize = new Size(1500, 80);
                            c.MinimumSize = new Size(4, 30);
                        }
                        else if (eltInfos.ControlType.Contains("updown"))
                        {
                            // "updownf" shows two decimal places. A Minimum parameter sets the
                            // lower bound, or 0 when its value cannot be read, and a negative
                            // bound turns on AllowNegative. A Maximum parameter sets the upper
                            // bound, or decimal.MaxValue when its value cannot be read.
                            SelectAllUpDown nUpD = new SelectAllUpDown();
                            c = nUpD;
                            c.Dock = DockStyle.Fill;
                            if (eltInfos.ControlType.Contains("updownf"))
                            {
                                nUpD.DecimalPlaces = 2;
                            }
                            if (eltInfos.getControlTypeParameter("Minimum") != null)
                            {
                                nUpD.Minimum = eltInfos.getParameterValue("Minimum") ?? 0;
                                if (nUpD.Minimum < 0)
                                {
                                    nUpD.AllowNegative = true;
                                }
                            }
                            if (eltInfos.getControlTypeParameter("Maximum") != null) nUpD.Maximum = eltInfos.getParameterValue("Maximum") ?? decimal.MaxValue;
                            c.MinimumSize = new Size(50, 20);
                        }
                        else if (eltInfos.ControlType.Contains("combo"))
                        {
                            // Type parameters become the items through TranslatedString.getList
                            // with the "VSensor_" prefix. Each item is shown by its Translation
                            // property and valued by its Value property.
                            LookupComboBox combo = new LookupComboBox();
                            c = combo;
                            c.Dock = DockStyle.Fill;
                            if (eltInfos.ControlTypeParameters.Length > 0)
                            {
                                // A ComboBox without a parent has no BindingContext, and without
                                // one its DataSource is not bound yet. Creating a context lets the
                                // items load now, so SelectedIndex 0 can be set before the combo
                                // joins a form.
                                if (combo.BindingContext == null)
                                {
                                    combo.BindingContext = new BindingContext();
                                }
                                combo.DataSource = TranslatedString.getList(eltInfos.ControlTypeParameters, "VSensor_");
                                combo.DisplayMember = "Translation";
                                combo.ValueMember = "Value";
                                // Selecting the first item throws when the list is empty; the
                                // exception is ignored and the combo stays without a selection.
                                try { combo.SelectedIndex = 0; } catch { }
                            }
                            combo.MinimumSize = new Size(110, 20);
                        }
                        else if (eltInfos.ControlType.Contains("date"))
                        {
                            // Example: "datetime" gives the format "dd/MM/yyyy HH:mm", a width of
                            // 87 + 30 = 117 and a minimum width of 112. Plain "date" keeps a width
                            // of 87 and a minimum of 80.
                            DateTimePicker dtp = new DateTimePicker();
                            c = dtp;
                            dtp.Dock = DockStyle.Fill;
                            dtp.Format = DateTimePickerFormat.Custom;
                            dtp.CustomFormat = "dd/MM/yyyy";
                            dtp.Width = 87;
                            dtp.MinimumSize = new Size(80, 20);
                            if (eltInfos.ControlType.Contains("time"))
                            {
                                dtp.CustomFormat += " HH:mm";
                                dtp.Width += (100 - 70);
                                dtp.MinimumSize = new Size(112, 20);
                            }
                        }
                        // A type starting with "check" adds a checkbox. On its own, the checkbox
                        // is the element. Combined with another type, as in "checkupdown", it is
                        // an extra activation checkbox: it starts checked, its Tag holds the first
                        // name parameter or null, and it is named after that parameter when that
                        // is a valid identifier. Its handler enables or disables the controls
                        // after it.
                        if (eltInfos.ControlType.StartsWith("check"))
                        {
                            if (c == null)
                            {
                                c = cbActivate = new CheckBox();
                            }
                            else
                            {
                                cbActivate = new CheckBox();
                                if (eltInfos.NameParameters.Length > 0 && isCorrectIdentifier(eltInfos.NameParameters[0]))
                                {
                                    cbActivate.Tag = cbActivate.Name = eltInfos.NameParameters[0];
                                }
                                else
                                {
                                    cbActivate.Tag = eltInfos.NameParameters.Length > 0 ? eltInfos.NameParameters[0] : null;
                                }
                                cbActivate.Checked = true;
                                cbActivate.CheckedChanged += CbActivate_CheckedChanged;
                            }
                            cbActivate.Margin = new Padding(3, 6, 0, 3);
                            cbActivate.AutoSize = true;
                            cbActivate.Text = string.Empty;
                        }

                        // A type matching none of the known words creates nothing, and the line is
                        // skipped.
                        if (c == null) continue;

                        // A unit field adds a label, localized when the unit is a valid
                        // identifier. It gets top padding only outside flow panels and for types
                        // other than "2label".
                        if (!string.IsNullOrEmpty(eltInfos.unit))
                        {
                            unitLabel = new Label();
                            unitLabel.Text = eltInfos.unit;
                            unitLabel.Margin = new Padding(0, 3, 0, 3);
                            if (flp == null && !eltInfos.ControlType.Contains("2label"))
                            {
                                unitLabel.Padding = new Padding(0, 3, 0, 0);
                            }
                            unitLabel.AutoSize = true;
                            if (localizer != null && isCorrectIdentifier(eltInfos.unit))
                                localizer.SetResourceID(unitLabel, localizerPrefix + eltInfos.unit);
                        }

                        if (c == null) continue;

                        // Tag always holds the name as written, but Name is set only for valid
                        // identifiers. Condition expressions look controls up by Name, so only
                        // such controls can be referred to in them.
                        c.Tag = eltInfos.Name;
                        if (isCorrectIdentifier(eltInfos.Name))
                        {
                            c.Name = eltInfos.Name;
                        }
                        // An enabled field starting with '0' disables the control, and its
                        // activation checkbox below, for good. Any other value leaves them
                        // enabled, subject to a condition test.
                        c.Enabled = !eltInfos.isNeverEnabled();

                        if (cbActivate != null)
                        {
                            cbActivate.Enabled = !eltInfos.isNeverEnabled();
                        }

                        // Captions are indented by 10 pixels once any section header with a
                        // non-empty name has been read, and this lasts for the rest of the file.
                        int labelPad = 0;
                        if (!string.IsNullOrEmpty(groupName)) labelPad = 10;

                        // A caption label with the element's name is made for every control that
                        // is not a Label, and also for "2label" types. Inside a line group only
                        // the first element gets one. The non-short-circuit | evaluates both sides
                        // but gives the same result as ||.
                        if (!(c is Label) || eltInfos.ControlType.Contains("2label"))
                        {
                            if (flp == null | addFlowPanel)
                            {
                                Label eltLabel = new Label();
                                {
                                    if (isCorrectIdentifier(eltInfos.Name))
                                        eltLabel.Name = "_lbl" + eltInfos.Name;
                                    eltLabel.Text = eltInfos.Name;
                                    eltLabel.Padding = new Padding(labelPad, 3, 0, 0);
                                    if (flp == null && !eltInfos.ControlType.Contains("2label"))
                                    {
                                        eltLabel.Padding = eltLabel.Margin = new Padding(labelPad, 3, 0, 0);
                                    }
                                    eltLabel.AutoSize = true;
                                }
                                if (localizer != null && isCorrectIdentifier(eltInfos.Name))
                                    localizer.SetResourceID(eltLabel, localizerPrefix + eltInfos.Name);
                            }
                        }

                        // A RichTextBox only advances the row counter here. Every other control is
                        // added to the open flow panel, after its activation checkbox.
                        if (c is RichTextBox) //cas particulier, on écrit sur deux lignes.
                        {
                            row++;
                        }
                        else
                        {
                            if (cbActivate != null && flp != null)
                            {
                                flp.Controls.Add(cbActivate);
                            }
                            if (flp != null)
                            {
                                flp.Controls.Add(c);
                            }
                        }

                        //Recueillir les composants nécessitant d'être focusés/activés après l'affichage.
                        if (cbActivate != null && !eltInfos.isNeverEnabled())
                        {
                            // Activation checkboxes and non-label controls not marked never
                            // enabled go into the returned list, the checkbox before its control,
                            // so the list follows the order of the file.
                            focusableControls.Add(cbActivate);
                        }
                        if (!eltInfos.isNeverEnabled() && !(c is Label))
                        {
                            focusableControls.Add(c);
                        }
                        // Elements of a line group share one row. The counter moves only when the
                        // group ends or a header follows.
                        if (flp == null)
                        {
                            row++;
                        }

                    }
                    catch (Exception e)
                    {
                        // A failure on one line is written to the console and the build goes on
                        // with the next line. A row increment made before the failure is kept.
                        Console.WriteLine("ERREUR Parser : " + e.Message + "\n" + e);
                    }
                }
                // Tag holds the list of tests that Panel_VisibleChanged reads.
                tlp.Tag = tests;

                List<string> cnames = new List<string>();
                foreach (ViewElementTest veTest in tests)
                {
                    cnames.Clear();
                    veTest.getControlNames(cnames);
                    foreach (string cname in cnames)
                    {
                        // A deep search finds each named control, including controls inside flow
                        // panels. The test subscribes to the first match's change event and is
                        // then applied once with force.
                        Control[] controls = tlp.Controls.Find(cname, true);
                        if (controls.Length > 0)
                        {
                            if (controls[0] is ComboBox)
                            {
                                ((ComboBox)controls[0]).SelectedValueChanged += veTest.TreatTest;
                            }
                            else if (controls[0] is CheckBox)
                            {
                                ((CheckBox)controls[0]).CheckedChanged += veTest.TreatTest;
                            }
                            else if (controls[0] is TextBox)
                            {
                                ((TextBox)controls[0]).TextChanged += veTest.TreatTest;
                            }
                            else if (controls[0] is NumericUpDown)
                            {
                                ((NumericUpDown)controls[0]).ValueChanged += veTest.TreatTest;
                            }
                            else
                            {
                                controls[0].TextChanged += veTest.TreatTest;
                            }
                        }
                    }
                    veTest.TreatTest(true);
                }

                // On réétiquette les contrôles en fonction de la langue utilisée
                if (localizer != null) localizer.UpdateResourceStrings();
            }
            finally
            {
                // Layout resumes and runs once, whether or not the build threw.
                tlp.ResumeLayout(false);
                tlp.PerformLayout();
            }

            // The returned list holds the controls the caller may focus or activate after display.
            return focusableControls;

        }

        /// <summary>
        /// Clears the table and rebuilds it from the lines. For each element it places a caption in
        /// column 0, then an optional activation checkbox, the input control and an optional unit
        /// label. It returns the focusable controls in file order. Conditions become
        /// ViewElementTest objects wired to the controls they name, unused trailing rows are
        /// removed, and localization is refreshed at the end.
        /// </summary>
        public static List<Control> CreateInterfaceFromDescription(TableLayoutPanel tlp, string[] lines, Localizer.Localizer localizer, string localizerPrefix)
        {
            int row = 0;

            List<Control> focusableControls = new List<Control>();
            tlp.VisibleChanged += Panel_VisibleChanged;
            tlp.SuspendLayout();
            try
            {
                //On supprime les Control du tlp
                while (tlp.Controls.Count > 0)
                {
                    tlp.Controls.RemoveAt(tlp.Controls.Count - 1);
                }

                List<ViewElementTest> tests = new List<ViewElementTest>();
                string groupName = string.Empty;
                string prevLineGroup = string.Empty;
                string currLineGroup = string.Empty;
                FlowLayoutPanel flp = null;

                bool addFlowPanel = false;
                foreach (string line in lines)
                {
                    try
                    {
                        prevLineGroup = currLineGroup;
                        addFlowPanel = false;
                        Control c = null;
                        CheckBox cbActivate = null;
                        Label unitLabel = null;
                        if (line.StartsWith("#") || line.Length == 0) continue;

                        ViewElementInfos eltInfos = new ViewElementInfos(line);
                        // Default height of every row this element fills, caption and checkbox
                        // included. Only label types inside a flow panel, or "2label" types, lower
                        // it to 18 pixels.
                        int rowHeight = 23;

                        if (eltInfos.IsGroup)
                        {
                            groupName = eltInfos.Name;
                            if (flp != null)
                            {
                                row++;
                            }
                            // A section header writes its separator on the current row through
                            // AddSeparator, and the counter then moves past that row.
                            AddSeparator(tlp, row, eltInfos.Name, localizer, localizerPrefix);
                            row++;
                            continue;
                        }

                        if (eltInfos.Name == string.Empty || eltInfos.isNeverVisible())
                        {
                            continue;
                        }

                        if (!string.IsNullOrEmpty(eltInfos.LineGroup))
                        {
                            if (!eltInfos.LineGroup.Equals(prevLineGroup) || flp == null)
                            {
                                if (flp != null)
                                {
                                    row++;
                                }

                                flp = new FlowLayoutPanel();
                                {
                                    if (isCorrectIdentifier("_pnl" + eltInfos.LineGroup))
                                    {
                                        flp.Name = "_pnl" + eltInfos.LineGroup;
                                    }
                                    flp.Dock = DockStyle.Fill;
                                    flp.Margin = new Padding(0);
                                    flp.Padding = new Padding(0);
                                    flp.AutoSize = true;
                                    flp.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                                    flp.WrapContents = false;
                                }
                                currLineGroup = eltInfos.LineGroup;
                                addFlowPanel = true;
                            }
                        }
                        else if (flp != null)
                        {
                            flp = null;
                            row++;
                        }

                        if (eltInfos.ControlType.Contains("label"))
                        {
                            c = new Label();
                            c.Text = eltInfos.Name;
                            ((Label)c).AutoSize = true;
                            c.Margin = new Padding(0);
                            // Labels that are part of a flow panel or of a "2label" line get the
                            // shorter 18-pixel row.
                            if (flp != null || eltInfos.ControlType.Contains("2label"))
                            {
                                rowHeight = 18;
                            }
                            c.Padding = new Padding(0, 3, 0, 0);
                            if (localizer != null && isCorrectIdentifier(eltInfos.Name)) localizer.SetResourceID(c, localizerPrefix + eltInfos.Name);
                        }
                        else if (eltInfos.ControlType.Contains("string"))
                        {
                            c = new SelectAllTextBox();
                            c.MinimumSize = new Size(80, 20);
                            c.Dock = DockStyle.Fill;
                        }
                        else if (eltInfos.ControlType.Contains("text"))
                        {
                            c = new RichTextBox();
                            c.Dock = DockStyle.Fill;
                            c.MaximumSize = new Size(1500, 80);
                            c.MinimumSize = new Size(4, 30);
                        }
                        else if (eltInfos.ControlType.Contains("updown"))
                        {
                            SelectAllUpDown nUpD = new SelectAllUpDown();
                            c = nUpD;
                            c.Dock = DockStyle.Fill;
                            if (eltInfos.ControlType.Contains("updownf"))
                            {
                                nUpD.DecimalPlaces = 2;
                            }
                            if (eltInfos.getControlTypeParameter("Minimum") != null)
                            {
                                nUpD.Minimum = eltInfos.getParameterValue("Minimum") ?? 0;
                                if (nUpD.Minimum < 0)
                                {
                                    nUpD.AllowNegative = true;
                                }
                            }
                            if (eltInfos.getControlTypeParameter("Maximum") != null) nUpD.Maximum = eltInfos.getParameterValue("Maximum") ?? decimal.MaxValue;
                            c.MinimumSize = new Size(50, 20);
                        }
                        else if (eltInfos.ControlType.Contains("combo"))
                        {
                            LookupComboBox combo = new LookupComboBox();
                            c = combo;
                            c.Dock = DockStyle.Fill;
                            if (eltInfos.ControlTypeParameters.Length > 0)
                            {
                                if (combo.BindingContext == null)
                                {
                                    combo.BindingContext = new BindingContext();
                                }
                                combo.DataSource = TranslatedString.getList(eltInfos.ControlTypeParameters, "VSensor_");
                                combo.DisplayMember = "Translation";
                                combo.ValueMember = "Value";
                                try { combo.SelectedIndex = 0; } catch { }
                            }
                            combo.MinimumSize = new Size(110, 20);
                        }
                        else if (eltInfos.ControlType.Contains("date"))
                        {
                            DateTimePicker dtp = new DateTimePicker();
                            c = dtp;
                            dtp.Dock = DockStyle.Fill;
                            dtp.Format = DateTimePickerFormat.Custom;
                            dtp.CustomFormat = "dd/MM/yyyy";
                            dtp.Width = 87;
                            dtp.MinimumSize = new Size(80, 20);
                            if (eltInfos.ControlType.Contains("time"))
                            {
                                dtp.CustomFormat += " HH:mm";
                                dtp.Width += (100 - 70);
                                dtp.MinimumSize = new Size(112, 20);
                            }
                        }
                        // Activation checkboxes are named and tagged from the first name
                        // parameter, so a condition expression can refer to them by that name.
                        if (eltInfos.ControlType.StartsWith("check"))
                        {
                            if (c == null)
                            {
                                c = cbActivate = new CheckBox();
                            }
                            else
                            {
                                cbActivate = new CheckBox();
                                if (eltInfos.NameParameters.Length > 0 && isCorrectIdentifier(eltInfos.NameParameters[0]))
                                {
                                    cbActivate.Tag = cbActivate.Name = eltInfos.NameParameters[0];
                                }
                                else
                                {
                                    cbActivate.Tag = eltInfos.NameParameters.Length > 0 ? eltInfos.NameParameters[0] : null;
                                }
                                cbActivate.Checked = true;
                                cbActivate.CheckedChanged += CbActivate_CheckedChanged;
                            }
                            cbActivate.Margin = new Padding(3, 6, 0, 3);
                            cbActivate.AutoSize = true;
                            cbActivate.Text = string.Empty;
                        }

                        if (c == null) continue;

                        if (!string.IsNullOrEmpty(eltInfos.unit))
                        {
                            unitLabel = new Label();
                            unitLabel.Text = eltInfos.unit;
                            unitLabel.Margin = new Padding(0, 3, 0, 3);
                            if (flp == null && !eltInfos.ControlType.Contains("2label"))
                            {
                                unitLabel.Padding = new Padding(0, 3, 0, 0);
                            }
                            unitLabel.AutoSize = true;
                            if (localizer != null && isCorrectIdentifier(eltInfos.unit))
                                localizer.SetResourceID(unitLabel, localizerPrefix + eltInfos.unit);
                        }

                        if (c == null) continue;

                        c.Tag = eltInfos.Name;
                        if (isCorrectIdentifier(eltInfos.Name))
                        {
                            c.Name = eltInfos.Name;
                        }
                        c.Enabled = !eltInfos.isNeverEnabled();

                        if (cbActivate != null)
                        {
                            cbActivate.Enabled = !eltInfos.isNeverEnabled();
                        }

                        // column is the next free cell on this row from the left: caption, then
                        // checkbox, then control.
                        int labelPad = 0;
                        int column = 0;
                        if (!string.IsNullOrEmpty(groupName)) labelPad = 10;

                        if (!(c is Label) || eltInfos.ControlType.Contains("2label"))
                        {
                            if (flp == null | addFlowPanel)
                            {
                                Label eltLabel = new Label();
                                {
                                    if (isCorrectIdentifier(eltInfos.Name))
                                        eltLabel.Name = "_lbl" + eltInfos.Name;
                                    eltLabel.Text = eltInfos.Name;
                                    eltLabel.Padding = new Padding(labelPad, 3, 0, 0);
                                    if (flp == null && !eltInfos.ControlType.Contains("2label"))
                                    {
                                        eltLabel.Padding = eltLabel.Margin = new Padding(labelPad, 3, 0, 0);
                                    }
                                    eltLabel.AutoSize = true;
                                }
                                if (localizer != null && isCorrectIdentifier(eltInfos.Name))
                                    localizer.SetResourceID(eltLabel, localizerPrefix + eltInfos.Name);
                                // The caption goes in column 0 with span 0, which leaves its span
                                // at 1; the next item starts in column 1.
                                AddTableControl(tlp, eltLabel, row, column++, 0, rowHeight);
                            }
                        }
                        int currentColSpan = 1;
                        // A control-type parameter starting with "span" sets the span to -1,
                        // stretching the control toward the last usable column.
                        if (eltInfos.getControlTypeParameter("span") != null)
                        {
                            currentColSpan = -1;
                        }

                        if (c is RichTextBox) //cas particulier, on écrit sur deux lignes.
                        {
                            row++;
                            // The caption stays on the current row, and the box goes on the next
                            // row from column 0 with span -1. The increment here and the usual one
                            // after the element move the counter past both rows.
                            AddTableControl(tlp, c, row, 0, -1, 0);
                        }
                        else
                        {
                            // Cells not used by a checkbox or a unit are given to the control.
                            // Traces with a caption in column 0: with neither, the span is 1 + 1 +
                            // 1 = 3, over columns 1 to 3. With a checkbox only, the checkbox takes
                            // column 1 and the control spans 2, over columns 2 and 3. With a unit
                            // only, the control spans columns 1 and 2 and the unit starts at
                            // column 3. With both, the control has span 1 in column 2. A plain
                            // label has no caption and starts in column 0.
                            if (currentColSpan == 1 || unitLabel != null) currentColSpan += (cbActivate != null ? 0 : 1) + (unitLabel != null ? 0 : 1);

                            if (cbActivate != null)
                            {
                                if (flp == null)
                                {
                                    // The checkbox sits directly before the control on the same
                                    // row. CbActivate_CheckedChanged acts on every cell to its
                                    // right on that row, so it reaches the control and the unit
                                    // label.
                                    AddTableControl(tlp, cbActivate, row, column++, 0, rowHeight);
                                }
                                else
                                {
                                    flp.Controls.Add(cbActivate);
                                }
                            }
                            if (flp == null)
                            {
                                AddTableControl(tlp, c, row, column++, currentColSpan, rowHeight);
                            }
                            else
                            {
                                if (addFlowPanel)
                                {
                                    // Only the group's first element places the flow panel in the
                                    // table, in the cell the control would have taken; later
                                    // elements of the group go into the panel.
                                    AddTableControl(tlp, flp, row, column++, currentColSpan, rowHeight);
                                }
                                flp.Controls.Add(c);
                            }
                            // A unit label is placed only outside line groups or for a group's
                            // first element. The column has already moved past the control, so
                            // column - 1 + Math.Max(span, 1) is the control's column plus its
                            // span, with 0 or -1 counted as 1. Example: control in column 1 with
                            // span 2 puts the unit in column 3.
                            if (unitLabel != null && (flp == null | addFlowPanel))
                            {
                                AddTableControl(tlp, unitLabel, row, column - 1 + Math.Max(currentColSpan, 1), currentColSpan, rowHeight);
                            }
                        }

                        //Recueillir les composants nécessitant d'être focusés/activés après l'affichage.
                        if (cbActivate != null && !eltInfos.isNeverEnabled())
                        {
                            focusableControls.Add(cbActivate);
                        }
                        if (!eltInfos.isNeverEnabled() && !(c is Label))
                        {
                            focusableControls.Add(c);
                        }
                        //Ajouter l'information sur la visibilité
                        if (!eltInfos.isNeverVisible() && eltInfos.visible.Length > 1)
                        {
                            // A visibility condition covers every control of the line in one test,
                            // the checkbox first and the flow panel last. The caption label is not
                            // in the list; the test affects it only through the row height it
                            // changes.
                            Control[] allControlsOnLine = null;
                            // Example: a checkbox, a control and a unit outside a line group give
                            // an array of 3.
                            allControlsOnLine = new Control[(1 + (cbActivate != null ? 1 : 0) + (unitLabel != null ? 1 : 0) + (flp != null ? 1 : 0))];
                            int indexAoL = 0;

                            if (cbActivate != null) allControlsOnLine[indexAoL++] = cbActivate;
                            allControlsOnLine[indexAoL++] = c;
                            if (unitLabel != null) allControlsOnLine[indexAoL++] = unitLabel;
                            if (flp != null) allControlsOnLine[indexAoL++] = flp;
                            tests.Add(new ViewElementTest(tlp, eltInfos.visible, true, allControlsOnLine));
                        }

                        //Ajouter l'information sur l'activation
                        if (!eltInfos.isNeverEnabled() && eltInfos.enabled.Length > 1)
                        {
                            // An enablement condition drives the control, and the activation
                            // checkbox as well when there is one.
                            if (cbActivate != null)
                            {
                                tests.Add(new ViewElementTest(tlp, eltInfos.enabled, false, cbActivate, c));
                            }
                            else
                            {
                                tests.Add(new ViewElementTest(tlp, eltInfos.enabled, false, c));
                            }

                        }
                        // Outside a line group each element takes its own row.
                        if (flp == null)
                        {
                            row++;
                        }

                    }
                    catch (Exception e)
                    {
                        // A bad line is logged and skipped, and the rest of the view is still
                        // built.
                        Console.WriteLine("ERREUR Parser : " + e.Message + "\n" + e);
                    }
                }
                tlp.Tag = tests;

                //On supprime les lignes inutilisées
                while (tlp.RowCount > row + (flp != null ? 1 : 0))
                {
                    // Rows past the last used one are removed from the end. One extra row is kept
                    // while a flow panel is open, because its row has not been counted yet.
                    // Example: an empty description removes the single row made by CreatePanel and
                    // leaves RowCount at 0.
                    tlp.RowStyles.RemoveAt(tlp.RowStyles.Count - 1);
                    tlp.RowCount--;
                }

                List<string> cnames = new List<string>();
                foreach (ViewElementTest veTest in tests)
                {
                    cnames.Clear();
                    veTest.getControlNames(cnames);
                    foreach (string cname in cnames)
                    {
                        // Controls.Find with true searches nested children, so names inside flow
                        // panels are found. Only the first match is wired.
                        Control[] controls = tlp.Controls.Find(cname, true);
                        if (controls.Length > 0)
                        {
                            // The event depends on the found control's type, tested in this order:
                            // SelectedValueChanged for combo boxes, CheckedChanged for checkboxes,
                            // TextChanged for text boxes, ValueChanged for up-downs, and
                            // TextChanged for anything else.
                            if (controls[0] is ComboBox)
                            {
                                ((ComboBox)controls[0]).SelectedValueChanged += veTest.TreatTest;
                            }
                            else if (controls[0] is CheckBox)
                            {
                                ((CheckBox)controls[0]).CheckedChanged += veTest.TreatTest;
                            }
                            else if (controls[0] is TextBox)
                            {
                                ((TextBox)controls[0]).TextChanged += veTest.TreatTest;
                            }
                            else if (controls[0] is NumericUpDown)
                            {
                                ((NumericUpDown)controls[0]).ValueChanged += veTest.TreatTest;
                            }
                            else
                            {
                                controls[0].TextChanged += veTest.TreatTest;
                            }
                        }
                    }
                    // A forced run applies each test's starting state once the table is filled.
                    veTest.TreatTest(true);
                }

                // On réétiquette les contrôles en fonction de la langue utilisée
                if (localizer != null) localizer.UpdateResourceStrings();
            }
            finally
            {
                tlp.ResumeLayout(false);
                tlp.PerformLayout();
            }

            // The caller stores this list with the panel in the pool.
            return focusableControls;
        }

        /// <summary>
        /// A visibility or enablement condition for the controls of one line. It compares the
        /// current value of a named control with a literal, such as "Mode=2". It then either shows
        /// or hides the line and collapses or restores its row, or enables or disables the
        /// controls.
        /// </summary>
        public class ViewElementTest
        {
            /// <summary>
            /// One comparison node. Either _t1 is a control name and _t2 a literal, or both are
            /// nested nodes joined by and/or.
            /// </summary>
            public class ViewElementSimpleTest
            {
                private Control _c1;
                /// <summary>
                /// Operator bits: 1 for '=', 2 for '&gt;', 4 for '&lt;', combined as 3 for "&gt;="
                /// and 5 for "&lt;="; 8 is "!=", 16 is '&amp;' and 32 is '|'.
                /// </summary>
                private int _op = 0;
                private object _t1;
                private object _t2;
                private TableLayoutPanel _tlp;

                public ViewElementSimpleTest(object t1, string op, object t2, TableLayoutPanel tlp)
                {
                    _t1 = t1;
                    _t2 = t2;
                    _tlp = tlp;
                    // "!=" gives 8; otherwise any '=' gives 1. Then '>' adds 2, or else '<' adds
                    // 4. A '&' or '|' anywhere replaces the code with 16 or 32. Example: ">="
                    // gives 1 | 2 = 3, and "==" gives 1.
                    if (op == "!=") _op = 8;
                    else if (op.Contains("=")) _op = 1;
                    if (op.Contains(">")) { _op |= 2; }
                    else if (op.Contains("<")) { _op |= 4; }
                    if (op.Contains("&")) { _op = 16; return; }
                    if (op.Contains("|")) { _op = 32; return; }
                }

                /// <summary>
                /// Adds each distinct control name used by the expression, walking nested nodes.
                /// Only the left operand names a control; the right one is a literal.
                /// </summary>
                public void getControlNames(List<string> l)
                {
                    if (_t1 is ViewElementSimpleTest)
                    {
                        ((ViewElementSimpleTest)_t1).getControlNames(l);
                    }
                    else
                    {
                        if (!l.Contains(_t1.ToString()))
                        {
                            l.Add(_t1.ToString());
                        }
                    }

                    if (_t2 is ViewElementSimpleTest)
                    {
                        ((ViewElementSimpleTest)_t2).getControlNames(l);
                    }
                }

                public bool Test()
                {
                    // For a leaf, the control named by _t1 is found once by a deep search of the
                    // table and cached in _c1. A name with no match throws, and TreatTest catches
                    // that.
                    string s1 = null;
                    decimal d1 = 0;
                    if (_t1 is ViewElementSimpleTest && _t2 is ViewElementSimpleTest)
                    {
                        // With nested nodes, code 16 requires both sides and every other code
                        // accepts either; the right side is skipped once the left decides.
                        if (_op == 16)
                        {
                            return ((ViewElementSimpleTest)_t1).Test() && ((ViewElementSimpleTest)_t2).Test();
                        }
                        else
                        {
                            return ((ViewElementSimpleTest)_t1).Test() || ((ViewElementSimpleTest)_t2).Test();
                        }
                    }
                    else
                    {
                        //Standard
                        if (_c1 == null) _c1 = _tlp.Controls.Find((string)_t1, true)[0];

                        if (_c1 != null)
                        {
                            // A combo's value comes from its selected item. TranslatedString and
                            // TranslatedValue<string> give their Value as text,
                            // TranslatedValue<int> gives a number, no selection gives the text
                            // "null", and any other item gives its ToString.
                            if (_c1 is ComboBox)
                            {
                                if (((ComboBox)_c1).SelectedItem is TranslatedString)
                                    s1 = ((TranslatedString)((ComboBox)_c1).SelectedItem).Value;
                                else if (((ComboBox)_c1).SelectedItem is TranslatedValue<string>)
                                    s1 = ((TranslatedValue<string>)((ComboBox)_c1).SelectedItem).Value;
                                else if (((ComboBox)_c1).SelectedItem is TranslatedValue<int>)
                                    d1 = ((TranslatedValue<int>)((ComboBox)_c1).SelectedItem).Value;
                                else if (((ComboBox)_c1).SelectedItem == null)
                                    s1 = "null";
                                else
                                    s1 = ((ComboBox)_c1).SelectedItem.ToString();
                            }
                            else if (_c1 is NumericUpDown)
                            {
                                // An up-down gives a number and leaves s1 null, which forces the
                                // numeric comparison below.
                                d1 = ((NumericUpDown)_c1).Value;
                            }
                            else
                            {
                                // Any other control is compared by its Text.
                                s1 = _c1.Text;
                            }
                        }
                        decimal d2;
                        string s2 = (string)_t2;
                        // The comparison is numeric when the value is already a number (s1 null)
                        // or the operator orders (codes above 1 and below 8, that is 2 to 5), and
                        // the literal parses as a decimal in the current culture. A text value
                        // that does not parse then makes the test false. Example: a text box
                        // holding "12" with "Count>9" gives 12 > 9, true.
                        if ((s1 == null || (_op > 1 && _op < 8))
                            && decimal.TryParse(s2, out d2))
                        {
                            if (s1 != null && !decimal.TryParse(s1, out d1))
                                return false;
                            // Here "!=" (8) is reached only for numeric values. Decimal equality
                            // ignores trailing zeros, so an up-down at 2.50 equals the literal
                            // "2.5".
                            switch (_op)
                            {
                                case 1: return d1 == d2;
                                case 2: return d1 > d2;
                                case 3: return d1 >= d2;
                                case 4: return d1 < d2;
                                case 5: return d1 <= d2;
                                case 8: return d1 != d2;
                            }
                            return false;
                        }
                        // Otherwise the texts are compared exactly, case included, and only = and
                        // != give a result. Example: combo value "3" against "Mode=3" is true. An
                        // ordering operator with a non-numeric literal gives false.
                        switch (_op)
                        {
                            case 1: return s1 == s2;
                            case 8: return s1 != s2;
                        }
                        return false;
                    }
                }
            }

            /// <summary>
            /// Root comparison node; it stays null when initTest cannot split the expression.
            /// </summary>
            private ViewElementSimpleTest _baseTest;

            /// <summary>
            /// Table searched for named controls and whose row style is changed when the line is
            /// hidden or shown.
            /// </summary>
            private TableLayoutPanel _tlp;

            /// <summary>
            /// Controls the result is applied to. Visibility tests list the checkbox or control
            /// first and the flow panel last.
            /// </summary>
            private Control[] _controls;

            /// <summary>
            /// True for a visibility test, false for an enablement test.
            /// </summary>
            private bool _forVisible;

            /// <summary>
            /// Used when several controls are passed. A call with a single control binds to the
            /// overload below, which wraps it in a one-element array. Both parse the expression at
            /// once.
            /// </summary>
            public ViewElementTest(TableLayoutPanel tlp, string test, bool forVisible, params Control[] c)
            {
                _tlp = tlp;
#pragma warning disable IDE0017 // Simplifier l'initialisation de l'objet
                _controls = c;
#pragma warning restore IDE0017 // Simplifier l'initialisation de l'objet
                _forVisible = forVisible;
                initTest(test);
            }

            public ViewElementTest(TableLayoutPanel tlp, string test, bool forVisible, Control c)
            {
                _tlp = tlp;
#pragma warning disable IDE0028 // Simplifier l'initialisation de la collection
                _controls = new Control[] { c };
#pragma warning restore IDE0028 // Simplifier l'initialisation de la collection
                _forVisible = forVisible;
                initTest(test);
            }

            /// <summary>
            /// Splits an expression into left operand, operator and right operand. The left operand
            /// starts at the first letter or digit, the operator at the first of = &gt; &lt; !
            /// &amp; | after it, and the right operand at the first letter or digit after the
            /// operator, running to the end. Example: "Speed &gt;= 10" gives "Speed", "&gt;=",
            /// "10". Parentheses are counted but otherwise skipped, and only a single leaf node is
            /// built.
            /// </summary>
            private void initTest(string a)
            {
                char[] ops = new char[] { '=', '>', '<', '!', '&', '|' };
                int firstChar = -1;
                int firstOp = -1;
                int lastChar = -1;
                int parCnt = 0;
                for (int i = 0; i < a.Length; i++)
                {
                    if (a[i] == '(') parCnt++;
                    else if (a[i] == ')') parCnt--;
                    else if (firstChar < 0 && char.IsLetterOrDigit(a[i])) firstChar = i;
                    else if (firstChar >= 0 && firstOp >= 0 && lastChar < 0 && char.IsLetterOrDigit(a[i])) lastChar = i;
                    else if (firstChar >= 0 && firstOp < 0 && Array.IndexOf(ops, a[i]) >= 0) firstOp = i;
                }
                // If any part is missing, as in "Mode=", _baseTest stays null and Test throws;
                // TreatTest and getControlNames catch that.
                if (firstChar >= 0 && lastChar >= 0 && firstOp >= 0) _baseTest = new ViewElementSimpleTest(a.Substring(firstChar, firstOp - firstChar).Trim(), a.Substring(firstOp, lastChar - firstOp).Trim(), a.Substring(lastChar).Trim(), _tlp);
            }

            public bool Test()
            {
                return _baseTest.Test();
            }

            /// <summary>
            /// Row style saved while the line is hidden: 0 for AutoSize, the negated height for
            /// Percent, the height for Absolute. Example: an absolute 23-pixel row saves 23 and is
            /// restored as absolute 23; a 50 percent row saves -50 and comes back as 50 percent.
            /// </summary>
            private float rowsize = 0;

            /// <summary>
            /// Applies the result. force reassigns Visible even when it already matches; Visible
            /// reads false while an ancestor is hidden, so a comparison alone can report no change.
            /// The row is reshaped only when something was assigned.
            /// </summary>
            public void TreatTest(bool force)
            {
                try
                {
                    if (_forVisible)
                    {
                        bool state = Test();
                        bool ch = false;
                        foreach (Control c in _controls)
                        {
                            if (c.Visible != state | force)
                            {
                                c.Visible = state;
                                ch = true;
                            }
                        }
                        if (ch)
                        {
                            _tlp.SuspendLayout();
                            try
                            {
                                // The row is taken from the first control. A control inside a flow
                                // panel has no row in this table, so -1 falls back to the last
                                // control, which is then the flow panel.
                                int row = _tlp.GetRow(_controls[0]);
                                if (row < 0) row = _tlp.GetRow(_controls[_controls.Length - 1]);
                                if (!state)
                                {
                                    // Hiding saves the row style in rowsize and collapses the row
                                    // to an absolute height of 0, which also hides the caption
                                    // label sharing it.
                                    if (_tlp.RowStyles[row].SizeType == SizeType.AutoSize)
                                    {
                                        rowsize = 0f;
                                    }
                                    else if (_tlp.RowStyles[row].SizeType == SizeType.Percent)
                                    {
                                        rowsize = -_tlp.RowStyles[row].Height;
                                    }
                                    else
                                    {
                                        rowsize = _tlp.RowStyles[row].Height;
                                    }
                                    _tlp.RowStyles[row].SizeType = SizeType.Absolute;
                                    _tlp.RowStyles[row].Height = 0;
                                }
                                else
                                {
                                    // Showing restores the saved style: AutoSize for 0, Percent
                                    // for a negative value, Absolute otherwise, with the height's
                                    // absolute value.
                                    if (rowsize == 0)
                                    {
                                        _tlp.RowStyles[row].SizeType = SizeType.AutoSize;
                                    }
                                    else
                                    {
                                        if (rowsize < 0)
                                            _tlp.RowStyles[row].SizeType = SizeType.Percent;
                                        else
                                            _tlp.RowStyles[row].SizeType = SizeType.Absolute;
                                        _tlp.RowStyles[row].Height = Math.Abs(rowsize);
                                    }
                                }
                            }
                            finally
                            {
                                _tlp.ResumeLayout();
                            }
                        }
                    }
                    else
                    {
                        // In enablement mode, each control's Enabled is set to the test result;
                        // Test is evaluated again for each control.
                        foreach (Control c in _controls)
                        {
                            c.Enabled = Test();
                        }
                    }
                }
                catch (Exception) { }
            }

            /// <summary>
            /// Event-handler form subscribed to the named controls' change events. It runs the test
            /// without forcing.
            /// </summary>
            public void TreatTest(object sender, EventArgs e)
            {
                TreatTest(false);
            }

            /// <summary>
            /// Fills l with the control names the condition depends on. Any exception, such as one
            /// from an expression that could not be split, is swallowed and leaves l as it was.
            /// </summary>
            public void getControlNames(List<string> l)
            {
                try
                {
                    _baseTest.getControlNames(l);
                }
                catch { }
            }
        }

        /// <summary>
        /// Signature of RetrievePanelFromDescription, so the method can be passed to
        /// Control.Invoke.
        /// </summary>
        private delegate TableLayoutPanel RetrievePanelDelegate(Control parent, IDictionary<string, Control> controlsList, string type, Localizer.Localizer localizer, string localizerPrefix);

        /// <summary>
        /// Runs when a built panel's visibility changes. When the panel becomes visible, every test
        /// in its Tag is re-applied with force; when it is hidden, nothing happens. A sender whose
        /// Tag is not a list of tests is ignored.
        /// </summary>
        private static void Panel_VisibleChanged(object sender, EventArgs e)
        {
            Control ctr = sender as Control;
            if (ctr != null)
            {
                if (ctr.Visible)
                {
                    List<ViewElementTest> vetl = ctr.Tag as List<ViewElementTest>;
                    if (vetl != null && vetl.Count > 0)
                    {
                        foreach (ViewElementTest vet in vetl)
                        {
                            vet.TreatTest(true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Makes the Enabled state of the controls after the checkbox follow its Checked state. It
        /// is subscribed only to activation checkboxes made by the builders, which start checked.
        /// </summary>
        private static void CbActivate_CheckedChanged(object sender, EventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            if (cb != null)
            {
#pragma warning disable IDE1005 // Délégué assertif
                // Si le contrôle est dans un TLP, on active / désactive les contrôles suivants sur la même ligne. Sinon ce sont les contrôles suivants dans le parent direct.
                while (cb.Parent != null)
                {
                    if (cb.Parent is TableLayoutPanel)
                    {
                        TableLayoutPanel tlp = (TableLayoutPanel)cb.Parent;
                        TableLayoutPanelCellPosition pos = tlp.GetCellPosition(cb);
                        // Example: caption in column 0, checkbox in column 1, up-down in column 2
                        // and unit in column 3. Unchecking disables the up-down and the unit label
                        // and leaves the caption alone.
                        for (int c = pos.Column + 1; c < tlp.ColumnCount; c++)
                        {
                            Control ctrl = tlp.GetControlFromPosition(c, pos.Row);
                            if (ctrl != null)
                            {
                                ctrl.Enabled = cb.Checked;
                            }
                        }
                        // Once the table case has been handled, the loop is left, so the sibling
                        // scan below never runs for a table parent.
                        return;
                    }
                    else
                    {
                        // In a flow panel, every later sibling in the parent's control order is
                        // switched, which can include other elements of the same line group.
                        bool next = false;
                        foreach (Control ctrl in cb.Parent.Controls)
                        {
                            if (ctrl == cb)
                            {
                                next = true;
                            }
                            else if (next) ctrl.Enabled = cb.Checked;
                        }
                    }
                    // The loop body runs at most once; the break ends it after the sibling scan.
                    break;
                }
#pragma warning restore IDE1005 // Délégué assertif
            }
        }
        #endregion Layout
    }
}
