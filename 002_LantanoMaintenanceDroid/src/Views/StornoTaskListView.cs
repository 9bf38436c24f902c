/*
 * Shows the list of storno tasks. The layout is set only after the view model is assigned, so the
 * layout's bindings have a data context.
 */
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.Views;
using MvvmCross.Platform;
using MvvmCross.Platform.Converters;
using Lantano.Maintenance.Core.Models;
using Lantano.Maintenance.Core.ViewModels;
using Lantano.Maintenance.Droid.Utils;

namespace Lantano.Maintenance.Droid.Views
{
	[Activity(Label = "Storno")]
	public class StornoTaskListView : BaseView<StornoTaskListViewModel>
	{
		protected override void OnViewModelSet()
		{
			base.OnViewModelSet();
			// Must follow base.OnViewModelSet so the view model is in place before the bound
			// layout is inflated.
			this.SetContentView(Resource.Layout.StornoTaskListView);
		}
	}
}
