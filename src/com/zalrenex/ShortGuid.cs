using System;

namespace com.zalrenex
{
	/// <summary>
	/// A Guid written as 22 URL-safe base64 characters.
	/// </summary>
	public class ShortGuid
	{
		private readonly string _value;

		public ShortGuid(Guid guid)
		{
			_value = Convert.ToBase64String(guid.ToByteArray()).Replace('/', '_').Replace('+', '-').Substring(0, 22);
		}

		public string Value
		{
			get { return _value; }
		}

		public static ShortGuid NewGuid()
		{
			return new ShortGuid(Guid.NewGuid());
		}
	}
}
