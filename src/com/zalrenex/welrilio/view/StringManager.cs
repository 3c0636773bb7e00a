/*
 * Reads localized strings from TranslationManager.Default through static members, optionally for
 * one culture set through Culture instead of the caller's.
 */
namespace com.zalrenex.welrilio.view
{
	#region

	using System;
	using System.Globalization;
	using System.Resources;
	using System.Runtime.CompilerServices;
	using System.Windows.Forms;

	#endregion

	/// <summary>
	/// Looks up localized strings through the translation manager.
	/// </summary>
	public class StringManager
	{
		/// <summary>
		/// This is shared by every caller; null means no culture override.
		/// </summary>
		private static System.Globalization.CultureInfo resourceCulture;

		/// <summary>
		/// The constructor is private because only static members are used.
		/// </summary>
		private StringManager()
		{ }

		/// <summary>
		/// Overrides the current thread's CurrentUICulture property for all
		/// resource lookups using this class.
		/// </summary>
		public static System.Globalization.CultureInfo Culture
		{
			get { return StringManager.resourceCulture; }
			set { StringManager.resourceCulture = value; }
		}

		/// <summary>
		/// Looks up the localized string with the given name, or null when it cannot be read.
		/// </summary>
		public static String getTranslation(String name)
		{
			try
			{
				// With no culture set, the one-argument lookup leaves the choice of culture to the
				// translation manager.
				if (resourceCulture != null)
				{
					return TranslationManager.Default.GetString(name, resourceCulture);
				}
				else
				{
					return TranslationManager.Default.GetString(name);
				}
			}
			catch { }
			return null;
		}
	}
}
