/*
 * A details-view list control that keeps every added row in a master list and shows only the rows
 * that pass per-column filters. ApplyFilters syncs the visible Items with _internalList and the
 * filters, and records when a resort became due; SortIfNeeded or a background polling thread then
 * sorts on the UI thread once enough time has passed since the last sort. Sorting is driven by
 * ListViewColumnSorter, which column-header clicks reconfigure. The control also trims the oldest
 * rows when ChangeDuplicates is on, copies visible rows to the clipboard as tab text and HTML, and
 * paints a message when empty. In-place editing places a caller-supplied control over a subitem;
 * Enter, Escape, losing focus, scrolling, resizing or header changes end the edit and write the
 * text back.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing;
using C5;
using System.Threading;
using System.Diagnostics;
using com.zalrenex.welrilio.view;
using com.zalrenex.Windows.Forms;
using System.Text;
using System.Collections.Generic;
using System.Globalization;
using System.Collections;

namespace com.zalrenex.welrilio.view.Forms
{
	[ToolboxBitmap(typeof(ListView))]
	public class VAdvancedList : ListView
	{
		/// <summary>
		/// Set and cleared by the handle events so the autosort thread only calls Invoke while a
		/// native window exists.
		/// </summary>
		protected bool _handleCreated = false;
		/// <summary>
		/// Current sort column and direction; installed as ListViewItemSorter briefly by Sort, or
		/// permanently through UseDefaultSort.
		/// </summary>
		protected ListViewColumnSorter _listViewColumnSorter;

		private List<ColumnHeader> _extraColumns = new List<ColumnHeader>( ); 
		/// <summary>
		/// Every filter must pass for a row to be shown: CheckListViewItem stops at the first one
		/// that fails.
		/// </summary>
		protected List<ColumnFilter> _columnFilters = new List<ColumnFilter>( );

		/// <summary>
		/// Master list of rows, including rows hidden by filters; Items shows only the passing
		/// subset, and trimming removes from the front.
		/// </summary>
		protected ArrayList<ListViewItem> _internalList = new ArrayList<ListViewItem>(200);

		/// <summary>
		/// Inverse of ChangeDuplicates; ChangeList trims only while this is false.
		/// </summary>
		protected bool _onlyAdd = true;
		private int _maximumLength = 1500;
		/// <summary>
		/// Derived from _maximumLength as (int)((1500 + 10) * 1.1) = 1661, so trimming waits until
		/// the list is about 10% over the limit.
		/// </summary>
		private int _maximumLengthToRemove = 1661;

		/// <summary>
		/// TickCount of the last Sort; a new sort waits until _autoSortTime milliseconds have
		/// passed since then.
		/// </summary>
		private int _lastAutoSort = 0;
		private int _autoSortTime = 800;
		private bool _autosort = false;
		private Thread _autoSortThread = null;
		/// <summary>
		/// Zero means no resort is pending; otherwise it holds the TickCount of the first change
		/// that needed one.
		/// </summary>
		protected int _needToResort = 0;
		protected string _noItemsMessage = string.Empty;

		public VAdvancedList( )
		{
			FullRowSelect = true;
			GridLines = true;
			MultiSelect = false;
			ShowGroups = false;
			View = View.Details;

			this._listViewColumnSorter = new ListViewColumnSorter( );
			// Double buffering with all painting in WM_PAINT reduces flicker while rows change.
			SetStyle( ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true );

			this.HandleCreated += new EventHandler( VAdvancedList_HandleCreated );
			this.HandleDestroyed += new EventHandler( VAdvancedList_HandleDestroyed );
		}

		private void VAdvancedList_HandleDestroyed( object sender, EventArgs e )
		{
			this._handleCreated = false;
		}

		private void VAdvancedList_HandleCreated( object sender, EventArgs e )
		{
			this._handleCreated = true;
		}

		/// <summary>
		/// Clicking the current sort column flips its direction; clicking another column sorts it
		/// ascending. For example, a second click on column 1 gives descending, then a click on
		/// column 3 gives column 3 ascending.
		/// </summary>
		protected override void OnColumnClick( ColumnClickEventArgs e )
		{
			base.OnColumnClick( e );

			if ( e.Column == this._listViewColumnSorter.SortColumn )
			{
				if ( _listViewColumnSorter.Order == SortOrder.Ascending )
					_listViewColumnSorter.Order = SortOrder.Descending;
				else
					_listViewColumnSorter.Order = SortOrder.Ascending;
			}
			else
			{
				_listViewColumnSorter.SortColumn = e.Column;
				_listViewColumnSorter.Order = SortOrder.Ascending;
			}

			Sort( );
		}

		/// <summary>
		/// The setter only acts when the new value differs from the current one, since _onlyAdd
		/// equals value exactly when ChangeDuplicates != value. It then resyncs the shown rows and,
		/// outside the designer, trims the list.
		/// </summary>
		public bool ChangeDuplicates
		{
			get => !this._onlyAdd;
            set
			{
				if ( this._onlyAdd == value )
				{
					this._onlyAdd = !value;
					this.OnChangeDuplicatesChanged( );

					if (!this.DesignMode )
						ChangeList();
				}
			}
		}

		/// <summary>
		/// Recomputes the removal threshold about 10% above the new limit, e.g. 100 gives (int)(110
		/// * 1.1) = 121. A trim is attempted only when the limit shrinks, and ChangeList only acts
		/// while ChangeDuplicates is on.
		/// </summary>
		public void setMaximumLength( int value )
		{
			bool smaller = _maximumLength > value;

			this._maximumLength = value;	
			this._maximumLengthToRemove = (int)( ( ( _maximumLength ) + 10 ) * 1.1 );
		
			if ( smaller )
				ChangeList( );
		}

		/// <summary>
		/// With _onlyAdd set, every master row that passes the filters and is not shown (compared
		/// by reference) is added to Items. Otherwise shown rows that findDuplicate reports are
		/// removed, then master rows no longer shown are dropped from _internalList. Any exception
		/// ends the pass silently.
		/// </summary>
		protected void OnChangeDuplicatesChanged( )
		{
			try
			{
				if ( _onlyAdd )
				{
					for ( int i = 0; i < this._internalList.Count; i++ )
					{ 
						bool exist = CheckListViewItem( ( ListViewItem )this._internalList[ i ] );

						if ( !exist ) continue;

						bool match = false;
						for ( int j = 0; j < Items.Count; j++ )
						{
							if ( Items[ j ] == this._internalList[ i ] )
							{
								match = true;
								break;
							}
						}

						if ( !match )
							Items.Add( this._internalList[ i ] );
					}
				}
				else
				{
					for ( int i = 0; i < Items.Count; i++ )
					{
						if ( findDuplicate( Items[ i ] ) )
						{
							Items.RemoveAt( i );
							i--;
						}

						if ( i < - 1 )
							break;
					}

					for ( int i = 0; i < this._internalList.Count; i++ )
					{
						bool match = false;
						for ( int j = 0; j < Items.Count; j++ )
						{
							if( this._internalList[ i ] == Items[ j ] )
							{
								match = true;
								break;
							}
						}
						if( !match )
						{
							this._internalList.RemoveAt( i );
							i--;
						}
					}
				}
			}
			catch{ }
		}

		/**
		 * Test if the listviewitem is duplicated
		 */
		public virtual bool findDuplicate( ListViewItem lvi )
		{
			// The base version reports no duplicates, so ChangeDuplicates removes no rows unless a
			// subclass overrides this.
			return false;
		}

		/// <summary>
		/// Trimming happens in batches: nothing is removed until the count exceeds
		/// _maximumLengthToRemove, then the oldest rows go until _maximumLength remain. With the
		/// defaults, 1662 rows drop to 1500 by removing 162, and no trim runs for the next 161
		/// additions.
		/// </summary>
		protected void ChangeList( )
		{
			if ( !this._onlyAdd )
			{
				if ( _internalList.Count > this._maximumLengthToRemove )
				{
					while( this._internalList.Count > this._maximumLength )
					{
						ListViewItem lvi = ( ListViewItem )this._internalList.RemoveFirst();
						this.Items.Remove(lvi);
					}
				}
			}
		}

		/// <summary>
		/// Off the UI thread it waits 100 ms, then posts itself to the UI thread only if the
		/// control is still alive with a handle. On the UI thread it resets the first cell's
		/// background to white.
		/// </summary>
		protected void changeBackground( object o )
		{
			if ( this.InvokeRequired )
			{
				Thread.Sleep( 100 );
				if (!this.IsDisposed && this.IsHandleCreated)
					this.BeginInvoke( new Act<object>( this.changeBackground ), o );
				return;
			}
			( ( ListViewItem )o ).SubItems[ 0 ].BackColor = Color.White;
		}

		/// <summary>
		/// With no filters every row passes.
		/// </summary>
		protected bool CheckListViewItem( ListViewItem lvi )
		{
			if ( _columnFilters.Count == 0 ) return true;

			foreach ( ColumnFilter cf in _columnFilters )
			{
				if ( !cf.Test( lvi ) )
					return false;
			}

			return true;
		}

		/// <summary>
		/// Assigning the sorter makes the ListView sort its items, and clearing it right after
		/// means the comparer is applied only this once. It also clears the pending flag and
		/// restarts the timer that the autosort thread and SortIfNeeded check.
		/// </summary>
		public void Sort( )
		{
			ListViewColumnSorter lvcs = _listViewColumnSorter;
			ListViewItemSorter = lvcs;
			ListViewItemSorter = null;
			this._needToResort = 0;
			this._lastAutoSort = Environment.TickCount;
		}

		/// <summary>
		/// Runs synchronously on the UI thread. The Contains checks make showing an already shown
		/// column, or hiding a hidden one, do nothing.
		/// </summary>
		protected void ChangeColumnVisibility( ColumnHeader column, bool visible )
		{
			if ( this.InvokeRequired )
			{
				this.Invoke( new Act<ColumnHeader, bool>( this.ChangeColumnVisibility ), column, visible );
				return;
			}
			if ( visible )
			{
				if ( !this.Columns.Contains( column ) )
					this.Columns.Add( column );
			}
			else
			{
                if (this.Columns.Contains(column))
					this.Columns.Remove( column );
			}
		}

		/// <summary>
		/// Enabling starts one background polling thread, unless one is already recorded. Disabling
		/// clears the field, which ends that thread's loop. In design mode only the flag is stored.
		/// </summary>
		public  bool AutoSort
		{
			get{ return this._autosort; }
			set
			{
				if ( this._autosort != value )
				{
					this._autosort = value;
					if ( this.DesignMode )
					{
						return;
					}
					if ( this._autosort )
					{
						if ( this._autoSortThread == null )
						{
							this._autoSortThread = new Thread( this.AutoSortMethod );
							_autoSortThread.IsBackground = true;
							_autoSortThread.Priority = ThreadPriority.AboveNormal;
							this._autoSortThread.Name = "ListView auto sort";
							this._autoSortThread.Start();
						}
					}
					else if ( this._autosort == false )
					{
						this._autoSortThread = null;
					}
				}
			}
		}

		/// <summary>
		/// Polls every 100 ms while _autoSortThread is non-null. It sorts on the UI thread only
		/// when a resort is pending, the handle exists and the time check against _lastAutoSort
		/// passes. Exceptions are traced and the loop continues.
		/// </summary>
		private void AutoSortMethod( )
		{
			if ( this.DesignMode )
				return;
			while ( this._autoSortThread != null )
			{
				Thread.Sleep(100);
				try
				{
					if (this._needToResort != 0
						&& ETCU.GE( Environment.TickCount, this._lastAutoSort + this._autoSortTime )
						&& this._handleCreated )
					{
						Invoke( new Act( this.Sort ) );
					}	
				}catch(Exception e)
				{
					Trace.TraceWarning( "Bug Autosort : " + e );
				}
			}
		}

		public bool NeedToResort
		{
			get { return this._needToResort != 0; }
		}

		/// <summary>
		/// Keeps the column sorter installed so the ListView sorts as rows change, unlike Sort,
		/// which applies it once.
		/// </summary>
		public bool UseDefaultSort
		{
			get { return this._listViewColumnSorter == this.ListViewItemSorter; }
			set 
			{
				if ( value )
				{
					this.ListViewItemSorter = this._listViewColumnSorter;
				}
				else
				{
					this.ListViewItemSorter = null;
				}
			}
		}

		/// <summary>
		/// Uses the same pending and time checks as the autosort thread. It can be called from any
		/// thread; off the UI thread it waits for the sort to finish.
		/// </summary>
		public void SortIfNeeded( )
		{
			if (this._needToResort != 0)
			{
				if ( ( ETCU.GE( Environment.TickCount, this._lastAutoSort + this._autoSortTime ) ) )
				{
					if ( this.InvokeRequired )
						this.Invoke( new Act( this.Sort ) );
					else
						Sort( );
				}
			}
		}

		/// <summary>
		/// Off the UI thread the call is queued and returns at once. Each master row is added if it
		/// passes and is hidden, or removed if it fails and is shown. Only additions request a
		/// resort, and only with AutoSort on; an already pending request keeps its earlier
		/// TickCount. SortIfNeeded sorts now if the time check allows, otherwise the autosort
		/// thread does it later.
		/// </summary>
		public void ApplyFilters( )
		{
			if ( this.InvokeRequired )
			{
				this.BeginInvoke( new Act( this.ApplyFilters ) );
				return;
			}

			bool atLeastOneChanged = false;
			foreach ( ListViewItem itemToAdd in this._internalList )
			{
				bool contains = Items.Contains( itemToAdd );
				bool cantadd = CheckListViewItem( itemToAdd );

				if ( cantadd && !contains )
				{
					Items.Add( itemToAdd );
					atLeastOneChanged = true;
				}
				else if ( !cantadd && contains )
				{
					Items.Remove( itemToAdd );
				}
			}
			if ( atLeastOneChanged && this.AutoSort )
			{
				if ( this._needToResort == 0 )
				{
					this._needToResort = Environment.TickCount;
				}
			}
			SortIfNeeded( );
		}

		/// <summary>
		/// Returns false only for a column index at or beyond Columns.Count. If a filter already
		/// exists for that column, column becomes -1 so the filter is updated in place rather than
		/// added twice. A null value removes the filter. The rows are always refiltered afterwards.
		/// </summary>
		public bool setFilter( int column, object value, ComparisonOperator op, bool onTag )
		{
			if ( column >= this.Columns.Count )
			{
				return false;
			}
			//allready existing
			ColumnFilter cf = null;
			foreach ( ColumnFilter c in this._columnFilters )
			{
				if ( c.Header.Index == column )
				{
					column = -1;
					cf = c;
					break;
				}
			}

			if ( value == null )
			{
				if ( cf != null )
				{
					this._columnFilters.Remove( cf );
				}
			}
			else
			{
				if ( cf == null )
				{
					cf = new ColumnFilter( this.Columns[ column ] );
				}
				cf.ChangeFilter( op, value );
				cf.CompareTags = onTag;

				if ( column >= 0 )
				{
					_columnFilters.Add( cf );
				}
			}
			ApplyFilters( );
			return true;
		}

		/// <summary>
		/// Same as the single-value form, but ops[i] pairs with values[i] and a cell passes if any
		/// pair matches.
		/// </summary>
		public bool setFilter( int column, object[] values, ComparisonOperator[] ops, bool onTag )
		{
			if ( column >= this.Columns.Count )
			{
				return false;
			}

			//allready existing
			ColumnFilter cf = null;
			foreach ( ColumnFilter c in this._columnFilters )
			{
				if ( c.Header.Index == column )
				{
					column = -1;
					cf = c;
					break;
				}
			}

			if ( values == null )
			{
				if ( cf != null )
				{
					_columnFilters.Remove( cf );
				}
			}
			else
			{
				if ( cf == null )
				{
					cf = new ColumnFilter( Columns[ column ] );
				}
				cf.ChangeFilter( ops, values );
				cf.CompareTags = onTag;

				if ( column >= 0 )
				{
					_columnFilters.Add( cf );
				}
			}
			ApplyFilters( );
			return true;
		}

		/// <summary>
		/// Builds one line and one &lt;tr&gt; per visible row, in display order. A cell with
		/// non-empty text contributes its Tag if set, else its Text; an empty cell gives an empty
		/// &lt;td&gt; and nothing in the text. For example, cells "a", "" and "c" give "a\t\tc".
		/// Both formats go into a single DataObject so pasting targets can pick either.
		/// </summary>
		public void copyToClipboard( )
		{
			StringBuilder clip  = new StringBuilder( );
			StringBuilder html  = new StringBuilder( "" );
			int i = 0;
			foreach ( ListViewItem lvi in this.Items )
			{
				html.Append( "<tr>" );
				if ( i > 0 )
					clip.AppendLine( );
				for( int j = 0; j < lvi.SubItems.Count; j++ )
				{
					ListViewItem.ListViewSubItem lvsi = lvi.SubItems[ j ];
					if ( j > 0 )
						clip.Append( "\t" );	
					if ( lvsi != null && lvsi.Text != string.Empty )
					{
						if ( lvsi.Tag != null )
						{
							html.Append( "<td>" ).Append( lvsi.Tag ).Append( "</td>" );
							clip.Append ( lvsi.Tag );
						}
						else if ( lvsi.Text != null )
						{
							html.Append( "<td>" ).Append( lvsi.Text ).Append( "</td>" );
							clip.Append( lvsi.Text );
						}
					}
					else
						html.Append( "<td></td>" );
				}
				html.Append( "</tr>" );
				i++;
			}
			html.Append("");
			System.Windows.Forms.Clipboard.Clear();
			DataObject dp = new DataObject( );
			ClipboardHelper.AddHtml(html.ToString(), null, null, dp);
			dp.SetText(clip.ToString(), TextDataFormat.UnicodeText);
			System.Windows.Forms.Clipboard.SetDataObject(dp);
		}

		/// <summary>
		/// Clears the master list as well as the shown rows, so ApplyFilters cannot bring old rows
		/// back.
		/// </summary>
		public void ClearItems()
		{
			this._internalList.Clear( );
			this.Items.Clear();
		}

		/// <summary>
		/// Order matters: TestOne and FillCompareValue treat members before StartsWith as ordered
		/// comparisons and StartsWith and later as text matches.
		/// </summary>
		public enum ComparisonOperator : int
		{
			Equals,
			NotEquals,
			Greater,
			Lighter,
			StartsWith,
			Contains
		}

		/// <summary>
		/// Compares two ListViewItems by one column. Checked rows come first in either direction. A
		/// row missing the column sorts before one that has it when ascending. Tags are compared
		/// when the first is IComparable and the second is non-null; otherwise Text is compared
		/// case-insensitively. It returns 0 if a comparison throws, if no column is set, or if the
		/// order is None.
		/// </summary>
		protected class ListViewColumnSorter : IComparer
		{
			private int ColumnToSort;
			private SortOrder OrderOfSort;
			private CaseInsensitiveComparer ObjectCompare;

			public ListViewColumnSorter()
			{
				ColumnToSort = -1;
				OrderOfSort = SortOrder.None;
				ObjectCompare = new CaseInsensitiveComparer();
			}

			public int Compare(object x, object y)
			{
				int compareResult;
				if ( ColumnToSort >= 0 )
				{
					if ( x is ListViewItem && y is ListViewItem )
					{
						ListViewItem listviewX, listviewY;
						listviewX = (ListViewItem)x;
						listviewY = (ListViewItem)y;

						try
						{
							// Returned before the direction is applied, so descending order does
							// not move checked rows to the end.
							if ( listviewX.Checked != listviewY.Checked )
								return (listviewX.Checked)?-1:1;
							
							if( listviewX.SubItems.Count <= ColumnToSort && listviewY.SubItems.Count <= ColumnToSort )
								compareResult = 0;
							else if ( listviewX.SubItems.Count <= ColumnToSort )
								compareResult = -1;
							else if ( listviewY.SubItems.Count <= ColumnToSort )
								compareResult = 1;

							else if ( ( listviewX.SubItems[ ColumnToSort ].Tag is IComparable && listviewY.SubItems[ ColumnToSort ].Tag != null ) )
							{
								compareResult = ObjectCompare.Compare( listviewX.SubItems[ ColumnToSort ].Tag,
                                                                       listviewY.SubItems[ ColumnToSort ].Tag );
							}
							else
							{
								compareResult = this.ObjectCompare.Compare( listviewX.SubItems[ ColumnToSort ].Text,
								                                       listviewY.SubItems[ ColumnToSort ].Text );
							}

							if ( this.OrderOfSort == SortOrder.Ascending )
								return compareResult;

							else if ( OrderOfSort == SortOrder.Descending )
								return -compareResult;
						}
						catch
						{
							return 0;
						}
					}
				}

				return 0;
			}

			/// <summary>
			/// The default of -1 makes Compare treat all rows as equal.
			/// </summary>
			public int SortColumn
			{
				set
				{
					ColumnToSort = value;
				}
				get
				{
					return ColumnToSort;
				}
			}

			public SortOrder Order
			{
				set
				{
					OrderOfSort = value;
				}
				get
				{
					return OrderOfSort;
				}
			}
		}

		/// <summary>
		/// Holds the values and operators for one column and converts the values into comparables
		/// that match the type of the first cell tested. The converted values are cached until
		/// ChangeFilter or CompareTags resets them.
		/// </summary>
		public class ColumnFilter
		{
			/// <summary>
			/// Culture-aware, case-insensitive comparer used for the ordered operators when the
			/// filter value is a string.
			/// </summary>
			IComparer _stringComparer = new CaseInsensitiveComparer( CultureInfo.CurrentCulture );

			ColumnHeader _columnHeader;
			object[] _values;
			IComparable[] _compareValues;
			/// <summary>
			/// Set when conversion failed, so the string forms are used from then on without
			/// retrying.
			/// </summary>
			bool _cantHaveCompareValue;
			ComparisonOperator[] _directions;
			bool _compareTags = true;

			public ColumnFilter( ColumnHeader header )
			{
				this._columnHeader = header;
			}

			public void ChangeFilter( ComparisonOperator direction, object value )
			{
				_values = new object[] { value };
				_directions = new ComparisonOperator[] { direction };
				_compareValues = null;
				_cantHaveCompareValue = false;
			}

			public void ChangeFilter( ComparisonOperator[] directions, object[] values )
			{
				_values = values;
				_directions = directions;
				_compareValues = null;
				_cantHaveCompareValue = false;
			}

			public ColumnHeader Header
			{
				get{ return _columnHeader; }
			}

			public object[] Values
			{
				get{ return _values; }
			}

			public ComparisonOperator[] Operator
			{
				get{ return _directions; }
			}

			/// <summary>
			/// Changing between Tag and Text changes the type of the cell values, so the cache is
			/// reset.
			/// </summary>
			public bool CompareTags
			{
				get { return _compareTags; }
				set
				{
					_compareTags = value;
					_compareValues = null;
					_cantHaveCompareValue = false;
				}
			}

			/// <summary>
			/// Passes every row when no values are set or when the header is no longer in a list
			/// (Index &lt; 0). Otherwise it tests the Tag or the Text of the filter's column.
			/// </summary>
			public bool Test( ListViewItem lvi )
			{
				if ( _values == null )
					return true;
				int column = _columnHeader.Index;
				if ( column < 0 )
					return true;

				object cmpValue = _compareTags ? lvi.SubItems[ column ].Tag : 
                    lvi.SubItems[ column ].Text;
				return Test( cmpValue );
			}

			/// <summary>
			/// The cache is built from the first non-null cell value. Until then, a null cell fails
			/// because FillCompareValue leaves _compareValues null. A cell passes if any
			/// value/operator pair matches.
			/// </summary>
			public bool Test( object val )
			{
				if( _values == null )
					return true;
				if( this._compareValues == null )
					FillCompareValue( val );
				if ( _compareValues == null || _compareValues.Length == 0 )
					return false;

				bool test = false;
				for ( int i = 0; i < this._compareValues.Length; i++ )
				{
					test |= TestOne( val, this._compareValues[i], _directions[i] );
					if ( test )
						break;
				}

				return test;
			}

			/// <summary>
			/// compare is the filter value compared with the cell value, so Greater means the cell
			/// is greater. For example, filter 10 with cell 15: 10.CompareTo(15) &lt; 0, so Greater
			/// is true and Lighter is false. StartsWith and Contains match val.ToString() ordinally
			/// and ignore case; a null cell fails them.
			/// </summary>
			protected bool TestOne( object val, IComparable compareValue, ComparisonOperator comparison )
			{
				int compare = 0;
				if ( compareValue as string != null )
				{
					if ( (int)comparison < (int)ComparisonOperator.StartsWith )
					{
						compare = this._stringComparer.Compare( compareValue, val );
					}
					else
					{
						if ( val == null )
							return false;

						if ( comparison == ComparisonOperator.StartsWith )
						{
							return val.ToString().StartsWith( ( string )compareValue,
                                                              StringComparison.OrdinalIgnoreCase );
						}

						if ( comparison == ComparisonOperator.Contains )
						{
							return val.ToString( ).IndexOf( ( string )compareValue,
                                                            StringComparison.OrdinalIgnoreCase ) >= 0;
						}
					}
				}
				else
				{
					compare = compareValue.CompareTo( val );
				}

				switch ( comparison )
				{
					case ComparisonOperator.Equals:
						return compare == 0;
					case ComparisonOperator.NotEquals:
						return compare != 0;
					case ComparisonOperator.Greater:
						return compare < 0;
					case ComparisonOperator.Lighter:
						return compare > 0;
					default:
						return false;
				}
			}

			/// <summary>
			/// For each value: text operators use its ToString(); a value of the cell's exact type
			/// is used as is; a related type is used if CompareTo with the cell does not throw; for
			/// a string cell ToString() is used; otherwise an IConvertible is converted to the
			/// cell's type. For example, filter int 5 with a double cell gives 5.0. An exception
			/// stops the loop.
			/// </summary>
			protected bool FillCompareValue( object value )
			{
				if ( _cantHaveCompareValue )
					return false;

				if( value == null )
					return false;

				this._compareValues = new IComparable[ _values.Length ];

				try
				{
					for ( int i = 0; i < this._compareValues.Length; i++ )
					{
						if ( ( int )_directions[ i ] 
                             >= (int)ComparisonOperator.StartsWith )
							( this._compareValues[i] ) = this._values[ i ].ToString();
						if ( this._compareValues[ i ] == null && value is IComparable &&
                             _values[ i ] is IComparable )
						{
							if ( this._values[ i ].GetType() == value.GetType() )
							{
								this._compareValues[ i ] = (IComparable)this._values[ i ];
							}
							else if( this._values[i].GetType().IsAssignableFrom( value.GetType() )
								|| value.GetType().IsAssignableFrom( this._values[i].GetType()))
							{
								try
								{
									((IComparable)this._values[ i ]).CompareTo( value );
									( this._compareValues[i] ) = (IComparable)this._values[ i ];
								}catch{}
							}
						}

						if ( this._compareValues[ i ] == null )
						{
							if ( value is string )
							{
								( this._compareValues[ i ] ) = this._values[ i ].ToString();
							}
							else if ( _values[ i ] is IConvertible )
							{
								this._compareValues[i] = (IComparable)((IConvertible)this._values[i]).ToType( value.GetType(), 
                                          CultureInfo.CurrentCulture.NumberFormat );
							}
						}
					}
				}catch{}

				// Success is judged by the last entry. If it is null, or there are no entries,
				// every value falls back to its string form and no further conversion is tried.
				if ( this._compareValues.Length == 0 
                     || this._compareValues[ this._compareValues.Length - 1 ] == null )
				{
					_cantHaveCompareValue = true;
					for ( int i = 0; i < this._compareValues.Length; i++ )
						this._compareValues[ i ] = this._values[ i ].ToString();
					return false;
				}
				return true;
			}
		}

		/// <summary>
		/// When true, subitem clicks are reported on double-click; otherwise on mouse up.
		/// </summary>
		public bool DoubleClickActivation
		{
			get{ return this._doubleClickActivation; }
			set{ this._doubleClickActivation = value; }
		}



		/// <summary>
		/// Overloads differ only in how wparam and lparam are marshaled; the int[] forms carry the
		/// column order array.
		/// </summary>
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern int SendMessage( IntPtr handle, int messg, int wparam, int lparam );

		[DllImport("user32.dll")]
		private static extern int SendMessage( IntPtr handle, int messg, IntPtr wparam, IntPtr lparam);

		[DllImport( "user32.dll", CharSet = CharSet.Ansi )]
		private static extern int SendMessage( IntPtr handle, int messg, int wparam, ref int[] lparam);

		[DllImport( "user32.dll", CharSet = CharSet.Ansi )]
		private static extern int SendMessage( IntPtr handle, int messg, int wparam, int[] lparam);

		public enum WM : int
		{
			WM_HSCROLL = 0x0114,
			WM_VSCROLL = 0x0115,
			WM_SIZE = 0x0005,
			WM_NOTIFY = 0x004e,
		}

		/// <summary>
		/// List-view messages are offsets from LVM_FIRST.
		/// </summary>
		public enum LVM : int
		{
			LVM_FIRST = 0x1000,
			LVM_SETEXTENDEDLISTVIEWSTYLE = LVM_FIRST + 54,		// LVM_FIRST + 54,
			LVM_GETEXTENDEDLISTVIEWSTYLE = LVM_FIRST + 55,
			LVM_SETCOLUMNORDERARRAY = LVM_FIRST + 58,
			LVM_GETCOLUMNORDERARRAY = LVM_FIRST + 59,
		}

		/// <summary>
		/// Header notification codes that WndProc reads from NMHDR.code to end an edit when columns
		/// are resized or dragged.
		/// </summary>
		public enum HDN : int
		{
			HDN_FIRST = -300,

			HDN_BEGINDRAG = -310,

			HDN_ITEMCHANGINGA = -300,
			HDN_ITEMCHANGINGW = -320,
		}

		/// <summary>
		/// Layout of the header at the start of every WM_NOTIFY lparam; only code is read.
		/// </summary>
		[StructLayout( LayoutKind.Sequential )] 
		private struct NMHDR 
		{  
			public IntPtr hwndFrom; 
			public int idFrom;
			public int code; 
		}

		public delegate void SubItemEventHandler( object sender, SubItemEventArgs e );
		public delegate void SubItemEndEditingEventHandler( object sender, SubItemEndEditingEventArgs e );

		public enum LVS_EX : int
		{
			LVS_EX_GRIDLINES        =0x00000001,
			LVS_EX_SUBITEMIMAGES    =0x00000002,
			LVS_EX_CHECKBOXES       =0x00000004,
			LVS_EX_TRACKSELECT      =0x00000008,
			LVS_EX_HEADERDRAGDROP   =0x00000010,
			LVS_EX_FULLROWSELECT    =0x00000020,  
			LVS_EX_ONECLICKACTIVATE =0x00000040,
			LVS_EX_TWOCLICKACTIVATE =0x00000080,
			LVS_EX_FLATSB           =0x00000100,
			LVS_EX_REGIONAL         =0x00000200,
			LVS_EX_INFOTIP          =0x00000400,
			LVS_EX_UNDERLINEHOT     =0x00000800,
			LVS_EX_UNDERLINECOLD    =0x00001000,
			LVS_EX_MULTIWORKAREAS   =0x00002000,
			LVS_EX_LABELTIP         =0x00004000,
			LVS_EX_BORDERSELECT     =0x00008000,
			LVS_EX_DOUBLEBUFFER     =0x00010000,
			LVS_EX_HIDELABELS       =0x00020000,
			LVS_EX_SINGLEROW        =0x00040000,
			LVS_EX_SNAPTOGRID       =0x00080000,
			LVS_EX_SIMPLESELECT     =0x00100000

		}		


		/// <summary>
		/// The last extended style set sent to the native control.
		/// </summary>
		private LVS_EX styles;

		bool _doubleClickActivation = false;
		bool _noItemsInvalidate = false;

		/// <summary>
		/// Reads, ORs in and writes back the style, so extended styles already set on the native
		/// list are kept. It needs a handle: Handle creates one if missing.
		/// </summary>
		public void SetExStyles( )
		{
			this.styles = ( LVS_EX )SendMessage( this.Handle, ( int )LVM.LVM_GETEXTENDEDLISTVIEWSTYLE, 0, 0 );
			this.styles |= LVS_EX.LVS_EX_DOUBLEBUFFER | LVS_EX.LVS_EX_BORDERSELECT;
			SendMessage( this.Handle , ( int )LVM.LVM_SETEXTENDEDLISTVIEWSTYLE , 0, ( int )this.styles );
		}

		public void SetExStyles(LVS_EX exStyle)
		{
			this.styles = (LVS_EX)SendMessage(this.Handle, (int)LVM.LVM_GETEXTENDEDLISTVIEWSTYLE, 0, 0);
			this.styles |= exStyle;
			SendMessage(this.Handle, (int)LVM.LVM_SETEXTENDEDLISTVIEWSTYLE, 0, (int)this.styles);
		}

		/// <summary>
		/// Extended styles belong to the native window, so they are set again each time a handle is
		/// created.
		/// </summary>
		protected override void OnHandleCreated( EventArgs e )
		{
			base.OnHandleCreated( e );
			this.SetExStyles( );
		}

		/// <summary>
		/// Scrolling, resizing and header item changes or drags cancel any edit before the base
		/// handles them, so the editor is not left over a cell that has moved. After the base
		/// erases the background, an empty list draws _noItemsMessage and records that it did. Once
		/// rows exist, the next erase invalidates the control to clear the message.
		/// </summary>
		protected override void WndProc( ref Message m )
		{
			switch ( m.Msg )
			{
				case (int)WM.WM_HSCROLL:
				case (int)WM.WM_VSCROLL:
				case (int)WM.WM_SIZE:
					EndEditing( false );
					break;
				case (int)WM.WM_NOTIFY:
				{
					NMHDR n = (NMHDR)Marshal.PtrToStructure( m.LParam, typeof( NMHDR ) );
					if( n.code == (int)HDN.HDN_ITEMCHANGINGA ||
						n.code == (int)HDN.HDN_ITEMCHANGINGW ||
						n.code == (int)HDN.HDN_BEGINDRAG )
						EndEditing( false );
					break;
				}

			}

			
			base.WndProc( ref m );

			if ( m.Msg == 0x14 /*WM_ERASEBKGND*/  )
			{
				if ( Items.Count == 0 )
				{
					this._noItemsInvalidate = true;
					using ( Graphics g = CreateGraphics( ) )
					{
						// Centers the text horizontally: width 300 and a text width of 100 give x
						// = 100; the y position is fixed at 30.
						int x = ( this.Width - g.MeasureString( this._noItemsMessage, this.Font ).ToSize( ).Width ) / 2;
						g.DrawString( this._noItemsMessage, this.Font, SystemBrushes.ControlText, x, 30 ); 
					}
				}
				else if ( this._noItemsInvalidate == true )
				{
					Invalidate( );
					this._noItemsInvalidate = false;
				}
			}

			if ( m.Msg == 0x101F )
			{
				Invalidate( );
			}
		}

		protected override void OnMouseUp( MouseEventArgs e )
		{
			base.OnMouseUp( e );
			if ( !this.DoubleClickActivation )
				this.testClick( new Point( e.X, e.Y ) );
		}

		/// <summary>
		/// EventArgs carries no coordinates, so the cursor position is converted to client
		/// coordinates.
		/// </summary>
		protected override void OnDoubleClick( EventArgs e )
		{
			base.OnDoubleClick( e );
			if ( !this.DoubleClickActivation )
				return;
			Point pt = this.PointToClient( Cursor.Position );
			this.testClick( pt );
		}

		private void testClick( Point pt )
		{
			ListViewItem item;
			int subItem = this.GetSubItemAt( pt.X, pt.Y, out item );
			if ( subItem >= 0 )
			{
				this.OnSubItemClicked( new SubItemEventArgs( item, subItem ) );
			}
		}

		/// <summary>
		/// While the empty-list message is shown, repainting re-centers it for the new width.
		/// </summary>
		protected override void OnResize( EventArgs e )
		{
			base.OnResize( e );

			if ( this._noItemsInvalidate )
				this.Invalidate( );
		}

		/// <summary>
		/// order[k] is the Columns index shown at display position k, e.g. {2, 0, 1} when column 2
		/// has been dragged to the front.
		/// </summary>
		private int[] getColumnOrder()
		{
			int[] order = new int[Columns.Count];
			// Display order differs from Columns order once headers are dragged. Where the list
			// does not answer the message (Mono), the order is read from the columns themselves.
			int r = SendMessage( this.Handle, (int)LVM.LVM_GETCOLUMNORDERARRAY, order.Length, order );
			if ( r <= 0 )
				foreach ( ColumnHeader c in Columns )
					order[c.DisplayIndex] = c.Index;
			return order;
		}

		private void SetColumnOrder(int[] order)
		{
			SendMessage( this.Handle, ( int )LVM.LVM_SETCOLUMNORDERARRAY, order.Length, ref order );
		}

		/// <summary>
		/// Walks the columns in display order from the row's left edge, which moves with horizontal
		/// scrolling, adding widths until x falls inside one. With widths 50, 80, 60, left 0 and x
		/// = 100, x is not below 50 but is below 130, so it returns 1. Returns -1 when there is no
		/// row at the point or x is past the last column.
		/// </summary>
		public int GetSubItemAt( int x, int y, out ListViewItem item )
		{
			ListViewItem xItem = this.GetItemAt( x, y );
			item = xItem;
			if ( item == null ) return - 1;

			int[] order = this.getColumnOrder();
			if ( order == null )
				return -1;

			Rectangle bounds = item.GetBounds( ItemBoundsPortion.Entire );
			int left = bounds.Left;
			for ( int i = 0; i < order.Length; i++ )
			{
				ColumnHeader ch = Columns[order[i]];
				if ( x < left + ch.Width )
				{
					return ch.Index;
				}
				left += ch.Width;
			}
			return -1;
		}

		/// <summary>
		/// Left is the row's left edge plus the widths of the columns displayed before SubItem. The
		/// width and height are that column's width and the row's height.
		/// </summary>
		public Rectangle GetSubItemBounds( ListViewItem Item, int SubItem )
		{
			int[] order = this.getColumnOrder();
			if ( SubItem >= order.Length )
				throw new IndexOutOfRangeException( "SubItem " + 
				                                   SubItem + " out of range" );

			if ( Item == null )
				throw new ArgumentNullException( "Item" );

			Rectangle subItemRect = Rectangle.Empty;

			Rectangle bounds = Item.GetBounds( ItemBoundsPortion.Entire );
			int Left = bounds.Left;

			int i = 0;
			ColumnHeader ch;
			for ( ; i < order.Length; i++ )
			{
				ch = this.Columns[order[i]];
				if ( ch.Index == SubItem )
					break;
				Left += ch.Width;
			}

			return new Rectangle( Left, bounds.Top, this.Columns[order[i]].Width, bounds.Height );
		}

		protected void OnSubItemBeginEditing( SubItemEventArgs e )
		{
			if ( this.SubItemBeginEditing != null )
				this.SubItemBeginEditing( this, e );
		}

		protected void OnSubItemEndEditing( SubItemEndEditingEventArgs e )
		{
			if ( this.SubItemEndEditing != null )
				this.SubItemEndEditing( this, e );
		}

		protected void OnSubItemClicked( SubItemEventArgs e )
		{
			if ( this.SubItemClicked != null )
				this.SubItemClicked( this, e );
		}

		public event SubItemEventHandler SubItemClicked;

		public event SubItemEventHandler SubItemBeginEditing;

		public event SubItemEndEditingEventHandler SubItemEndEditing;

		/// <summary>
		/// Raises SubItemBeginEditing first. The cell bounds are clipped to the visible width (X
		/// -20 with width 100 becomes X 0 with width 80). They are then moved from list coordinates
		/// into the editor parent's coordinates, using the list's position and the screen offset
		/// between the two parents; both the list and c need a parent.
		/// </summary>
		public void StartEditing( Control c, ListViewItem Item, int SubItem )
		{
			OnSubItemBeginEditing( new SubItemEventArgs( Item, SubItem ) );

			Rectangle r = this.GetSubItemBounds( Item, SubItem );
			if ( r.X < 0 )
			{
				r.Width += r.X;
				r.X = 0;
			}
			if ( r.X + r.Width > this.Width )
				r.Width = this.Width - r.Left;
			r.Offset( this.Left, this.Top );

			// Subtract the scrolled position from the original client rectangle
			Point sc = new Point( 0, 0 );
			Point p = Parent.PointToScreen( sc );
			Point p2 = c.Parent.PointToScreen( sc );

			r.Offset( p.X - p2.X, p.Y - p2.Y );

			c.Bounds = r;
			c.Text = Item.SubItems[ SubItem ].Text;
			c.Visible = true;
			c.BringToFront( );
			c.Focus( );                        

			// EndEditing uses this state; it stays set until the edit ends.
			_editingControl = c;
			_editingControl.Leave += new EventHandler( _editingControl_Leave );
			_editingControl.KeyPress += new KeyPressEventHandler( _editingControl_KeyPress );
			_editItem = Item;
			_editSubItem = SubItem;
		}

		private void _editingControl_Leave( object sender, EventArgs e )
		{
			EndEditing( true );
		}

		/// <summary>
		/// Escape cancels and keeps the original text; Enter accepts the editor's text.
		/// </summary>
		private void _editingControl_KeyPress( object sender, KeyPressEventArgs e )
		{
			switch ( (int)e.KeyChar )
			{
				case (int)Keys.Escape:
					EndEditing( false );
					break;
				case (int)Keys.Enter:
					EndEditing( true );
					break;
			}
		}

		Control _editingControl = null;
		ListViewItem _editItem = null;
		int _editSubItem;

		/// <summary>
		/// Does nothing when no edit is active, so calls from WndProc after an edit has ended do no
		/// harm. Handlers get the editor text when accepting or the current cell text when
		/// cancelling, and whatever DisplayText holds afterwards is written to the cell. The
		/// handlers are detached before the editor is hidden, so hiding it cannot re-enter through
		/// Leave.
		/// </summary>
		public void EndEditing( bool AcceptChanges )
		{
			if ( _editingControl == null )
				return;

			SubItemEndEditingEventArgs ee = new SubItemEndEditingEventArgs( 
				_editItem, _editSubItem, 
				AcceptChanges ? _editingControl.Text : _editItem.SubItems[ _editSubItem ].Text, 
				!AcceptChanges );
			
			this.OnSubItemEndEditing( ee );

			string s = ee.DisplayText;
			ListViewItem.ListViewSubItem si = _editItem.SubItems[ _editSubItem ]; 

			si.Text = s;

			_editingControl.Leave -= new EventHandler( _editingControl_Leave );
			_editingControl.KeyPress -= new KeyPressEventHandler( _editingControl_KeyPress );
			_editingControl.Visible = false;
			_editingControl = null;
			_editItem = null;
			_editSubItem = -1;
		}


		#region EventClasses
		public class SubItemEventArgs : EventArgs
		{
			private ListViewItem _item;
			private int _subItemIndex = -1;

			public SubItemEventArgs( ListViewItem item, int subItem )
			{
				this._subItemIndex = subItem;
				this._item = item;
			}

			public int SubItem
			{
				get{ return this._subItemIndex; }
			}

			public ListViewItem Item
			{
				get{ return this._item; }
			}
		}

		/// <summary>
		/// Handlers can set DisplayText to change what EndEditing writes back; Cancel is true when
		/// the edit was cancelled.
		/// </summary>
		public class SubItemEndEditingEventArgs : SubItemEventArgs
		{
			private string _text = string.Empty;
			private bool _cancel = true;

			public SubItemEndEditingEventArgs(ListViewItem item,int subItem, string display, bool cancel)
				:base( item, subItem )
			{
				this._text = display;
				this._cancel = cancel;
			}

			public string DisplayText
			{
				get{ return this._text;}
				set{ this._text = value;}
			}

			public bool Cancel
			{
				get{ return this._cancel;}
				set{ this._cancel = value; }
			}
		}
		#endregion

	}
}
