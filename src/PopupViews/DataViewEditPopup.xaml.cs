/*
 * Shows one data item's address, nickname and current value in a popup and lets the user enter and
 * write a new value. InitializeComponent builds a portrait layout and a landscape layout in code,
 * and both bind to the same view model properties. The constructors, the display-change handler
 * and OnSizeAllocated each show only the layout that matches the orientation. Both editors send
 * text changes to OnEditorTextChanged, which forwards them to the view model and resizes the
 * portrait editor. The write button closes the popup only when the view model's OnCommandOK
 * returns true.
 */
using RemotePLC.CustomRenderer;
using CommunityToolkit.Maui.Core.Platform;
using CommunityToolkit.Maui.Behaviors;
using CommunityToolkit.Maui.Views;
using RemotePLC.Utilities;
using AndroidOrientation = Android.Content.Res.Orientation;

namespace RemotePLC.PopupViews;

public partial class DataViewEditPopup : Popup
{
    /// <summary>
    /// Portrait container; it and StackLandscpeMode are created in InitializeComponent, so they are
    /// null until that runs.
    /// </summary>
    private VerticalStackLayout StackPortMode;
    /// <summary>
    /// Editor in the portrait layout; the landscape editor has no field and is reached only through
    /// the shared text-changed handler.
    /// </summary>
    private EditorMaxHeight SystemKeyboardEntry;
    private StackLayout StackLandscpeMode;

    // The portrait editor, where the typed value is kept.
    private EditorMaxHeight EditorValueStore => SystemKeyboardEntry;

    /// <summary>
    /// Uses the view model as binding context, and every binding path set in InitializeComponent
    /// resolves against it.
    /// </summary>
    public DataViewEditPopup(PopupViewModels.DataViewEditPopupVM popupViewModel)
    {
        InitializeComponent();
        this.BindingContext = popupViewModel;

        // This handler is attached here and removed when the popup closes, or the display keeps it.
        DeviceDisplay.Current.MainDisplayInfoChanged += Current_MainDisplayInfoChanged;
        Unloaded += (s, e) => DeviceDisplay.Current.MainDisplayInfoChanged -= Current_MainDisplayInfoChanged;
        // Widths are in device-independent units, which are the pixel width divided by density; a
        // 1080-pixel display at density 3 gives 360, so portrait gets 324 and landscape 252.
        StackPortMode.WidthRequest = DeviceDisplay.Current.MainDisplayInfo.Width / DeviceDisplay.Current.MainDisplayInfo.Density * 0.9;
        StackLandscpeMode.WidthRequest = DeviceDisplay.Current.MainDisplayInfo.Width / DeviceDisplay.Current.MainDisplayInfo.Density * 0.7;
        // If the orientation is neither Portrait nor Landscape, for example Unknown, both layouts
        // stay hidden.
        StackPortMode.IsVisible = DeviceDisplay.Current.MainDisplayInfo.Orientation == DisplayOrientation.Portrait;
        StackLandscpeMode.IsVisible = DeviceDisplay.Current.MainDisplayInfo.Orientation == DisplayOrientation.Landscape;
    }

    /// <summary>
    /// Runs on every display change while the popup is loaded. It hides the keyboard first, then
    /// resizes and shows the layout for the new orientation; an orientation other than Landscape or
    /// Portrait changes nothing.
    /// </summary>
    private void Current_MainDisplayInfoChanged(object? sender, DisplayInfoChangedEventArgs e)
    {
        // Only the portrait editor's keyboard is checked here.
        if (SystemKeyboardEntry.IsSoftKeyboardShowing())
        {
            SystemKeyboardEntry.HideKeyboardAsync(CancellationToken.None);
        }

        if (e.DisplayInfo.Orientation == DisplayOrientation.Landscape)
        {
            StackLandscpeMode.WidthRequest = DeviceDisplay.Current.MainDisplayInfo.Width / DeviceDisplay.Current.MainDisplayInfo.Density * 0.7;
            StackPortMode.IsVisible = false;
            StackLandscpeMode.IsVisible = true;
        }
        else if (e.DisplayInfo.Orientation == DisplayOrientation.Portrait)
        {
            StackPortMode.WidthRequest = DeviceDisplay.Current.MainDisplayInfo.Width / DeviceDisplay.Current.MainDisplayInfo.Density * 0.9;
            StackLandscpeMode.IsVisible = false;
            StackPortMode.IsVisible = true;
        }
    }

    /// <summary>
    /// Also handles taps on the close image in both layouts.
    /// </summary>
    private async void OnCloseButtonClicked(object sender, EventArgs e)
    {
        await CloseAsync();
    }

    /// <summary>
    /// The popup stays open, with the entered value kept, when OnCommandOK returns false.
    /// </summary>
    private async void OnWriteButtonClicked(object sender, EventArgs e)
    {
        if (await ((PopupViewModels.DataViewEditPopupVM)this.BindingContext).OnCommandOK(e))
        {
            await CloseAsync();
        }
    }

    /// <summary>
    /// Takes no view model and does not subscribe to display changes; visibility here follows the
    /// stored orientation preference, which defaults to Portrait when none is stored.
    /// </summary>
    public DataViewEditPopup()
    {
        InitializeComponent();
        this.CanBeDismissedByTappingOutsideOfPopup = false;

        // Initialize IsVisible immediately to prevent disappearing and flickering
        StackPortMode.IsVisible = (AndroidOrientation)Preferences.Get(AppConstants.PreferenceKeys.AppOrientation, (int)AndroidOrientation.Portrait) == AndroidOrientation.Portrait;
        // Any stored orientation other than Portrait shows the landscape layout.
        StackLandscpeMode.IsVisible = (AndroidOrientation)Preferences.Get(AppConstants.PreferenceKeys.AppOrientation, (int)AndroidOrientation.Portrait) != AndroidOrientation.Portrait;

        if ((AndroidOrientation)Preferences.Get(AppConstants.PreferenceKeys.AppOrientation, (int)AndroidOrientation.Portrait) == AndroidOrientation.Portrait && EditorValueStore != null)
        {
            // This overrides the default height set in CreateValueEditor for the portrait editor.
            SystemKeyboardEntry.MaxHeight = EditorMaxHeightOverride.IncreasedMaxHeight;
        }
    }
    /// <summary>
    /// Called by both editors. It forwards the change to the view model, then resizes the portrait
    /// editor when the stored orientation is portrait. Empty text or a single non-negative digit
    /// such as "7" sets the default max height, and non-numeric text such as "abc" sets the
    /// increased height. Other numbers, such as "42" or "-3", leave the height unchanged.
    /// </summary>
    private async void OnEditorTextChanged(object sender, TextChangedEventArgs e)
    {
        ((PopupViewModels.DataViewEditPopupVM)this.BindingContext).EntryValueChangedCommand.Execute(e);

        if ((AndroidOrientation)Preferences.Get(AppConstants.PreferenceKeys.AppOrientation, (int)AndroidOrientation.Portrait) == AndroidOrientation.Portrait)
        {
            if (EditorValueStore != null)
            {
                // Trim the text
                string trimmedText = e.NewTextValue.Trim();

                // *------ find out value text is digit or not -----------------* 
                bool isPositive = long.TryParse(trimmedText, out long value1) && value1 >= 0;
                // Both tests parse the same text, so at most one of them is true.
                bool isNegative = long.TryParse(trimmedText, out long value2) && value2 < 0;

                if (!string.IsNullOrEmpty(trimmedText))
                {
                    bool isTextDigit = isPositive || isNegative;
                    if (isTextDigit)
                    {
                        // A one-character text that parses as a long can only be a digit from 0 to
                        // 9, because "-" or "+" alone does not parse, so the inner check always
                        // succeeds here.
                        if (trimmedText.Length == 1)
                        {
                            isPositive = long.TryParse(trimmedText, out long value) && value >= 0;
                            if (isPositive)
                            {
                                SystemKeyboardEntry.MaxHeight = EditorMaxHeightOverride.DefaultMaxHeight;
                            }
                        }
                    }
                    else
                    {
                        SystemKeyboardEntry.MaxHeight = EditorMaxHeightOverride.IncreasedMaxHeight;
                    }
                }
                else
                {
                    SystemKeyboardEntry.MaxHeight = EditorMaxHeightOverride.DefaultMaxHeight;
                }
            }
        }
    }

    /// <summary>
    /// Chooses the layout from the stored preference rather than from the actual display. It runs
    /// on each size allocation, so it can override what the display-change handler set.
    /// </summary>
    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        // Toggle content visibility based on orientation
        if ((AndroidOrientation)Preferences.Get(AppConstants.PreferenceKeys.AppOrientation, (int)AndroidOrientation.Portrait) == AndroidOrientation.Portrait)
        {
            StackPortMode.IsVisible = true;
            StackLandscpeMode.IsVisible = false;
        }
        else // Landscape
        {
            StackPortMode.IsVisible = false;
            StackLandscpeMode.IsVisible = true;
        }
    }

    /// <summary>
    /// Builds both layouts under one root. Each layout has its own labels, editor, switch and
    /// button with the same bindings, so a value typed in one editor reaches the other through the
    /// shared EntryNewValue binding.
    /// </summary>
    private void InitializeComponent()
    {
        CanBeDismissedByTappingOutsideOfPopup = false;

        var root = new StackLayout { VerticalOptions = LayoutOptions.CenterAndExpand };

        // Portrait layout
        StackPortMode = new VerticalStackLayout
        {
            Padding = new Thickness(20),
            VerticalOptions = LayoutOptions.FillAndExpand
        };
        StackPortMode.SetAppThemeColor(VisualElement.BackgroundColorProperty, ResourceColor("WhiteColor"), Color.FromArgb("#0A0C13"));

        var portContent = new VerticalStackLayout { VerticalOptions = LayoutOptions.FillAndExpand };

        var portHeader = new StackLayout
        {
            Orientation = StackOrientation.Horizontal,
            Margin = new Thickness(0, 0, 0, 15)
        };
        portHeader.Children.Add(CreateTitleLabel());
        portHeader.Children.Add(CreateCloseImage());
        portContent.Children.Add(portHeader);

        var portDetails = new VerticalStackLayout { Padding = new Thickness(10) };
        portDetails.Children.Add(CreateFieldLabel("Address"));
        portDetails.Children.Add(CreateValueLabel("EntryView2Address", new Thickness(10), new Thickness(0, 0, 0, 10)));
        portDetails.Children.Add(CreateFieldLabel("Nickname"));
        portDetails.Children.Add(CreateValueLabel("EntryView2Nickname", new Thickness(10), new Thickness(0, 0, 0, 10)));
        portDetails.Children.Add(CreateFieldLabel("Current Value"));
        portDetails.Children.Add(CreateValueLabel("EntryView2Vlaue", new Thickness(10), new Thickness(0, 0, 0, 10)));
        portContent.Children.Add(portDetails);

        var portInput = new VerticalStackLayout { Padding = new Thickness(10) };
        var portNewValueLabel = CreateFieldLabel("New Value");
        portNewValueLabel.Margin = new Thickness(0, 10, 0, 0);
        portInput.Children.Add(portNewValueLabel);

        var portEntryGrid = new Grid
        {
            RowDefinitions = new RowDefinitionCollection(new RowDefinition(GridLength.Star), new RowDefinition(GridLength.Star)),
            ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(new GridLength(0.1, GridUnitType.Star)), new ColumnDefinition(new GridLength(0.9, GridUnitType.Star))),
            Margin = new Thickness(0, 0, 0, 20)
        };
        portEntryGrid.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleGridIfAddressText");

        var portValidImage = new Image
        {
            HeightRequest = 30,
            WidthRequest = 30,
            HorizontalOptions = LayoutOptions.FillAndExpand
        };
        Grid.SetColumn(portValidImage, 0);
        portValidImage.SetBinding(Image.SourceProperty, "ImgValidTick");
        portEntryGrid.Children.Add(portValidImage);

        SystemKeyboardEntry = CreateValueEditor(ResourceColor("SmokeColor"), Color.FromArgb("#E4EFF7"));
        Grid.SetColumn(SystemKeyboardEntry, 1);
        portEntryGrid.Children.Add(SystemKeyboardEntry);

        var portRangeLabel = new Label { LineBreakMode = LineBreakMode.WordWrap };
        Grid.SetRow(portRangeLabel, 1);
        Grid.SetColumn(portRangeLabel, 1);
        portRangeLabel.SetBinding(Label.TextProperty, "EntryRange");
        portEntryGrid.Children.Add(portRangeLabel);
        portInput.Children.Add(portEntryGrid);

        portInput.Children.Add(CreateWriteSwitch());
        portInput.Children.Add(CreateWriteButton(250));
        portContent.Children.Add(portInput);

        StackPortMode.Children.Add(portContent);
        root.Children.Add(StackPortMode);

        // Landscape layout
        StackLandscpeMode = new StackLayout
        {
            VerticalOptions = LayoutOptions.CenterAndExpand,
            Padding = new Thickness(10)
        };
        StackLandscpeMode.SetAppThemeColor(VisualElement.BackgroundColorProperty, ResourceColor("WhiteColor"), Color.FromArgb("#0A0C13"));

        var landContent = new VerticalStackLayout();

        var landHeader = new Grid
        {
            RowDefinitions = new RowDefinitionCollection(new RowDefinition(GridLength.Auto)),
            ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Star)),
            HorizontalOptions = LayoutOptions.FillAndExpand
        };
        var landTitle = CreateTitleLabel();
        Grid.SetRow(landTitle, 0);
        Grid.SetColumn(landTitle, 0);
        landHeader.Children.Add(landTitle);
        var landClose = CreateCloseImage();
        Grid.SetRow(landClose, 0);
        Grid.SetColumn(landClose, 0);
        landHeader.Children.Add(landClose);
        landContent.Children.Add(landHeader);

        var landBody = new Grid
        {
            RowDefinitions = new RowDefinitionCollection(new RowDefinition(GridLength.Auto)),
            ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Star)),
            ColumnSpacing = 20,
            Margin = new Thickness(10, 5, 30, 20),
            VerticalOptions = LayoutOptions.FillAndExpand
        };

        var landDetails = new Grid
        {
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto)),
            ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Star)),
            RowSpacing = 10
        };
        Grid.SetRow(landDetails, 0);
        Grid.SetColumn(landDetails, 0);
        AddToGrid(landDetails, CreateFieldLabel("Address"), 0, 0);
        AddToGrid(landDetails, CreateValueLabel("EntryView2Address", new Thickness(5), new Thickness(0)), 1, 0);
        AddToGrid(landDetails, CreateFieldLabel("Nickname"), 2, 0);
        AddToGrid(landDetails, CreateValueLabel("EntryView2Nickname", new Thickness(5), new Thickness(0)), 3, 0);
        AddToGrid(landDetails, CreateFieldLabel("Current Value"), 4, 0);
        AddToGrid(landDetails, CreateValueLabel("EntryView2Vlaue", new Thickness(5), new Thickness(0)), 5, 0);
        landBody.Children.Add(landDetails);

        var landInput = new Grid
        {
            RowDefinitions = new RowDefinitionCollection(new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto)),
            ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Star))
        };
        Grid.SetRow(landInput, 0);
        Grid.SetColumn(landInput, 1);
        AddToGrid(landInput, CreateFieldLabel("New Value"), 0, 0);

        var landEntryGrid = new Grid
        {
            RowDefinitions = new RowDefinitionCollection(new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto)),
            ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(new GridLength(0.1, GridUnitType.Star)), new ColumnDefinition(new GridLength(0.9, GridUnitType.Star))),
            Margin = new Thickness(0, 0, 0, 20)
        };
        landEntryGrid.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleGridIfAddressText");

        var landValidImage = new ImageButton
        {
            BackgroundColor = Colors.Transparent,
            HorizontalOptions = LayoutOptions.EndAndExpand,
            HeightRequest = 30,
            WidthRequest = 30
        };
        landValidImage.SetBinding(ImageButton.SourceProperty, "ImgValidTick");
        AddToGrid(landEntryGrid, landValidImage, 0, 0);

        var landEditor = CreateValueEditor(ResourceColor("WhiteColor"), ResourceColor("AppBGColorLight"));
        AddToGrid(landEntryGrid, landEditor, 0, 1);

        var landRangeLabel = new Label();
        landRangeLabel.SetBinding(Label.TextProperty, "EntryRange");
        AddToGrid(landEntryGrid, landRangeLabel, 1, 1);
        AddToGrid(landInput, landEntryGrid, 1, 0);

        AddToGrid(landInput, CreateWriteSwitch(), 1, 0);
        AddToGrid(landInput, CreateWriteButton(200), 2, 0);
        landBody.Children.Add(landInput);

        landContent.Children.Add(landBody);
        StackLandscpeMode.Children.Add(landContent);
        root.Children.Add(StackLandscpeMode);

        Content = root;
    }

    /// <summary>
    /// Sets the row and column before adding, so the child lands in its cell.
    /// </summary>
    private static void AddToGrid(Grid grid, View view, int row, int column)
    {
        Grid.SetRow(view, row);
        Grid.SetColumn(view, column);
        grid.Children.Add(view);
    }

    /// <summary>
    /// Returns null when there is no current application or the key is absent.
    /// </summary>
    private static object FindResource(string key)
    {
        return Application.Current != null && Application.Current.Resources.TryGetValue(key, out object value) ? value : null;
    }

    /// <summary>
    /// Returns null when the resource is missing or is not a Color, and the themed setters then
    /// receive null.
    /// </summary>
    private static Color ResourceColor(string key)
    {
        return FindResource(key) as Color;
    }

    private static Label CreateTitleLabel()
    {
        var label = new Label
        {
            VerticalTextAlignment = TextAlignment.Center,
            Style = FindResource("LblFontBold") as Style,
            HorizontalTextAlignment = TextAlignment.Start
        };
        label.SetBinding(Label.TextProperty, "LblPlcEngineLogin");
        return label;
    }

    /// <summary>
    /// An instance method because the tap is wired to OnCloseButtonClicked; each call makes a new
    /// image, one per layout.
    /// </summary>
    private Image CreateCloseImage()
    {
        var image = new Image
        {
            HorizontalOptions = LayoutOptions.EndAndExpand,
            BackgroundColor = Colors.Transparent,
            HeightRequest = 40,
            WidthRequest = 40
        };
        image.SetBinding(Image.SourceProperty, "ImgSrcClose");

        var tint = new IconTintColorBehavior();
        tint.SetAppThemeColor(IconTintColorBehavior.TintColorProperty, ResourceColor("BlackColor"), ResourceColor("SmokeColor"));
        image.Behaviors.Add(tint);

        var tap = new TapGestureRecognizer();
        tap.Tapped += OnCloseButtonClicked;
        image.GestureRecognizers.Add(tap);
        return image;
    }

    private static Label CreateFieldLabel(string text)
    {
        return new Label
        {
            Text = text,
            Style = FindResource("LblFontBold") as Style
        };
    }

    /// <summary>
    /// Binds to the given view model path; character wrapping lets long values break at any
    /// character.
    /// </summary>
    private static Label CreateValueLabel(string path, Thickness padding, Thickness margin)
    {
        var label = new Label
        {
            LineBreakMode = LineBreakMode.CharacterWrap,
            Margin = margin,
            Padding = padding
        };
        label.SetBinding(Label.TextProperty, path);
        label.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromArgb("#ECEEEF"), ResourceColor("ParentFrameBGColorDark"));
        return label;
    }

    /// <summary>
    /// Both editors start at the default max height; the portrait one is later changed by the
    /// parameterless constructor and by OnEditorTextChanged.
    /// </summary>
    private EditorMaxHeight CreateValueEditor(Color darkTextColor, Color lightBackgroundColor)
    {
        var editor = new EditorMaxHeight
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            AutoSize = EditorAutoSizeOption.TextChanges
        };
        editor.SetBinding(InputView.KeyboardProperty, "EntryKeyboard");
        editor.SetBinding(Editor.TextProperty, "EntryNewValue");
        editor.SetAppThemeColor(Editor.TextColorProperty, ResourceColor("BlackColor"), darkTextColor);
        editor.MaxHeight = EditorMaxHeightOverride.DefaultMaxHeight;
        editor.SetAppThemeColor(VisualElement.BackgroundColorProperty, lightBackgroundColor, ResourceColor("ChildFrameBGColorDark"));
        editor.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleEntryNewValue");
        editor.TextChanged += OnEditorTextChanged;
        return editor;
    }

    /// <summary>
    /// The toggle state and the visibility both come from the view model.
    /// </summary>
    private static Switch CreateWriteSwitch()
    {
        var writeSwitch = new Switch { HorizontalOptions = LayoutOptions.Start };
        writeSwitch.SetBinding(Switch.IsToggledProperty, "IsSwitchWriteValueToggled");
        writeSwitch.SetBinding(VisualElement.IsVisibleProperty, "IsSwitchWriteValueVisible");
        return writeSwitch;
    }

    /// <summary>
    /// The width is 250 in portrait and 200 in landscape; the button text comes from the view
    /// model.
    /// </summary>
    private Button CreateWriteButton(double width)
    {
        var button = new Button
        {
            BackgroundColor = Color.FromArgb("#2A83C5"),
            TextColor = Colors.White,
            HorizontalOptions = LayoutOptions.CenterAndExpand,
            CornerRadius = 5,
            WidthRequest = width
        };
        button.SetBinding(Button.TextProperty, "TxtBtnOnBulkOrEdit");
        button.Clicked += OnWriteButtonClicked;
        return button;
    }
}
