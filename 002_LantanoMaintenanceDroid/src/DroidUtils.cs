/*
 * Static UI helpers for the Android app: a one-at-a-time OK dialog, showing and hiding the soft
 * keyboard, enabling buttons and image views with themed or grayed icons, and opening or uploading
 * DMS documents. The download and upload helpers both refuse to start while WorkInfo reports work
 * in progress, and they report errors through OpenDialog or toasts. Both read CurrentActivity,
 * which must hold a live activity before they run. The dialogShowed flag is static, so the dialog
 * guard is shared by every caller in the process.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.Content;
using Android.Support.V4.Content.Res;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Webkit;
using Android.Widget;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Lantano.Maintenance.Core;
using Lantano.Maintenance.Core.Entities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Color = Android.Graphics.Color;

namespace Lantano.Maintenance.Droid
{
    internal class DroidUtils
    {
        /// <summary>
        /// True from the moment OpenDialog shows its dialog until that dialog's DismissEvent fires.
        /// While it is true, further OpenDialog calls are dropped.
        /// </summary>
        static private bool dialogShowed = false;

        internal const int RequestWriteExternalStorage = 1977;

        internal static bool IsMainViewOpened { get; set; } = false;

        /// <summary>
        /// Used by the download, upload and error helpers for resources, system services and
        /// starting activities. It is not checked for null here, so it has to be set before those
        /// helpers are called.
        /// </summary>
        internal static Activity CurrentActivity { get; set; }

        /// <summary>
        /// Shows a non-cancelable message with a single OK button that dismisses the dialog and
        /// then runs onOkClick. If another OpenDialog dialog is still open, the call returns at
        /// once, so the message is never shown and onOkClick never runs. Callers with nothing to do
        /// pass an empty lambda.
        /// </summary>
        internal static void OpenDialog(Context context, string message, Action onOkClick)
        {
            if (dialogShowed) return;

            var ad = new AlertDialog.Builder(context).Create();
            ad.SetCancelable(false);
            ad.SetMessage(message);            
            ad.SetButton("OK", (sender, args) =>
            {
                ad.Dismiss();
                onOkClick();
            });
            // Clearing the flag on dismissal, not in the OK handler, keeps the guard correct
            // however the dialog closes.
            ad.DismissEvent += (sender, e) =>
            {
                dialogShowed = false;
            };
            ad.Show();
            dialogShowed = true;
        }

        internal static void HideKeyboard(Activity activity)
        {
            // The window token comes from the focused view, so with nothing focused there is no
            // window to act on and the call does nothing.
            var view = activity.CurrentFocus;
            if (view == null) return;

            var imm = (InputMethodManager)activity.GetSystemService(Context.InputMethodService);
            imm.HideSoftInputFromWindow(view.WindowToken, 0);
        }

        internal static void ShowKeyboard(Activity activity)
        {
            var view = activity.CurrentFocus;
            if (view == null) return;

            var imm = (InputMethodManager)activity.GetSystemService(Context.InputMethodService);
            // Forced asks the input method to show even when it was not requested implicitly, for
            // example on a view that gained focus programmatically.
            imm.ShowSoftInput(view, ShowFlags.Forced);
        }

        internal static void SetButtonEnabled(Activity ctxt, bool enabled, int buttonResId, int iconResId)
        {
            var button = ctxt.FindViewById<Button>(buttonResId);
            SetButtonEnabled(ctxt, enabled, button, iconResId);
        }

        /// <summary>
        /// A null button is ignored. An iconResId of 0 leaves the current icon untouched, but the
        /// text color is still switched between the theme's enabled color and gray.
        /// </summary>
        internal static void SetButtonEnabled(Context ctxt, bool enabled, Button button, int iconResId)
        {
            if (button == null) return;

            button.Enabled = enabled;
            if (iconResId != 0)
            {
                var drawable = ResourcesCompat.GetDrawable(ctxt.Resources, iconResId, null);
                // Enabled icons get the theme tint, which is black on the light theme and
                // unchanged on the dark theme; disabled icons are tinted gray.
                var drawableClone = enabled ? ThemeSelector.ApplyThemeToDrawable(drawable) : ConvertDrawableToGrayScale(drawable);
                // The icon goes in the top slot, above the button text; the other three slots are
                // cleared.
                button.SetCompoundDrawablesWithIntrinsicBounds(null, drawableClone, null, null);
            }
            button.SetTextColor(enabled ? ThemeSelector.TextEnabledColor : ThemeSelector.TextDisabledColor);
        }

        internal static void SetButtonEnabled(Context ctxt, bool enabled, Button button) => SetButtonEnabled(ctxt, enabled, button, 0);

        internal static void SetImageViewEnabled(Activity ctxt, bool enabled, int imageViewResId, int iconResId)
        {
            var image = ctxt.FindViewById<ImageView>(imageViewResId);
            SetImageViewEnabled(ctxt, enabled, image, iconResId);
        }

        /// <summary>
        /// Same icon treatment as SetButtonEnabled, applied to an ImageView. Unlike the button
        /// variant, there is no null check on the view and no zero check on iconResId.
        /// </summary>
        internal static void SetImageViewEnabled(Activity ctxt, bool enabled, ImageView image, int iconResId)
        {
            var drawable = ResourcesCompat.GetDrawable(ctxt.Resources, iconResId, null);
            var drawableClone = enabled ? ThemeSelector.ApplyThemeToDrawable(drawable) : ConvertDrawableToGrayScale(drawable);
            image.SetImageDrawable(drawableClone);
        }

        internal static Android.Graphics.Drawables.Drawable ConvertDrawableToGrayScale(Android.Graphics.Drawables.Drawable drawable)
        {
            if (drawable == null) return null;

            // Mutate gives this drawable its own state, so the gray filter does not spread to
            // other drawables loaded from the same resource.
            var d = drawable.Mutate();
            // SrcIn keeps the icon's alpha shape and replaces every visible pixel with gray.
            d.SetColorFilter(Color.Gray, Android.Graphics.PorterDuff.Mode.SrcIn);
            return d;
        }

        /// <summary>
        /// Unlike SetImageViewEnabled, the non-gray case shows the drawable exactly as loaded, with
        /// no theme tint.
        /// </summary>
        internal static void SetIcon(Activity ctxt, ImageView image, int iconResId, bool isGray)
        {
            var drawable = ResourcesCompat.GetDrawable(ctxt.Resources, iconResId, null);
            var drawableClone = isGray ? ConvertDrawableToGrayScale(drawable) : drawable;
            image.SetImageDrawable(drawableClone);
        }

        /// <summary>
        /// Downloads the entity's file, or reuses an earlier download, and then opens it in an
        /// external viewer. The first callback receives whether the file was already present; the
        /// second receives download failures, which go to HandleDownloadException.
        /// </summary>
        internal static void DownloadDmsFile(string parentId, DmsEntity entity)
        {
            if (WorkInfo.Instance.IsWorking)
            {
                OpenDialog(CurrentActivity, string.Format(CurrentActivity.Resources.GetString(Resource.String.Document_Already_Downloading), WorkInfo.Instance.Item?.FileName), () => { });
            }
            else
            {                
                entity.DownloadFile(parentId, 
                    (alreadyDownloaded) =>
                    {
                        // The file is expected in the shared public Downloads folder under the
                        // entity's LocalFileName, which is the same path used for both the
                        // registration and the open intent below.
                        string path = System.IO.Path.Combine(
                            Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).AbsolutePath, 
                            entity.LocalFileName);
                        // The extension is taken without its dot and lowercased. A name with no
                        // extension, like an unknown extension, gives a null MIME type.
                        string mimeType = MimeTypeMap.Singleton.GetMimeTypeFromExtension(System.IO.Path.GetExtension(entity.LocalFileName).TrimStart('.').ToLower());

                        // Only a fresh download is registered with DownloadManager. This lists it
                        // in the system Downloads app, marks it as scannable and shows a
                        // completion notification, with the size text appended to the description.
                        if (!alreadyDownloaded)
                        {
                            DownloadManager manager = (DownloadManager)CurrentActivity.GetSystemService(Context.DownloadService);
                            manager.AddCompletedDownload(
                                entity.LocalFileName,
                                entity.LocalFileName + " " + entity.SizeText,
                                true,
                                mimeType,
                                path,
                                entity.Size,
                                true);
                        }

                        Intent intent = new Intent(Intent.ActionView);
                        var file = new Java.IO.File(path);
                        if (Build.VERSION.SdkInt < BuildVersionCodes.N)
                        {
                            Android.Net.Uri uri = Android.Net.Uri.FromFile(file);
                            intent.SetDataAndType(uri, mimeType);
                        }
                        else
                        {
                            var uri = FileProvider.GetUriForFile(
                                CurrentActivity,
                                CurrentActivity.ApplicationContext.PackageName + ".provider",
                                file);
                            intent.SetDataAndType(uri, mimeType);
                            intent.AddFlags(ActivityFlags.GrantReadUriPermission);
                        }

                        CurrentActivity.StartActivity(intent);
                    },
                    (x) =>
                    {
                        HandleDownloadException(x);
                    });
            }
        }

        /// <summary>
        /// Maps download failures to user feedback. An IllegalArgumentException shows a toast and
        /// opens the app-details settings page of the system download provider. A missing file
        /// shows a fixed message, and anything else shows the inner exception's message when there
        /// is one.
        /// </summary>
        internal static void HandleDownloadException(Exception x)
        {
            if (x is Java.Lang.IllegalArgumentException)
            {

                Toast.MakeText(CurrentActivity, CurrentActivity.Resources.GetString(Resource.String.DmsDeniedSetting), ToastLength.Long).Show();

                try
                {
                    Intent intent = new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings);
                    intent.SetData(Android.Net.Uri.Parse("package:com.android.providers.downloads"));
                    CurrentActivity.StartActivity(intent);
                }
                catch (ActivityNotFoundException)
                {
                    Intent intent = new Intent(Android.Provider.Settings.ActionManageApplicationsSettings);
                    CurrentActivity.StartActivity(intent);
                }
            }
            else if (x is Java.IO.FileNotFoundException)
            {
                OpenDialog(CurrentActivity, CurrentActivity.Resources.GetString(Resource.String.DmsFileNotFound), () => { });
            }
            else
            {
                OpenDialog(CurrentActivity, x.InnerException?.Message ?? x.Message, () => { });
            }
        }

        /// <summary>
        /// Lets the user pick an image, checks its size, asks for confirmation and then starts the
        /// upload. The list passed in is updated optimistically: the new entity is added as soon as
        /// the upload starts and removed again if the upload reports a failure.
        /// </summary>
        internal static async Task UploadDmsFile(string parentId, IList<DmsEntity> dmsList)
        {
            if (WorkInfo.Instance.IsWorking)
            {
                OpenDialog(CurrentActivity, string.Format(CurrentActivity.Resources.GetString(Resource.String.Document_Already_Downloading), WorkInfo.Instance.Item?.FileName), () => { });
            }
            else
            {
                try
                {
                    // The picker is limited to image MIME types. A null result means nothing was
                    // picked, and the method then ends quietly.
                    FileData pickedFile = await CrossFilePicker.Current.PickFile(new string[] { "image/*" });
                    if (pickedFile != null)
                    {
                        var fileData = pickedFile.DataArray;
                        // Files larger than 41943040 bytes are refused with a message before any
                        // upload starts.
                        if (fileData.Length > 41943040)
                        {
                            OpenDialog(CurrentActivity, CurrentActivity.Resources.GetString(Resource.String.DmsFileMaxOver), () => { });
                        }
                        else
                        {
                            // This confirmation dialog is built directly rather than through
                            // OpenDialog, so it neither checks nor sets dialogShowed.
                            var ad = new AlertDialog.Builder(CurrentActivity).Create();
                            ad.SetCancelable(false);
                            ad.SetMessage(string.Format(CurrentActivity.Resources.GetString(Resource.String.DmsUploadConfirm, pickedFile.FileName)));
                            // The Yes handler runs after this method has already returned, so
                            // exceptions thrown inside it are not caught by the catch block below.
                            ad.SetButton(CurrentActivity.Resources.GetString(Resource.String.Button_Yes), (sender, args) =>
                            {
                                ad.Dismiss();

                                // The extension is passed without its leading dot; a name with no
                                // extension gives an empty one.
                                var dmsItm = DmsEntity.UploadFile(parentId, Path.GetFileNameWithoutExtension(pickedFile.FileName),
                                                                Path.GetExtension(pickedFile.FileName).TrimStart('.'),
                                                                fileData,
                                                                (DmsEntity itm) =>
                                                                {
                                                                    Toast.MakeText(CurrentActivity, string.Format(CurrentActivity.Resources.GetString(Resource.String.DmsUploadSuccessFmt), itm.FileName), ToastLength.Long).Show();
                                                                },
                                                                (s, itm) =>
                                                                {
                                                                    // On failure the callback receives the error text
                                                                    // and the same entity, which is taken out of the
                                                                    // list before the error dialog shows the text
                                                                    // appended to the formatted message.
                                                                    dmsList.Remove(itm);
                                                                    OpenDialog(CurrentActivity, string.Format(CurrentActivity.Resources.GetString(Resource.String.DmsUploadErrorFmt), itm.FileName) + s, () => { });
                                                                });
                                dmsList.Add(dmsItm);
                            });
                            ad.SetButton2(CurrentActivity.Resources.GetString(Resource.String.Button_No), (sender, args) =>
                            {
                                ad.Dismiss();
                            });
                            ad.Show();
                        }
                    }
                }
                catch (Exception x)
                {
                    OpenDialog(CurrentActivity, x.InnerException?.Message ?? x.Message, () => { });
                }
            }
        }

        /// <summary>
        /// Log tags are "Maintenance." followed by the caller's postfix; for example, a postfix of
        /// "Sync" logs under the tag "Maintenance.Sync".
        /// </summary>
        internal static void LogInfo(string tagPostfix, string message)
        {
            Log.Info("Maintenance." + tagPostfix, message);
        }
        internal static void LogError(string tagPostfix, string message)
        {
            Log.Error("Maintenance." + tagPostfix, message);
        }
    }
}
