/*
 * WPF user control exported through MEF with a non-shared creation policy, so every import
 * receives a new instance.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel.Composition;

namespace GarsaRo.Infrastructure
{
	[PartCreationPolicy(CreationPolicy.NonShared)]
	[Export]
	public partial class CountryViewBasic : UserControl
	{
		public CountryViewBasic()
		{
			InitializeComponent();
		}
	}
}
