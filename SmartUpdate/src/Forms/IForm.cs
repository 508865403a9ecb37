/*
 * Abstracts a form's show, modal-show and close calls behind an interface.
 */
using System.Windows.Forms;

namespace SmartOrders.SmartUpdate.Forms
{
    public interface IForm
    {
        void Close();
        void Show(IWin32Window owner);
        DialogResult ShowDialog();
        DialogResult ShowDialog(IWin32Window owner);
    }
}
