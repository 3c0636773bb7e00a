namespace com.zalrenex.welrilio.view.Forms
{
	/// <summary>
	/// Browser window on one address (the browser's own pages of the debug menu), titled by it.
	/// </summary>
	public class VWeb : WebView
	{
		public VWeb(string url) : base(url)
		{
			Name = "VWeb";
			Text = url ?? string.Empty;
		}
	}
}
