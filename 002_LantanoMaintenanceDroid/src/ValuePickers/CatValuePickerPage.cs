/*
 * Lets the user find a catalog part by typed or scanned text, a chosen storage location or a
 * task's material item, and writes the tapped part back to the caller's value source. PickValue
 * stores its params in a static field that OnCreate reads, so PickValue must run before the
 * activity starts. The search results and both filter items are also static, so they outlive an
 * activity instance, and OnCreate redraws them when a saved bundle exists. Every filter change
 * goes through FilterChanged, which updates the filter rows and starts SearchCatalog. The shared
 * busy flag lets only one catalog, location or material request run at a time.
 */
using System;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.OS;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lantano.Maintenance.Core;
using Lantano.Maintenance.Core.Entities;
using ZXing.Mobile;

namespace Lantano.Maintenance.Droid.ValuePickers
{
  [Activity(WindowSoftInputMode = SoftInput.StateVisible)]
  public class CatValuePickerPage : BaseActivity, IListValuePickerSource
  {
    /// <summary>
    /// Carries the params from PickValue to the next OnCreate; it is static because Android starts
    /// an activity by type and passes no constructor arguments.
    /// </summary>
    static CatValuePickerParams tempParam;
    /// <summary>
    /// Last search results, shown through SimpleListAdapter; static across instances and not
    /// cleared when a part is chosen.
    /// </summary>
    static IList list;
    /// <summary>
    /// Current location and material filters; both are reset to null after a part is picked or on
    /// Back, so a later opening starts without them.
    /// </summary>
    static LocationItem locationItem;
    static Item materialItem;

    CatValuePickerParams param;
    MobileBarcodeScanner scanner;
    List<LocationItem> locationList;

    /// <summary>
    /// Set while a location, material or catalog request runs; handlers return early while it is
    /// true, and each success and error callback clears it again.
    /// </summary>
    bool busy = false;

    public static void PickValue(Context context, CatValuePickerParams param)
    {
      tempParam = param;
      context.StartActivity(typeof(CatValuePickerPage));
    }

    public static void PickValue(Context context, IValuePickerSource source, string valueName) => PickValue(context, new CatValuePickerParams(source, valueName));

    protected override void OnCreate(Bundle bundle)
    {
      base.OnCreate(bundle);

      param = tempParam;
      // With no params there is no value source to write the pick to, so the activity closes at
      // once.
      if (param == null) { Finish(); return; }

      scanner = new MobileBarcodeScanner();

      SetContentView(Resource.Layout.PickCatValue);

      var back = FindViewById<ImageView>(Resource.Id.backImage);
      var listView = FindViewById<ListView>(Resource.Id.listView);
      var filter = FindViewById<EditText>(Resource.Id.filter);
      var scanButton = FindViewById<Button>(Resource.Id.scanButton);
      var locationShow = FindViewById<Button>(Resource.Id.showLocationButton);
      var clearLocation = FindViewById<ImageView>(Resource.Id.clearLocation);
      var clearMaterial = FindViewById<ImageView>(Resource.Id.clearMaterial);

      // On recreation the static results and filters still hold the last state, so they are
      // redrawn without firing a new search.
      if (bundle != null && list != null)
      {
        LoadList(listView);
        FilterChanged(false);
      }

      if (param.OnStockOnly)
      {
        var stockOnlyLabel = FindViewById<TextView>(Resource.Id.stockOnlyLabel);
        stockOnlyLabel.Text = Resources.GetString(Resource.String.stock_only);
        stockOnlyLabel.Visibility = ViewStates.Visible;
      }

      back.Click += (sender, args) =>
      {
        if (!SingleClickHelper.Instance.IsSingleClick()) return;
        SearchCatalog();
      };

      locationShow.SetTextColor(ThemeSelector.TextEnabledColor);
      locationShow.Click += (sender, args) =>
      {
        if (busy) return;
        busy = true;

        var busyIndicator = FindViewById<ProgressBar>(Resource.Id.loadingIndicator);
        busyIndicator.Visibility = ViewStates.Visible;

        // Loads locations and keeps them for GetItemsSource, then opens the list picker with this
        // page as its source. The picker reports the choice back through SetValue or
        // SetValueByCode.
        CoreUtils.LoadLocationList(6,
          locations =>
          {
            locationList = locations;
            busyIndicator.Visibility = ViewStates.Gone;
            ListValuePickerPage.PickValue(this, new ListValuePickerParams(this, "Location")
            {
              CaptionPart = Resources.GetString(Resource.String.where_get),
              UseNfc = true
            });
            busy = false;
            DroidUtils.HideKeyboard(this);
          },
          s =>
          {
            busy = false;
            busyIndicator.Visibility = ViewStates.Gone;
            DroidUtils.OpenDialog(this, s, () => { });
          });
      };

      var materialShow = FindViewById<Button>(Resource.Id.showMaterialButton);
      materialShow.SetTextColor(ThemeSelector.TextEnabledColor);
      materialShow.Click += (sender, args) =>
      {
        // While a material item is set, another lookup is refused; the clear button must reset it
        // first.
        if (busy || materialItem != null) return;
        busy = true;

        var busyIndicator = FindViewById<ProgressBar>(Resource.Id.loadingIndicator);
        busyIndicator.Visibility = ViewStates.Visible;

        // Looks up the material item for the caller's TaskID; on success FilterChanged shows it
        // and searches with it.
        CoreUtils.FindMaterialItem((string)param.ValueSource.GetValue("TaskID"), item =>
        {
          busy = false;
          busyIndicator.Visibility = ViewStates.Gone;

          materialItem = item;
          FilterChanged();
        },
          s =>
          {
            busy = false;
            busyIndicator.Visibility = ViewStates.Gone;
            DroidUtils.OpenDialog(this, s, () => { });
          });
      };

      clearLocation.Click += (sender, args) =>
      {
        if (busy) return;

        locationItem = null;
        FilterChanged();
      };

      clearMaterial.Click += (sender, args) =>
      {
        if (busy) return;

        materialItem = null;
        FilterChanged();
      };

      scanButton.SetTextColor(ThemeSelector.TextEnabledColor);
      scanButton.Click += (sender, args) =>
      {
        if (busy) return;

        scanner.UseCustomOverlay = false;
        scanner.TopText = Resources.GetString(Resource.String.show_barcode);
        scanner.BottomText = Resources.GetString(Resource.String.hold_on);

        scanner.Scan(this, MobileBarcodeScanningOptions.Default).ContinueWith(t =>
        {
          // The scan completes off the UI thread, so the result is marshalled back; a faulted or
          // cancelled task gives null, which HandleScanResult ignores.
          RunOnUiThread(() => HandleScanResult(t.IsCompletedSuccessfully ? t.Result : null));
        });
      };

      listView.ItemClick += (sender, args) =>
      {
        // Rows are DefinedPartEntity. The current location filter travels with the chosen part,
        // and both filters are cleared before the page closes.
        var cat = list[args.Position] as DefinedPartEntity;
        cat.LocationItemFromFilter = locationItem;
        param.ValueSource.SetValue(param.ValueName, cat);

        locationItem = null;
        materialItem = null;

        Finish();
      };

      filter.KeyPress += (sender, args) =>
      {
        // Enter runs the search, once on key down, instead of inserting a newline; all other
        // keys pass through.
        if (args.KeyCode == Keycode.Enter)
        {
          args.Handled = true;
          if (args.Event.Action == KeyEventActions.Down)
            SearchCatalog();
        }
        else
        {
          args.Handled = false;
        }
      };

      filter.RequestFocus();
    }

    public override void OnBackPressed()
    {
      base.OnBackPressed();

      // Leaving without a pick drops both filters but keeps the last results list.
      locationItem = null;
      materialItem = null;
    }

    private void HandleScanResult(ZXing.Result result)
    {
      if (result == null || string.IsNullOrEmpty(result.Text)) return;

      var code = result.Text;
      var filter = FindViewById<EditText>(Resource.Id.filter);

      // The scanned text goes through CheckGuid before it becomes the filter text and the search
      // runs.
      filter.Text = CoreUtils.CheckGuid(code);
      SearchCatalog();
    }

    /// <summary>
    /// Returns true only when a search was started, and false while busy or when the text, location
    /// and material are all empty. The old adapter is removed at once, and the success callback
    /// replaces the static list and rebinds it.
    /// </summary>
    private bool SearchCatalog()
    {
      if (busy) return false;

      var filter = FindViewById<EditText>(Resource.Id.filter);
      var busyIndicator = FindViewById<ProgressBar>(Resource.Id.loadingIndicator);
      var listView = FindViewById<ListView>(Resource.Id.listView);

      if (String.IsNullOrWhiteSpace(filter.Text) && locationItem == null && materialItem == null)
      {
        return false;
      }

      DroidUtils.HideKeyboard(this);

      busy = true;
      busyIndicator.Visibility = ViewStates.Visible;
      listView.Adapter = null;

      CoreUtils.SearchCatalog(filter.Text, locationItem?.ID, materialItem?.ID, param.OnStockOnly,
        lst =>
        {
          busy = false;
          busyIndicator.Visibility = ViewStates.Gone;

          list = lst;
          LoadList(listView);
        },
        s =>
        {
          busy = false;
          busyIndicator.Visibility = ViewStates.Gone;
          DroidUtils.OpenDialog(this, s, () => { });
        });

      return true;
    }

    private void LoadList(ListView listView)
    {
      listView.Adapter = new SimpleListAdapter(this, list, "LongName");
    }

    /// <summary>
    /// Shows or hides the location and material rows to match the filters, then searches unless
    /// doSearch is false. When no search starts and old results exist, they are cleared and focus
    /// returns to the filter with the keyboard up. For example, clearing the last filter while the
    /// text box is empty empties the list.
    /// </summary>
    private void FilterChanged(bool doSearch = true)
    {
      var location = FindViewById<TableLayout>(Resource.Id.locationLayout);

      if (locationItem != null)
      {
        FindViewById<TextView>(Resource.Id.locationPath).Text = Resources.GetString(Resource.String.location_path) + locationItem.Name;
        location.Visibility = ViewStates.Visible;
      }
      else
      {
        location.Visibility = ViewStates.Gone;
      }

      var material = FindViewById<TableLayout>(Resource.Id.materialLayout);

      if (materialItem != null)
      {
        FindViewById<TextView>(Resource.Id.materialName).Text = Resources.GetString(Resource.String.material) + materialItem.Name;
        material.Visibility = ViewStates.Visible;
      }
      else
      {
        material.Visibility = ViewStates.Gone;
      }

      if (doSearch && !SearchCatalog() && list != null)
      {
        var listView = FindViewById<ListView>(Resource.Id.listView);
        list.Clear();
        LoadList(listView);

        FindViewById<EditText>(Resource.Id.filter).RequestFocus();
        DroidUtils.ShowKeyboard(this);
      }
    }

    public object GetValue(string valueName)
    {
      return null;
    }

    /// <summary>
    /// Only "Location" is applied: it replaces the filter and reruns the search. Any other name is
    /// ignored but still reported as success.
    /// </summary>
    public ValuePickerResult SetValue(string valueName, object value)
    {
      if (String.Compare(valueName, "Location", StringComparison.OrdinalIgnoreCase) == 0)
      {
        locationItem = (LocationItem)value;
        FilterChanged();
      }

      return new ValuePickerResult(true, String.Empty);
    }

    public void SetValueByCode(string valueName, string code, Action<ValuePickerResult> done)
    {
      if (String.Compare(valueName, "Location", StringComparison.OrdinalIgnoreCase) == 0)
      {
        // The code is normalised with CheckGuid and matched against the location IDs from the last
        // LoadLocationList. With no match, a failure carrying the tag-not-found text is returned
        // and the filter stays unchanged.
        var location = locationList.FirstOrDefault(i => i.ID == CoreUtils.CheckGuid(code));

        if (location == null)
        {
          done(new ValuePickerResult(false, Resources.GetString(Resource.String.tag_not_found)));
          return;
        }

        locationItem = location;
        FilterChanged();
        done(new ValuePickerResult(true, String.Empty));
      }
    }

    /// <summary>
    /// Feeds the location list picker: only "Location" has items, which are displayed by their Name
    /// property.
    /// </summary>
    public IList GetItemsSource(string valueName)
    {
      if (String.Compare(valueName, "Location", StringComparison.OrdinalIgnoreCase) == 0)
      {
        return locationList;
      }

      return null;
    }

    public string GetDisplayMemberPath(string valueName)
    {
      if (String.Compare(valueName, "Location", StringComparison.OrdinalIgnoreCase) == 0)
      {
        return "Name";
      }

      return String.Empty;
    }
  }
}
