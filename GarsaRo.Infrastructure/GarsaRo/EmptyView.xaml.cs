/*
 * WPF user control exported under the view name "EmptyView" with a shared creation policy, so the
 * container hands out one instance to all importers.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel.Composition;
using GarsaRo.Infrastructure;

namespace GarsaRo
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[ViewExport("EmptyView")]
	public partial class EmptyView : UserControl
	{
		public EmptyView()
		{
			InitializeComponent();
		}
	}
}
