/*
 * Contact listener: a form, plus the event text of each added or deleted contact.
 */
using System.Windows.Forms;

namespace RennoZa.App.Interfaces
{
    public interface IViewContact
    {
        Control TheContactForm { get; }
        void ContactChangedAdd(string newContactEventData);
        void ContactChangedDel(string newContactEventData);
    }
}
