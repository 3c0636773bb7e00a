using System.Collections.Generic;

namespace com.zalrenex
{
	/// <summary>
	/// A simple name to value dictionary; reading a missing name gives null.
	/// </summary>
	public interface ISimpleDic
	{
		object this[string name] { get; set; }
		object get(string name);
		void set(string name, object val);
		void del(string name);
		bool has(string name);
		IEnumerable<string> keys();
		int count();
		void copyTo(ISimpleDic dic);
		void copyTo(ISimpleDic dic, string prefix);
		ISimpleDic duplicate();
	}
}
