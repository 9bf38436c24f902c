/*
 * MvvmCross one-way target binding that applies a bound value to a TextView's text color.
 * SetValueImpl casts both the target and the value directly, so the source must supply an
 * Android.Graphics.Color, matching TargetType.
 */
using Android.Graphics;
using Android.Widget;
using MvvmCross.Binding;
using MvvmCross.Binding.Droid.Target;
using System;

namespace Lantano.Maintenance.Droid
{
    internal class TextViewTextColorTargetBinding : MvxAndroidTargetBinding
    {
        public TextViewTextColorTargetBinding(TextView target)
            : base(target)
        { }

        protected override void SetValueImpl(object target, object toSet)
        {
            var view = (TextView)target;
            var color = (Color)toSet;
            view.SetTextColor(color);
        }

        public override Type TargetType
            => typeof(Color);

        public override MvxBindingMode DefaultMode
            => MvxBindingMode.OneWay;
    }
}
