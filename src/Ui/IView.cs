/*
 * Contract with a single member, Close, which takes a bool result.
 */
namespace MELNORIX.Ui
{
    public interface IView
    {
        void Close(bool result);
    }
}
