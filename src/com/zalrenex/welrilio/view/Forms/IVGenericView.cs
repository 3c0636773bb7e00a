/*
 * View whose only declared member accepts an ICGenericPageController.
 */
namespace com.zalrenex.welrilio.view.Forms
{
    public interface IVGenericView
    {
        void setController(ICGenericPageController controller);
    }
}
