namespace NJFLib.Controls
{
	/// <summary>
	/// The visual style.
	/// </summary>
	public enum VisualStyles
	{
		/// <include file="..\xmldoc\Mozilla.xml" path="/divs/Mozilla/div" />
		Mozilla = 0,
		/// <include file="..\xmldoc\XP.xml" path="/divs/XP/div" />
		XP = 1,
		/// <include file="..\xmldoc\Win9x.xml" path="/divs/Win9x/div" />
		Win9x = 2,
		/// <include file="..\xmldoc\Double.xml" path="/divs/Double/div" />
		DoubleDots = 3,
        /// <include file="..\xmldoc\Lines.xml" path="/divs/Lines/div" />
		Lines = 4
	}

	/// <summary>
	/// The state of the splitter.
	/// </summary>
	public enum SplitterState
	{
		/// <summary>A normal state.</summary>
		Collapsed = 0,
		/// <summary>In animation</summary>
		Expanding = 1,
		/// <summary>Completely expanded.</summary>
		Expanded = 2,
		/// <summary>In animation.</summary>
		Collapsing = 3
	}
}
