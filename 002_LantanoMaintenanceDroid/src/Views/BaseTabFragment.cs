using MvvmCross.Droid.FullFragging.Fragments;

namespace Lantano.Maintenance.Droid.Views
{
    /// <summary>
    /// Base of the tab fragments; its ViewModel is the one AddTab gave the tab.
    /// </summary>
    public class BaseTabFragment : MvxFragment
    {
        /// <summary>
        /// The tabbed activity hosting the fragment; null once the fragment is detached.
        /// </summary>
        internal BaseTabsFragmentView ParentTabActivity => Activity as BaseTabsFragmentView;
    }
}
