/*
 * User control exported through MEF, with a new instance created for each import; its constructor
 * only loads its markup through InitializeComponent.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.Contacts
{
    //!	\unit ContactsModule
    //!
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class ContactListViewBasic : UserControl
    {
        private ContactListViewModel mViewModel;
        private WindowsModel mWindModel;

        public ContactListViewBasic()
        {
            InitializeComponent();
        }
    }
}
