/*
 * Template unit information extended with an integer line field.
 */
namespace com.zalrenex.wijilib.config
{
	public class TemplateFileUnitInfoWithLine : TemplateFileUnitInfo
	{
		public int _line;
	}
}
