/*
 * Gives a list item its own fresh MvvmCross binding context so item views can hold bindings.
 */
using MvvmCross.Binding.BindingContext;

namespace Lantano.Maintenance.Droid
{
    internal class ItemBindingContextOwner : IMvxBindingContextOwner
    {
        public ItemBindingContextOwner()
        {
            BindingContext = new MvxBindingContext();
        }

        public IMvxBindingContext BindingContext { get; set; }
    }
}
