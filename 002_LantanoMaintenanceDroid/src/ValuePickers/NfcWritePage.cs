/*
 * Lets the user choose one target (a defined part, a storage location or a person) and write its
 * identifier to an NFC tag. Each picker calls back into SetValue, which stores the identifier in
 * selectedId, shows the choice on its button, resets the other two buttons and enables the write
 * button. The write button hands selectedId to the shared Nfc object, and the outcome arrives in
 * NfcHandleResult. On success the page resets; on failure the selection is kept. Three Settings
 * flags decide which kinds of target can be picked.
 */
using System;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.OS;
using System.Collections;
using System.Collections.Generic;
using Lantano.Maintenance.Core;
using Lantano.Maintenance.Core.Entities;

namespace Lantano.Maintenance.Droid.ValuePickers
{
  [Activity]
  public class NfcWritePage : BaseActivity, IValuePickerSource, IListValuePickerSource
  {
    /// <summary>
    /// Identifier written to the tag: the item ID for a part or location, the BarCode for a person.
    /// Each new pick replaces the earlier one.
    /// </summary>
    string selectedId;
    /// <summary>
    /// Filled just before each list picker opens, and for persons again by each search; read back
    /// by GetItemsSource.
    /// </summary>
    List<LocationItem> locationList;
    List<Person> personList;

    public static void Open(Context context)
    {
      context.StartActivity(typeof(NfcWritePage));
    }

    protected override void OnCreate(Bundle bundle)
    {
      base.OnCreate(bundle);

      SetContentView(Resource.Layout.NfcWrite);

      var writeButton = FindViewById<Button>(Resource.Id.writeButton);
      // Writing stays disabled until SetValue has stored a selection.
      DroidUtils.SetButtonEnabled(this, false, writeButton, Resource.Drawable.toolbar_nfc);

      writeButton.Click += (sender, args) =>
      {
        if (!SingleClickHelper.Instance.IsSingleClick()) return;

        // Writing needs the Nfc object in its Ready state; otherwise only a short toast is shown.
        if (Maintenance.Droid.Nfc.State != NfcState.Ready)
        {
          Toast.MakeText(this, Resources.GetString(Resource.String.no_nfc_mode), ToastLength.Short).Show();
          return;
        }

        // Reveals the prompt text, which is hidden again after a successful write.
        FindViewById<TextView>(Resource.Id.selectText).Visibility = ViewStates.Visible;

        Maintenance.Droid.Nfc.StartWriting(selectedId);
      };

      var forPathButton = FindViewById<Button>(Resource.Id.forPathButton);
      forPathButton.Text = Resources.GetString(Resource.String.select_defined_part);
      // Each target button is enabled only when its Settings flag allows that kind of tag.
      DroidUtils.SetButtonEnabled(this, Settings.AllowLineStructNFC, forPathButton);

      forPathButton.Click += (sender, args) =>
      {
        if (!SingleClickHelper.Instance.IsSingleClick()) return;
        
        // Opens the task picker limited to defined parts; the pick comes back through SetValue
        // under "CIR".
        TaskValuePickerPage.PickValue(this, new TaskValuePickerParams(this, "CIR")
        {
          SelectionFlag = TaskValuePickerParams.SelectionFlags.DefinedPart
        });
      };

      var forLocationButton = FindViewById<Button>(Resource.Id.forLocationButton);
      forLocationButton.Text = Resources.GetString(Resource.String.select_location);
      DroidUtils.SetButtonEnabled(this, Settings.AllowCatLocationNFC, forLocationButton);

      forLocationButton.Click += (sender, args) =>
      {
        if (!SingleClickHelper.Instance.IsSingleClick()) return;

        CoreUtils.LoadLocationList(5,
          list =>
          {
            locationList = list;
            ListValuePickerPage.PickValue(this, new ListValuePickerParams(this, "Location")
            {
              CaptionPart = Resources.GetString(Resource.String.where_get)
            });
          },
          s =>
          {
            DroidUtils.OpenDialog(this, s, () => { });
          });
      };

      var forPersonButton = FindViewById<Button>(Resource.Id.forPersonButton);
      forPersonButton.Text = Resources.GetString(Resource.String.select_person);
      DroidUtils.SetButtonEnabled(this, Settings.AllowPersonNFC, forPersonButton);

      forPersonButton.Click += (sender, args) =>
      {
        if (!SingleClickHelper.Instance.IsSingleClick()) return;

        // Starts with an unfiltered list (empty pattern). Each search in the picker reloads
        // personList through DoSearch, then signals success or passes the error text on.
        CoreUtils.LoadPersonList(String.Empty,
          list =>
          {
            personList = list;
            var pickerParams = new ListValuePickerParams(this, "Person")
            {
              CaptionPart = Resources.GetString(Resource.String.caption_person),
              AllowSearch = true,
              DoSearch = (searchPattern, successed, failed) =>
              {
                CoreUtils.LoadPersonList(searchPattern, lst =>
                {
                  personList = lst;
                  successed();
                }, s =>
                {
                  failed(s);
                });
              }
            };

            ListValuePickerPage.PickValue(this, pickerParams);
          },
          s =>
          {
            DroidUtils.OpenDialog(this, s, () => { });
          });
      };
    }

    protected override void NfcHandleResult(NfcResult result)
    {
      // Only the result of a write started here is handled here; other NFC results go to the base
      // activity.
      if (Maintenance.Droid.Nfc.WritePending)
      {
        // The pending write ends on either outcome, so a new one needs another tap of the write
        // button.
        Maintenance.Droid.Nfc.CancelWriting();

        if (result == NfcResult.WriteSuccess)
        {
          Toast.MakeText(this, Resources.GetString(Resource.String.write_success), ToastLength.Short).Show();
        }
        else
        {
          // On failure a non-cancelable alert must be dismissed. The method returns before the
          // reset, so the selection and the enabled write button remain for another try.
          AlertDialog alert = new AlertDialog.Builder(this).Create();

          alert.SetCancelable(false);
          alert.SetMessage(Resources.GetString(Resource.String.write_failed));
          alert.SetButton("OK", (sender, args) =>
          {
            alert.Dismiss();
          });

          alert.Show();
          return;
        }

        // Сброс.
        var selectText = FindViewById<TextView>(Resource.Id.selectText);
        var forPathButton = FindViewById<Button>(Resource.Id.forPathButton);
        var forLocationButton = FindViewById<Button>(Resource.Id.forLocationButton);
        var forPersonButton = FindViewById<Button>(Resource.Id.forPersonButton);
        var writeButton = FindViewById<Button>(Resource.Id.writeButton);

        // selectedId is kept, but with the button disabled a new pick is needed before the next
        // write.
        DroidUtils.SetButtonEnabled(this, false, writeButton, Resource.Drawable.toolbar_nfc);
        selectText.Visibility = ViewStates.Invisible;
        forPathButton.Text = Resources.GetString(Resource.String.select_defined_part);
        forLocationButton.Text = Resources.GetString(Resource.String.select_location);
        forPersonButton.Text = Resources.GetString(Resource.String.select_person);
      }
      else
      {
        base.NfcHandleResult(result);
      }
    }

    public object GetValue(string valueName)
    {
      return null;
    }

    public ValuePickerResult SetValue(string valueName, object value)
    {
      if (String.Compare(valueName, "CIR", StringComparison.OrdinalIgnoreCase) == 0)
      {
        // Part picks may arrive either as an Item or as a plain ID string.
        selectedId = value is Item ? (value as Item).ID : (string)value;

        var forPathButton = FindViewById<Button>(Resource.Id.forPathButton);
        var forLocationButton = FindViewById<Button>(Resource.Id.forLocationButton);
        var forPersonButton = FindViewById<Button>(Resource.Id.forPersonButton);

        // The part button keeps its previous text until the path has loaded.
        forLocationButton.Text = Resources.GetString(Resource.String.select_location);
        forPersonButton.Text = Resources.GetString(Resource.String.select_person);

        var writeButton = FindViewById<Button>(Resource.Id.writeButton);
        DroidUtils.SetButtonEnabled(this, true, writeButton, Resource.Drawable.toolbar_nfc);

        // Загрузка пути для заводской детали.
        // The path is shown only if the part is still the target when it arrives.
        string partId = selectedId;
        // Runs without being awaited; a failed lookup shows an empty path.
        Action loadPath = async () =>
        {
          string path;

          try
          {
            path = await CoreUtils.GetItemPath(partId);
          }
          catch
          {
            path = String.Empty;
          }

          if (partId == selectedId)
            forPathButton.Text = path;
        };

        loadPath();
      }
      else if (String.Compare(valueName, "Location", StringComparison.OrdinalIgnoreCase) == 0)
      {
        // Location picks arrive as Items: the ID is stored and the Name is shown.
        selectedId = ((Item)value).ID;

        var forPathButton = FindViewById<Button>(Resource.Id.forPathButton);
        var forLocationButton = FindViewById<Button>(Resource.Id.forLocationButton);
        var forPersonButton = FindViewById<Button>(Resource.Id.forPersonButton);

        forPathButton.Text = Resources.GetString(Resource.String.select_defined_part);
        forLocationButton.Text = ((Item)value).Name;
        forPersonButton.Text = Resources.GetString(Resource.String.select_person);

        var writeButton = FindViewById<Button>(Resource.Id.writeButton);
        DroidUtils.SetButtonEnabled(this, true, writeButton, Resource.Drawable.toolbar_nfc);
      }
      else if (String.Compare(valueName, "Person", StringComparison.OrdinalIgnoreCase) == 0)
      {
        // For a person, the BarCode rather than the ID is what gets written.
        selectedId = ((Person)value).BarCode;

        var forPathButton = FindViewById<Button>(Resource.Id.forPathButton);
        var forLocationButton = FindViewById<Button>(Resource.Id.forLocationButton);
        var forPersonButton = FindViewById<Button>(Resource.Id.forPersonButton);

        forPathButton.Text = Resources.GetString(Resource.String.select_defined_part);
        forLocationButton.Text = Resources.GetString(Resource.String.select_location);
        forPersonButton.Text = ((Item)value).Name;

        var writeButton = FindViewById<Button>(Resource.Id.writeButton);
        DroidUtils.SetButtonEnabled(this, true, writeButton, Resource.Drawable.toolbar_nfc);
      }

      return new ValuePickerResult(true, String.Empty);
    }

    public void SetValueByCode(string valueName, string code, Action<ValuePickerResult> done)
    {      
    }

    /// <summary>
    /// Serves the location and person pickers from the lists loaded above; any other name gets
    /// null. Both kinds are displayed by Name.
    /// </summary>
    public IList GetItemsSource(string valueName)
    {
      if (String.Compare(valueName, "Location", StringComparison.OrdinalIgnoreCase) == 0)
      {
        return locationList;
      }

      if (String.Compare(valueName, "Person", StringComparison.OrdinalIgnoreCase) == 0)
      {
        return personList;
      }

      return null;
    }

    public string GetDisplayMemberPath(string valueName)
    {
      if (String.Compare(valueName, "Location", StringComparison.OrdinalIgnoreCase) == 0)
      {
        return "Name";
      }

      if (String.Compare(valueName, "Person", StringComparison.OrdinalIgnoreCase) == 0)
      {
        return "Name";
      }

      return String.Empty;
    }
  }
}
