/*
 * Builds the detail tab of the storno task screen. The layout is inflated through MvvmCross so its
 * bindings attach to this fragment's view model, and tapping the approval image opens the NFC
 * value picker. The picker is launched on the parent tab activity for the view model's item under
 * the "Approval" key.
 */
using Android.App;
using MvvmCross.Droid.FullFragging.Fragments;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Runtime;
using Plugin.FilePicker.Abstractions;
using Lantano.Maintenance.Droid.Utils;
using Lantano.Maintenance.Droid.ValuePickers;
using Plugin.FilePicker;
using Lantano.Maintenance.Core.Models;

namespace Lantano.Maintenance.Droid.Views
{
	[Register("lantano.maintenance.droid.views.StornoTaskDetailDetailView")]
 	public class StornoTaskDetailDetailView : BaseTabFragment
	{
		/// <summary>
		/// Casts the untyped base view model, so assigning any other view model type makes this
		/// getter throw InvalidCastException.
		/// </summary>
		public new Lantano.Maintenance.Core.ViewModels.StornoTaskDetailDetailViewModel ViewModel
		{
			get { return (Lantano.Maintenance.Core.ViewModels.StornoTaskDetailDetailViewModel)base.ViewModel; }
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView(inflater, container, savedInstanceState);
			// The result of the base call is not used; the returned view comes from BindingInflate
			// with no parent, and the fragment host attaches it to the container.
			var view = this.BindingInflate(Resource.Layout.StornoTaskDetailDetailView, null);

			var imgApproval = view.FindViewById<ImageView>(Resource.Id.imgApproval);
			imgApproval.Click += (sender, args) =>
			{
				// Uses ParentTabActivity rather than the fragment as the launch context; the
				// picked value goes onto ViewModel.Item.
				NfcValuePickerPage.PickValue(ParentTabActivity, new ValuePickerParams(ViewModel.Item, "Approval")
				{
					CaptionPart = "Schválení"
				});
			};

			return view;
		}
	}
}
