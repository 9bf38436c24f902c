// Replacement of MvvmCross 5's main-thread dispatch (MvvmCross.Platform.Core): property changes go to the UI thread.
using System;
using System.Threading;

namespace MvvmCross.Platform.Core
{
    public static class MvxMainThread
    {
        /// <summary>The UI thread's context, set by the platform at start. Null: actions run where they are raised.</summary>
        public static SynchronizationContext UiContext { get; set; }

        public static void Run(Action action)
        {
            var ui = UiContext;
            if (ui == null || SynchronizationContext.Current == ui)
                action();
            else
                ui.Post(_ => action(), null);
        }
    }
}
