/*
 * Lets the user edit the curves of one sensor-measures graph: which ones are shown, their order,
 * their look and their calculated-data filters, held as working copies until applied.
 * setMeasureGraph must be called first; it stores the graph and calls initFromGraph, which wraps
 * each data provider in a GraphConfigElement holding cloned presentation and filter, and draws a
 * colour swatch for it. List buttons and the side panel edit only those copies, recording
 * additions in _createdList and removals in _deletedList. Apply runs applyModificationsAsync on a
 * worker thread, which removes and re-adds providers, waits for the refresh, pushes the list order
 * and changed presentations to the graph, then marshals back to close the form or reload it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using com.zalrenex.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using com.zalrenex;
using com.zalrenex.welrilio.model;
using System.Collections;
using BrightIdeasSoftware;
using com.zalrenex.welrilio.view.Forms.SpecificControls;
using com.zalrenex.welrilio.model.savedfiles;
using Newtonsoft.Json;
using com.zalrenex.units;
using System.Linq;

namespace com.zalrenex.welrilio.view.Forms
{
  public partial class GraphConfig : MyDockContent
  {
    /// <summary>
    /// Set only by setMeasureGraph; the apply thread and initFromGraph both read it, so calling
    /// them before a graph is set fails on null.
    /// </summary>
    protected VSensorMeasures _sensorMeasures;
    protected VMeasuresGraph _measureGraph;
    private Thread applyThread;

    /// <summary>
    /// Swatches are keyed by element name; the name column uses "_name" as its image aspect, so
    /// each row finds its colour under that key.
    /// </summary>
    protected ImageList _images = new ImageList();
    protected ImageList _imagesLarge = new ImageList();
    /// <summary>
    /// Elements whose providers are added to the graph on apply; built from the list since the last
    /// initFromGraph and cleared by it.
    /// </summary>
    public List<GraphConfigElement> _createdList = new List<GraphConfigElement>();
    /// <summary>
    /// Elements whose providers are removed from the graph on apply; an element can sit in both
    /// lists to be removed and then re-added.
    /// </summary>
    public List<GraphConfigElement> _deletedList = new List<GraphConfigElement>();
    /// <summary>
    /// Every element built or added since the last initFromGraph; removing a row from the list does
    /// not take it out of here.
    /// </summary>
    protected List<GraphConfigElement> _elements = new List<GraphConfigElement>();

    public override DockState DefaultDockState { get { return DockState.Float; } }

    public GraphConfig()
    {
      InitializeComponent();

      // The row formatter strikes out hidden elements; the cell and selection handlers are empty.
      _lstMeasures.FormatRow +=  _lstMeasures_FormatRow;
      _lstMeasures.FormatCell += _lstMeasures_FormatCell;

      _lstMeasures.SelectionChanged += _lstMeasures_SelectionChanged;

      // Together with IsSimpleDragSource/IsSimpleDropSink set in the designer, rows can be
      // reordered by drag and drop; the apply step reads the final order back from
      // _lstMeasures.Objects.
      _lstMeasures.DragSource = new SimpleDragSource();
      _lstMeasures.DropSink = new RearrangingDropSink(false) ;
      _lstMeasures.ModelDropped += new EventHandler<ModelDropEventArgs>(_lstMeasures_ModelDropped);

      _colName.ImageAspectName = "_name";

      //Translations
      _btnApply.Text = TranslationManager.Default.t("Base_Apply");
      _btnCancel.Text = TranslationManager.Default.t("Base_CancelButtonText");
      _btnAddData.Text = TranslationManager.Default.t("GraphConfig_AddCalculatedMeasure");
      _btnRemoveData.Text = TranslationManager.Default.t("GraphConfig_Removemeasure");
      Text = TranslationManager.Default.t("VSensorMeasures_Button_Config");

      _lstMeasures.SmallImageList = _images;
      _images.ImageSize = new Size(16, 16);
      _lstMeasures.LargeImageList = _imagesLarge;
      _imagesLarge.ImageSize = new Size(32, 32);

      _pnlContentsLayout.AutoScroll = true;
    }

    void _lstMeasures_ModelDropped(object sender, ModelDropEventArgs e)
    {
    }

    void _lstMeasures_SelectionChanged(object sender, EventArgs e)
    {

    }

    void _lstMeasures_FormatCell(object sender, FormatCellEventArgs e)
    {

    }

    void _lstMeasures_FormatRow(object sender, FormatRowEventArgs e)
    {
      // The loop runs at most once and acts as a null check on the model.
      GraphConfigElement ge = (GraphConfigElement)e.Model;
      for (; ge != null; )
      {
        if (ge._isHidden)
        {
          e.Item.Font = new Font(e.Item.Font, FontStyle.Strikeout);
          break;
        }
        ge = null;
      }
    }

    public void setMeasureGraph(VSensorMeasures measureGraph)
    {
      _sensorMeasures = measureGraph;
      _measureGraph = measureGraph.getGraph();

      initFromGraph();
    }

    public void initFromGraph()
    {
      // Clearing both lists here discards any unapplied edits, so reloading after an apply starts
      // from the graph's current state.
      _createdList.Clear();
      _deletedList.Clear();
      _images.Images.Clear();
      _imagesLarge.Images.Clear();
      _elements.Clear();
      // Key is the curve name, Value1 its provider and Value2 its hidden flag, matching the
      // element constructor.
      foreach (Triplet<string, IOneDataProvider, bool> data in _measureGraph.getDataProviders())
      {
        GraphConfigElement cur = new GraphConfigElement(data.Key, data.Value1, data.Value2);
        bool wouldAdd = false; 
        // wouldAdd is passed as false and its value is not read afterwards.
        cur.SetPresentation(_measureGraph.getPresentation(data.Value1, ref wouldAdd));

        String imageKey = "";
        Color c = Color.Transparent;
        // Elements with no presentation get no swatch, so their rows show no image.
        if (cur._presentation != null)
        {
          imageKey = data.Key;
          c = cur._presentation.Color;
          DrawImages(imageKey,c );
        }
                       
        _elements.Add(cur);


      }
      _lstMeasures.SetObjects(_elements);
      // Any failure selecting the first row, as with a graph that has no providers, is ignored.
      try {
                _lstMeasures.SelectedIndex = 0;
      } catch { }

    }

    public void DrawImages(String imageId, Color c)
    {
      // The small swatch fills a 14x14 square starting at (1,1) with a black outline; the large
      // one does the same at 28x28 from (2,2).
      Bitmap imageButton = new Bitmap(16, 16);
      using (Graphics g = Graphics.FromImage(imageButton))
      {
        g.FillRectangle(new SolidBrush(c), 1,1, 16 - 2, 16 - 2);
        g.DrawRectangle(Pens.Black, 1, 1, 16 - 2, 16 - 2);
      }

      Bitmap imageList = new Bitmap(32, 32);
      using (Graphics g = Graphics.FromImage(imageList))
      {
        g.FillRectangle(new SolidBrush(c), 2, 2, 32 - 4, 32 - 4);
        g.DrawRectangle(Pens.Black, 2, 2, 32 - 4, 32 - 4);
      }
      // Removing the key first lets a redraw after a colour change replace the old swatch instead
      // of failing on a duplicate key.
      _images.Images.RemoveByKey(imageId);
      _imagesLarge.Images.RemoveByKey(imageId);
      _images.Images.Add(imageId, imageButton);
      _imagesLarge.Images.Add(imageId, imageList);
    }

    #region public handlers

    void _btnApply_Click(object sender, EventArgs e)
    {
      applyModifications();
    }

    /// <summary>
    /// Apply modification to the Graph. (But don't close form)
    /// </summary>
    public void applyModifications()
    {
      // A second click while an apply runs is ignored; applyThread is reset to null in the
      // worker's finally block.
      if ( applyThread == null )
      {
        applyThread = new Thread(applyModificationsAsync);
        applyThread.Name = "GraphConfig apply modifications";
        // The form stays disabled until OnModificationsApplied or the error path re-enables it.
        Enabled = false;
        // As a background thread it does not keep the process alive if the application exits
        // during an apply.
        applyThread.IsBackground = true;
        applyThread.Start();
      }
    }

    /// <summary>
    /// Runs on the worker thread; it reads list views and forms from there. Any exception is
    /// shown to the user and the form is enabled again.
    /// </summary>
    protected void applyModificationsAsync()
    {
      try
      {
        // Providers whose presentation must be refreshed at the end via updatePresentation.
        List<IOneDataProvider> modified = new List<IOneDataProvider>();
        // Maps an element whose filter changed to the element built in its place, so the order
        // step can swap in the new provider.
        Dictionary<GraphConfigElement, GraphConfigElement> replacements = new Dictionary<GraphConfigElement, GraphConfigElement>();

        foreach (GraphConfigElement ce in _elements)
        {
          bool filterChanged = ce.hasFilterChanged();

          if (filterChanged)
          {
            ce.SaveUnit();
            // Elements added in this session or already removed are skipped; otherwise the old
            // provider is queued for removal and a new provider is built from the edited filter
            // and its reference device.
            if (!_createdList.Contains(ce) && !_deletedList.Contains(ce))
            {
              _deletedList.Add(ce);
              UserFilter filter = (UserFilter)ce._filterDefinition;
              GraphConfigElement newElement = new GraphConfigElement(ce._filterDefinition.Name, filter.getProvider(filter.ReferenceDevice), ce._isHidden);
              newElement.SetPresentation(ce._presentation);
              // The copied presentation is written to Settings under the new provider's unit.
              newElement.savePresentation();
              modified.Add(newElement._provider);
              // The new provider takes the device name of the one it replaces.
              if (newElement._provider is IDataFilterProvider)
              {
                ((IDataFilterProvider)(newElement._provider)).setDevice(ce._provider.getDevice());
              }

              _createdList.Add(newElement);
              replacements[ce] = newElement;
            }
          }
          else if (ce.SaveUnit())
          {
            if (!_createdList.Contains(ce))
            {
              _deletedList.Add(ce);
              _createdList.Add(ce);
            }
          }
        }

        foreach (GraphConfigElement ge in _deletedList)
        {
          // The curve is removed from the graph only when findCurve still finds one for the
          // provider.
          _sensorMeasures.removeProviderInternal(ge._provider);
          if (_measureGraph.findCurve(ge._provider) != null)
          {
            _measureGraph.RemoveMeasures(ge._provider);
          }
        }

        // Providers are added in creation order; the final order is set by updateOrder below.
        IDataProvider[] DPArray = new IDataProvider[_createdList.Count];
        for (int i = 0; i < DPArray.Length; i++)
        {
          DPArray[i] = _createdList[i]._provider;
        }
        Console.WriteLine("AddP7");
        _sensorMeasures.addProvider(DPArray);


        // updateOrder and updatePresentation must wait until the graph has finished taking in the
        // added providers, so this polls every 50 ms.
        while (_sensorMeasures.isRefreshing())
        {
          // Wait 50 ms
          Thread.Sleep(50);
        }

        // The list's objects in display order, after moves and drags; removed rows are no longer
        // in it.
        IEnumerable theList = _lstMeasures.Objects;

        List<IOneDataProvider> newOrder = new List<IOneDataProvider>();
        int numberOfMeasure = 0;
        foreach (object ln in theList)
        {
          GraphConfigElement orderElement = (GraphConfigElement)ln;
          GraphConfigElement replacement;
          if (replacements.TryGetValue(orderElement, out replacement))
          {
            orderElement = replacement;
          }
          newOrder.Add(orderElement._provider);
          numberOfMeasure++;
        }




        // Presentations are compared with the backup taken in SetPresentation; changed ones are
        // saved to Settings and their providers refreshed.
        for (int i = 0; i < _elements.Count; i++)
        {
          if (_elements[i].hasPresentationChanged())
          {
            _elements[i].savePresentation();
            modified.Add(_elements[i]._provider);
          }
        }

        _measureGraph.updateOrder(newOrder.ToArray());

        _measureGraph.updatePresentation(modified);

        OnModificationsApplied();
      }
      catch (Exception ex)
      {
        // A window closed meanwhile has no handle to post to.
        try
        {
          // The error is shown on the UI thread; on this path OnModificationsApplied is not
          // reached, so the form is re-enabled here.
          BeginInvoke((MethodInvoker)delegate
          {
            Enabled = true;
            MessageBox.Show(this, ex.Message);
          });
        }
        catch { }
      }
      finally
      {
        applyThread = null;
      }
    }

    protected void OnModificationsApplied()
    {
      // Called from the worker thread, it re-posts itself to the UI thread and returns; the second
      // pass does the work.
      if (InvokeRequired)
      {
        BeginInvoke(new Act(OnModificationsApplied));
        return;
      }
      else
      {
        Enabled = true;
        // A floating or standalone window closes; a docked MDI child stays open and reloads so its
        // backups match the applied state.
        if (IsFloat || !IsMdiChild) Close();
        else initFromGraph();
      }
    }

    void _btnCancel_Click(object sender, EventArgs e)
    {
      // A docked MDI child ignores Cancel and keeps its edits.
      if (IsFloat || !IsMdiChild)
      {
        Close();
      } 
    }

    void _btnAddData_Click(object sender, EventArgs e)
    {
      string deviceFilter = null;
      string filterType = null;
      // The reference is the selected element or, with nothing selected, the first row; the loop
      // runs at most once.
      GraphConfigElement refGe = _lstMeasures.SelectedObject as GraphConfigElement;
      for (;  refGe==null && _lstMeasures.Objects != null; )
      {
        foreach (object o in _lstMeasures.Objects)
        {
          if (o is GraphConfigElement)
          {
            refGe = (GraphConfigElement)o;
            break;
          }
        }
        break;
      }
      if (refGe != null)
      {
        deviceFilter = refGe._provider.getDevice();
        // Falls back to the device serial when the provider has no device name.
        if(string.IsNullOrEmpty ( deviceFilter))
        {
          deviceFilter = refGe._provider.getDeviceSn();
        }

        if(refGe._filterDefinition !=null )
        {
          filterType = refGe._filterDefinition.Id;
        }else {
          // Without a filter the data type probe, turned into a string, serves as the filter type.
          filterType = refGe._provider.getDataTypeProbe() + "";
        }
        if (refGe._filterDefinition != null)
        {
          /* On récupère le filtre courant */
          if (refGe.hasFilterChanged() || !(SavedFilesManager.DEFAULT.hasFilter((UserFilter)refGe._filterDefinition)))
          {
            // An unsaved or edited filter on the reference must be saved first; answering No
            // cancels the addition.
            if (MessageBox.Show(this, TranslationManager.Default.t("GraphConfig_CalculatedDataChanged_Text"),
              TranslationManager.Default.t("Base_Button_Save"), MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
              refGe.getFilterUi().saveFilter();
            }
            else
            {
              return;
            }
          }
        }
      }

      FilterCreation fc = new FilterCreation();
      fc.newFilter(deviceFilter, filterType);
      fc.ReallyShowOnGraph = false;
      // Cancelling the dialog adds nothing.
      if (fc.ShowDialog() == DialogResult.Cancel)
      {
        return;
      }

      /* On ajoute le nouveau a la suite de la Liste */
      UserFilter orFil = fc.Filter;
      ISavedInfos infos = fc.ReferenceDevice;
      GraphConfigElement cElm;


      // A filter without a reference device also adds nothing.
      if (orFil != null && infos != null)
      {
        IDataFilterProvider idp = orFil.getProvider(infos);
        idp.setDevice(SavedListHelper.getDeviceUserName(infos));
        orFil.ReferenceDevice = infos ;
        cElm = new GraphConfigElement(idp.getName(), idp, false);
        UnitHelper uh = UnitHelper.get(UnitHelper.getUnitString(idp), false);
        bool wouldAdd = true;
        // The user's stored view for the filter's unit wins; otherwise the graph supplies a
        // presentation, with wouldAdd passed as true.
        cElm.SetPresentation((DataProviderPresentation)uh.getUserViewConfig() ?? _measureGraph.getPresentation(idp, ref wouldAdd));

        if (cElm._presentation != null)
        {
          DrawImages(cElm._name, cElm._presentation.Color);
        }

        _elements.Add(cElm);

      }
      else
      {
        return;
      }
      _lstMeasures.AddObject(cElm);

      // The element exists only in this form until apply adds its provider to the graph.
      _createdList.Add(cElm);

      _lstMeasures.SelectedObject = cElm;
    }

    void _btnRemoveData_Click(object sender, EventArgs e)
    {
      object selected = _lstMeasures.SelectedObject;
      for (; selected != null; )
      {
        GraphConfigElement ge = _lstMeasures.SelectedObject as GraphConfigElement;
        for (; ge != null; )
        {
          // An element created in this session is just dropped from _createdList; an existing one
          // is queued for removal from the graph.
          if (!(_createdList.Remove(ge)))
          {
            _deletedList.Add(ge);
          }
          break;
        }
        _lstMeasures.RemoveObject(_lstMeasures.SelectedObject);
        break;
      }
    }

    void _btnListUp_Click(object sender, EventArgs e)
    {
      // Moving up needs a selection that is not already the first row; e.g. row 3 goes to index 2.
      int px = _lstMeasures.SelectedIndex;
      int py = 0;
      int nPos;
      for (; px > py; )
      {
        object selected = _lstMeasures.SelectedObject;
        for (; selected != null; )
        {
          nPos = _lstMeasures.SelectedIndex - 1;
          _lstMeasures.MoveObjects(nPos, _lstMeasures.SelectedObjects);
          _lstMeasures.SelectedIndex = nPos;
          break;
        }
        break;
      }

    }

    void _btnListDown_Click(object sender, EventArgs e)
    {
      // Moving down needs a selection that is not the last row.
      int px = _lstMeasures.SelectedIndex + 1;
      int py = _lstMeasures.Items.Count;
      int nPos;
      for (; px < py; )
      {
        object selected = _lstMeasures.SelectedObject;
        for (; selected != null; )
        {
          nPos = _lstMeasures.SelectedIndex + 1;
          // The insertion index counts the moved row's old slot, so landing at index+1 means
          // inserting before index+2; e.g. row 1 of 4 is inserted at 3 and ends at 2.
          _lstMeasures.MoveObjects(nPos + 1, _lstMeasures.SelectedObjects);
          _lstMeasures.SelectedIndex = nPos;
          break;
        }
        break;
      }

    }

    void _lstMeasures_SelectedIndexChanged(object sender, EventArgs e)
    {
      _pnlContentsLayout.SuspendLayout();
      try
      {
        _btnRemoveData.Enabled = _lstMeasures.SelectedObject != null;
        _btnListUp.Enabled = _lstMeasures.SelectedObject != null && _lstMeasures.SelectedIndex > 0;
        _btnListDown.Enabled = _lstMeasures.SelectedObject != null && _lstMeasures.SelectedIndex + 1 < _lstMeasures.Items.Count;

        // The config controls are cached in each element and reused, so their Validated handlers
        // are detached before clearing to keep them from piling up.
        foreach (Control c in _pnlContentsLayout.Controls)
        {
          c.Validated -= subControl_Validated;
        }
        _pnlContentsLayout.Controls.Clear();
        GraphConfigElement selectedElement = _lstMeasures.SelectedObject as GraphConfigElement;
        if (selectedElement != null)
        {
          // create title
          Label title = new Label();
          title.Text = TranslationManager.Default.t("VSensorMeasures_Button_Config");
          title.Font = new Font( title.Font.FontFamily, title.Font.Size * 1.5f);
          title.BackColor = System.Drawing.Color.AliceBlue;
          title.Dock = DockStyle.Fill;
          title.BorderStyle = BorderStyle.FixedSingle;
          // MigLayout cells stack in one column: title in row 0, presentation editor in row 1,
          // filter header in row 2, filter editor in row 3.
          _pnlContentsLayout.add(title, "cell 0 0, growx, spanx");

          // create config
          UserControl pui = selectedElement.getConfigUi();
          pui.BorderStyle = BorderStyle.FixedSingle;
          pui.Validated += new EventHandler(subControl_Validated);
          _pnlContentsLayout.add(pui, "cell 0 1, growx, spanx");

          // create filter
          FilterConfiguration fui = selectedElement.getFilterUi();
          // Only elements whose filter is a UserFilter with a reference device have a filter
          // editor; others show the first two rows only.
          if (fui != null)
          {
            fui.AutoSize = true;
            fui.SubAutoSize = false;
            fui.BorderStyle = BorderStyle.FixedSingle;
            fui.Validated += new EventHandler(subControl_Validated);
            Panel fp = new Panel();
            fp.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            fp.AutoSize = true;
            fp.BackColor = System.Drawing.Color.AliceBlue;
            fp.Dock = DockStyle.Fill;
            fp.BorderStyle = BorderStyle.FixedSingle;
            fp.MinimumSize = new Size(0, 24);
            title = new Label();
            title.Dock = DockStyle.Fill;
            title.Text = TranslationManager.Default.t("GraphConfig_CalculatedMeasure");
            title.Font = new Font(title.Font.FontFamily, title.Font.Size * 1.5f);
            LittleButton savebt = new LittleButton();
            savebt.Text = TranslationManager.Default.t("Base_Button_Save");
            savebt.AutoSize = true;
            savebt.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            savebt.Dock = DockStyle.Right;
            savebt.Image = Properties.Resources.eqz;
            savebt.TextImageRelation = TextImageRelation.ImageBeforeText;
            savebt.ImageAlign = ContentAlignment.MiddleLeft;
            savebt.Click += _saveFilterClick;
            fp.Controls.Add(title);
            fp.Controls.Add(savebt);
            _pnlContentsLayout.add(fp, "cell 0 2, growx, spanx");
            _pnlContentsLayout.add(fui, "cell 0 3, growx, spanx");
            fui.Validated += new EventHandler(subControl_Validated);
          }
        }
      }
      finally
      {
        // In a finally block so layout resumes even if building an editor throws.
        _pnlContentsLayout.ResumeLayout();
      }
    }

    void _saveFilterClick(object sender, EventArgs e)
    {
      GraphConfigElement selectedElement = _lstMeasures.SelectedObject as GraphConfigElement;
      // Saves the selected element's working filter through its editor; elements without a filter
      // editor are skipped.
      if (selectedElement != null && selectedElement.getFilterUi() != null)
      {
        selectedElement.getFilterUi().saveFilter();
      }
    }

    void subControl_Validated(object sender, EventArgs e)
    {
      // Validation of the presentation editor can change the colour, so the swatch is redrawn;
      // filter editor validation is ignored.
      if (!(sender is FilterConfiguration))
      {
        // regenerate color
        GraphConfigElement selectedElement = _lstMeasures.SelectedObject as GraphConfigElement;
        if (selectedElement != null && selectedElement._presentation != null)
        {
          DrawImages(selectedElement._name, selectedElement._presentation.Color);
        }
      }

    }
    #endregion

    #region Fields
    /// <summary>
    /// Store some properties about a Graph Measurement
    /// </summary>
    public class GraphConfigElement
    {
      public bool _hasChanged;
      public String _name;
      public DataProviderPresentation _presentationBackup;
      public IOneDataProvider _provider;
      public bool _isHidden;
      public DataProviderPresentation _presentation;
      public IUserFilter _filterDefinition;
      public IUserFilter _filterDefinitionBackup;
      protected GraphPresentationConfiguration _configUi;
      protected FilterConfiguration _filterConfigUi;

      /// <summary>
      /// Wraps one provider for editing: edits go to copies of its presentation and filter, while
      /// backups keep the values the change checks compare against.
      /// </summary>
      public GraphConfigElement(String name, IOneDataProvider dp, bool hidden)
      {
        _name = name;
        _provider = dp;
        _isHidden = hidden;


        // The original filter becomes the backup and a clone becomes the working copy, so the
        // filter editor never edits the provider's own filter.
        _filterDefinition = SimpleDataProvider.retrieveFilter(dp);


        if (_filterDefinition != null)
        {
          _filterDefinitionBackup = _filterDefinition;
          _filterDefinition = _filterDefinition.clone(true, true);
        }

      }

      public void SetPresentation(DataProviderPresentation presentation)
      {
        if (presentation != null)
        {
          // Round-tripping through the string form makes a separate copy for editing; the argument
          // itself is kept as the backup.
          _presentation = (DataProviderPresentation)IDataProviderPresentation.fromString(IDataProviderPresentation.toString(presentation));
        }
        else
        {
          // With no presentation both copy and backup are null, so hasPresentationChanged reports
          // no change.
          _presentation = _presentationBackup = null;
          return;
        }
        _presentationBackup = presentation;

      }

      

      public bool hasPresentationChanged()
      {
        String present = IDataProviderPresentation.toString(_presentation);
        String back = IDataProviderPresentation.toString( _presentationBackup);
        return present != back;
      }

      public bool hasFilterChanged()
      {
        // An element without a filter never reports a filter change.
        if (_filterDefinition == null)
          return false;
        JsonSerializerSettings sttgs = new JsonSerializerSettings();
        // Auto type names put the runtime type of polymorphic members into the JSON, so swapping a
        // member's type also counts as a change.
        sttgs.TypeNameHandling = TypeNameHandling.Auto;
        String current = JsonConvert.SerializeObject(_filterDefinition, sttgs );
        String backup = JsonConvert.SerializeObject(_filterDefinitionBackup, sttgs);
        return current != backup;
      }

      /// <summary>
      /// Update the filter of seriesConfig 
      /// <para/>
      /// The filter can be changed directly from the SpecificUI.
      /// This method assume that the unitin the ui is the same as this one.
      /// </summary>
      /// <returns></returns>
      public bool SaveUnit()
      {
        // Elements whose presentation editor was never opened have no _configUi and always return
        // false.
        if (_configUi != null && _configUi.hasUnitChanged())
        {
          return _configUi.SaveUnit(true);
        }
        return false;
      }

      public GraphPresentationConfiguration getConfigUi()
      {
        // Created once and cached; its Model is the working presentation, so editor changes are
        // seen by hasPresentationChanged.
        if (_configUi == null)
        {
          _configUi = new GraphPresentationConfiguration();
          _configUi.setDataProvider(_provider);
          _configUi.Model = _presentation;
        }
        return _configUi;
      }

      public FilterConfiguration getFilterUi()
      {
        // Stays null for filters that are not UserFilters with a reference device, and is then
        // rebuilt on each call until one exists.
        if (_filterConfigUi == null)
        {
          UserFilter uf = _filterDefinition as UserFilter;
          if (uf != null && uf.ReferenceDevice != null)
          {
            _filterConfigUi = new FilterConfiguration();
            _filterConfigUi.modifyFilter( uf.ReferenceDevice, uf);
            // The editor allows neither the data type nor the filter to be changed.
            _filterConfigUi.CanChangeDataType = false;
            _filterConfigUi.CanChangeFilter = false;
          }
        }
        return _filterConfigUi;
      }

      public void savePresentation()
      {
        // Stores the presentation in Settings as the view for the provider's unit string.
        Settings.Instance.setDataTypeVisualisation(UnitHelper.getUnitString(_provider), _presentation);
      }
    }
    #endregion

  }
}
