/*
 * An activity hosting two tabs for starting a task: a detail tab and an attachments tab, each
 * bound to its own sub view model. On every view model property change it rebuilds the window
 * title, adding a suffix when the item is a coaction. Its other lifecycle overrides only call the
 * base class.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;
using Lantano.Maintenance.Core;
using Lantano.Maintenance.Core.Entities;
using Lantano.Maintenance.Core.ViewModels;
using System.ComponentModel;
using ZXing.Mobile;
using Color = Android.Graphics.Color;

namespace Lantano.Maintenance.Droid.Views
{
    [Activity]
    public class StartTaskDetailView : BaseTabsFragmentView<StartTaskDetailViewModel>
    {
        public StartTaskDetailView() : base(Resource.Layout.start_task_detail_view)
        {
        }

        /// <summary>
        /// The tags "detail" and "dms" identify the tabs. Each fragment gets its own view model
        /// from this activity's view model.
        /// </summary>
        protected override void AddTabs(Bundle args)
        {
            AddTab<StartTaskDetailDetailView>(
                "detail",
                Resources.GetString(Resource.String.tabTemplateDetail),
                args,
                ViewModel.DetailViewModel);

            AddTab<StartTaskDetailDmsView>(
                "dms",
                Resources.GetString(Resource.String.tabTemplateDms),
                args,
                ViewModel.DmsViewModel);
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        protected override void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.ViewModelPropertyChanged(sender , e);
            // Example: with Item null or AsCoaction false, the title is only the template text.
            // With AsCoaction true, the coaction suffix text is appended to it.
            Title = Resources.GetString(Resource.String.titleTemplateStartTaskDetail) + (ViewModel.Item != null && ViewModel.Item.AsCoaction ? Resources.GetString(Resource.String.StartCoationFlagSuffixText) : string.Empty);
        }
    }
}
