/*
 * Edits one contact item and adds type-ahead to the country combo. The view model can come from a
 * MEF import or from a binding on the attached ViewModel property, whose callback forwards it to
 * the same setter, so both paths set DataContext. Key presses build a lowercase prefix in the view
 * model and select the first country that sorts after it.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.ViewModel;
using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.Contacts
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public partial class ContactEditItemViewBasic
    {
        #region reflectors
        ContactEditItemViewModel mViewModel;
        #endregion reflectors

        #region Dependency Properties
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.RegisterAttached("ViewModel", typeof(ContactEditItemViewModel), typeof(ContactEditItemViewBasic),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnViewModelChanged));
        #endregion Dependency Properties

        #region Initialization
        public ContactEditItemViewBasic()
        {
            InitializeComponent();
        }
        #endregion Initialization

        #region accessors
        [Import]
        public ContactEditItemViewModel ViewModel
        {
            set
            {
                DataContext = value;
                mViewModel = value;
            }
        }
        #endregion accessors

        #region DP Callback
        /// <summary>
        /// Null or foreign values are ignored, so clearing the binding keeps the previous view
        /// model.
        /// </summary>
        static void OnViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d == null || !(d is ContactEditItemViewBasic))
                return;
            if (e.NewValue == null || !(e.NewValue is ContactEditItemViewModel))
                return;
            (d as ContactEditItemViewBasic).ViewModel = (e.NewValue as ContactEditItemViewModel);
        }
        #endregion DP Callback


        #region Impl
        private void cmbCountry_KeyDown(object sender, KeyEventArgs e)
        {
            if (!mViewModel.CountryListVisible)
                return;
            if (e.Key == Key.Return)
            {
                mViewModel.CountryListVisible = false;
                return;
            }

            // The names of Key.A through Key.Z are single letters, so ToString followed by
            // lowercasing appends, for example, "b".
            bool IsLetter = e.Key >= Key.A && e.Key <= Key.Z;
            bool IsDelete = e.Key == Key.Back || e.Key == Key.Delete;

            if (IsLetter)
                mViewModel.CountryAcc += e.Key.ToString().ToLowerInvariant();
            if (IsDelete && mViewModel.CountryAcc.Length > 0)
                mViewModel.CountryAcc = mViewModel.CountryAcc.Substring(0, mViewModel.CountryAcc.Length - 1);

            int Start = mViewModel.Countries.Count - 1;
            int result = Start;

            // Walking down from the second-last index, result ends at the lowest index whose name
            // sorts after the prefix, or at the last country if none does. With austria, belgium,
            // chile and the prefix "b", belgium wins, because "b" sorts before "belgium".
            for (int i = Start - 1; i >= 0; i--)
            {
                string sNew = mViewModel.Countries[i].Name.ToLowerInvariant();
                string sOld = mViewModel.CountryAcc;

                if (String.Compare(sNew, sOld) > 0)
                    result = i;
            }

            // Countries and cmbCountry.Items must share the same order and hold at least one
            // entry.
            cmbCountry.SelectedItem = cmbCountry.Items[result];
        }
        #endregion Impl
    }
}
