using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Behaviors;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls.Shapes;
using RemotePLC.CustomRenderer;

namespace RemotePLC.Views;

public partial class DataView_View : ContentPage
{
#if IOS || ANDROID
    FormTextField? nameTextField;
#endif

    DataTemplate CreateDataItemTemplate() => new DataTemplate(CreateDataItemCell);

    object? FindResource(string key)
    {
        if (Resources.TryGetValue(key, out var value))
            return value;
        if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
            return value;
        return null;
    }

    ViewCell CreateDataItemCell()
    {
        var cell = new ViewCell();
        cell.SetBinding(Cell.IsEnabledProperty, "IsEnabledViewCell");

        var stack = new StackLayout { Spacing = 3 };

        var itemFrame = new Frame
        {
            Margin = new Thickness(3),
            CornerRadius = 5,
            Padding = new Thickness(10),
            Style = (Style?)FindResource("ParentFrameBGColor"),
            Shadow = new Shadow
            {
                Brush = Brush.Black,
                Offset = new Point(0, 0),
                Radius = 5,
                Opacity = 0.1f
            }
        };
        itemFrame.SetBinding(VisualElement.BackgroundColorProperty, "PLCFrameBGColor");

        var content = new VerticalStackLayout();

        content.Children.Add(CreateViewModeGrid());
        content.Children.Add(CreateEditGrid());

        var dummyGrid = new Grid { BackgroundColor = Colors.Transparent };
        dummyGrid.SetBinding(VisualElement.IsVisibleProperty, "IsDummyGridVisible");
        dummyGrid.SetBinding(VisualElement.HeightRequestProperty, "DummyGridHeight");
        content.Children.Add(dummyGrid);

        itemFrame.Content = content;
        stack.Children.Add(itemFrame);
        cell.View = stack;
        return cell;
    }

    Grid CreateViewModeGrid()
    {
        var grid = new Grid
        {
            RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto) },
            ColumnDefinitions = { new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Star) },
            RowSpacing = 0,
            ColumnSpacing = 0
        };
        grid.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleViewModeGrid");

        grid.Add(CreateTypeBadge(), 0, 0);

        var addressLabel = CreateInfoLabel("MemoryAddress", "IsVisibleAddressInGrid");
        addressLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
        grid.Add(addressLabel, 1, 0);

        var nickNameLabel = CreateInfoLabel("NickName", "IsVisibleNickNameAddressOnSame");
        grid.Add(nickNameLabel, 1, 0);
        Grid.SetColumnSpan(nickNameLabel, 1);

        var commentLabel = CreateInfoLabel("Comment", "IsVisibleCommentAddressOnSame");
        grid.Add(commentLabel, 1, 0);
        Grid.SetColumnSpan(commentLabel, 1);

        var valueFrame = CreateValueFrame(new Thickness(20, 0, 10, 0), new Thickness(0, 3), "IsVisibleValueEndDisplayType", false);
        valueFrame.SetBinding(Grid.RowSpanProperty, "ItemValueRowSpan");
        grid.Add(valueFrame, 2, 0);

        var bitValueFrame = CreateValueFrame(new Thickness(2, 0, 5, 0), new Thickness(5, 3), "IsVisibleValueBitWidth", true);
        bitValueFrame.SetBinding(Grid.RowSpanProperty, "ItemValueRowSpan");
        bitValueFrame.WidthRequest = 70;
        grid.Add(bitValueFrame, 2, 0);

        var nickNameBelow = new Label
        {
            LineBreakMode = LineBreakMode.TailTruncation,
            Style = (Style?)FindResource("lblDefault")
        };
        nickNameBelow.SetBinding(Label.TextProperty, "NickName");
        nickNameBelow.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleNickNameBelowDisplayType");
        grid.Add(nickNameBelow, 0, 1);
        Grid.SetColumnSpan(nickNameBelow, 2);

        var commentBelow = new Label
        {
            LineBreakMode = LineBreakMode.TailTruncation,
            Style = (Style?)FindResource("lblDefault")
        };
        commentBelow.SetBinding(Label.TextProperty, "Comment");
        commentBelow.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleCommentBelowDisplayType");
        grid.Add(commentBelow, 0, 1);
        Grid.SetColumnSpan(commentBelow, 2);

        var valueBelow = new Label
        {
            LineBreakMode = LineBreakMode.TailTruncation,
            Style = (Style?)FindResource("LblFontBold"),
            MaxLines = 2
        };
        valueBelow.SetBinding(Label.TextProperty, "Value");
        valueBelow.SetBinding(Label.TextColorProperty, "ValueTxtColor");
        valueBelow.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleValueBelowDisplayType");
        grid.Add(valueBelow, 0, 1);
        Grid.SetColumnSpan(valueBelow, 3);

        return grid;
    }

    Grid CreateEditGrid()
    {
        var grid = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Star)
            },
            ColumnDefinitions = { new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Star) },
            RowSpacing = 0,
            ColumnSpacing = 0
        };
        grid.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleEditAction");

        var headerGrid = new Grid
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Star) }
        };

        var badge = CreateTypeBadge();
        badge.RowDefinitions.Add(new RowDefinition(GridLength.Star));
        badge.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
        headerGrid.Add(badge);

        var addressLabel = CreateInfoLabel("MemoryAddress", "IsVisibleAddressInGrid");
        addressLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
        addressLabel.MaxLines = 1;
        headerGrid.Add(addressLabel, 1);
        Grid.SetColumnSpan(addressLabel, 1);

        var nickNameLabel = CreateInfoLabel("NickName", "IsVisibleNickNameAddressOnSame");
        nickNameLabel.MaxLines = 1;
        headerGrid.Add(nickNameLabel, 1);

        var commentLabel = CreateInfoLabel("Comment", "IsVisibleCommentAddressOnSame");
        commentLabel.MaxLines = 1;
        headerGrid.Add(commentLabel, 1);

        grid.Add(headerGrid, 0, 0);
        Grid.SetColumnSpan(headerGrid, 2);

        var currentLabel = new Label
        {
            Text = "Current",
            HorizontalOptions = LayoutOptions.StartAndExpand,
            VerticalTextAlignment = TextAlignment.Center
        };
        grid.Add(currentLabel, 0, 1);

        var valueFrame = CreateValueFrame(new Thickness(20, 0, 5, 0), new Thickness(5, 3), "IsVisibleValueEndDisplayType", false);
        grid.Add(valueFrame, 1, 1);

        var bitValueFrame = CreateValueFrame(new Thickness(2, 0, 5, 0), new Thickness(5, 3), "IsVisibleValueBitWidth", true);
        bitValueFrame.WidthRequest = 70;
        grid.Add(bitValueFrame, 1, 1);

        var newLabel = new Label
        {
            Text = "New",
            HorizontalOptions = LayoutOptions.StartAndExpand,
            VerticalTextAlignment = TextAlignment.Center
        };
        grid.Add(newLabel, 0, 2);

        var writeGrid = new Grid
        {
            RowDefinitions = { new RowDefinition(GridLength.Star) },
            ColumnDefinitions = { new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Star) },
            HorizontalOptions = LayoutOptions.FillAndExpand,
            Padding = new Thickness(0),
            Margin = new Thickness(0)
        };
        writeGrid.SetBinding(VisualElement.IsVisibleProperty, "IsWriteStackVisible");

        var validImage = new Image
        {
            HeightRequest = 30,
            WidthRequest = 30,
            HorizontalOptions = LayoutOptions.FillAndExpand
        };
        validImage.SetBinding(Image.SourceProperty, "ImgValidTick");
        writeGrid.Add(validImage, 0, 0);

        var newValueEditor = new EditorMaxHeight
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            AutoSize = EditorAutoSizeOption.TextChanges,
            MaxHeight = 100
        };
        newValueEditor.SetBinding(InputView.KeyboardProperty, "KeyboardType");
        newValueEditor.SetBinding(Editor.TextProperty, "EntryNewValue");
        newValueEditor.SetAppThemeColor(Editor.TextColorProperty, (Color)FindResource("BlackColor")!, (Color)FindResource("SmokeColor")!);
        newValueEditor.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromArgb("#E4EFF7"), (Color)FindResource("ChildFrameBGColorDark")!);

        var textChangedBehavior = new EventToCommandBehavior { EventName = "TextChanged" };
        textChangedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("BindingContext.FocusedCommand", source: this));
        textChangedBehavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, ".");
        newValueEditor.Behaviors.Add(textChangedBehavior);
        writeGrid.Add(newValueEditor, 1, 0);

        grid.Add(writeGrid, 1, 2);

        var rangeLabel = new Label
        {
            HorizontalOptions = LayoutOptions.StartAndExpand,
            LineBreakMode = LineBreakMode.WordWrap,
            Margin = new Thickness(30, 0, 0, 0)
        };
        rangeLabel.SetBinding(Label.TextProperty, "EntryRange");
        rangeLabel.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleEntryRange");
        grid.Add(rangeLabel, 1, 3);

        var newValueSwitch = new Switch
        {
            HorizontalOptions = LayoutOptions.EndAndExpand,
            IsEnabled = true,
            VerticalOptions = LayoutOptions.CenterAndExpand
        };
        newValueSwitch.SetBinding(Switch.IsToggledProperty, "IsToggledNewValue");
        newValueSwitch.SetBinding(VisualElement.IsVisibleProperty, "IsSwitchVisible");

        var toggledBehavior = new EventToCommandBehavior { EventName = "Toggled" };
        toggledBehavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("BindingContext.ToggleCommand", source: this));
        toggledBehavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, ".");
        newValueSwitch.Behaviors.Add(toggledBehavior);
        grid.Add(newValueSwitch, 1, 2);

        return grid;
    }

    Grid CreateTypeBadge()
    {
        var badge = new Grid
        {
            HorizontalOptions = LayoutOptions.Start,
            VerticalOptions = LayoutOptions.CenterAndExpand,
            Margin = new Thickness(0, 0, 4, 0)
        };

        var typeStop = new GradientStop { Offset = 0.1f };
        typeStop.SetBinding(GradientStop.ColorProperty, "TypeColor");

        var marker = new Rectangle
        {
            StrokeThickness = 5,
            Stroke = Brush.Black,
            HeightRequest = 23,
            WidthRequest = 22,
            Fill = new LinearGradientBrush
            {
                EndPoint = new Point(0, 0),
                StartPoint = new Point(1, 1),
                GradientStops =
                {
                    typeStop,
                    new GradientStop { Color = Colors.White, Offset = 1f }
                }
            }
        };
        badge.Add(marker, 0, 0);

        var typeLabel = new Label
        {
            HorizontalTextAlignment = TextAlignment.Center,
            VerticalTextAlignment = TextAlignment.Center,
            FontSize = 19,
            Padding = new Thickness(0, 3, 0, 0),
            FontFamily = "Yu Mincho",
            FontAttributes = FontAttributes.Bold
        };
        typeLabel.SetBinding(Label.TextProperty, "DispType");
        badge.Add(typeLabel);

        return badge;
    }

    static Label CreateInfoLabel(string textPath, string isVisiblePath)
    {
        var label = new Label
        {
            LineBreakMode = LineBreakMode.TailTruncation,
            VerticalTextAlignment = TextAlignment.Center
        };
        label.SetBinding(Label.TextProperty, textPath);
        label.SetBinding(VisualElement.IsVisibleProperty, isVisiblePath);
        return label;
    }

    Frame CreateValueFrame(Thickness padding, Thickness innerPadding, string isVisiblePath, bool wordWrap)
    {
        var valueLabel = new Label
        {
            Style = (Style?)FindResource("LblFontBold"),
            Margin = new Thickness(0),
            MaxLines = 2,
            LineBreakMode = wordWrap ? LineBreakMode.WordWrap : LineBreakMode.TailTruncation
        };
        if (wordWrap)
            valueLabel.VerticalTextAlignment = TextAlignment.Center;
        valueLabel.SetBinding(Label.TextProperty, "Value");
        valueLabel.SetBinding(Label.TextColorProperty, "ValueTxtColor");
        valueLabel.SetBinding(Label.HorizontalTextAlignmentProperty, "HorizontalValueAlignment");

        var innerFrame = new Frame
        {
            Padding = innerPadding,
            CornerRadius = 5,
            HasShadow = false,
            Content = valueLabel
        };
        innerFrame.SetBinding(VisualElement.BackgroundColorProperty, "BgColorBitValue");

        var outerFrame = new Frame
        {
            Padding = padding,
            HorizontalOptions = LayoutOptions.End,
            VerticalOptions = LayoutOptions.CenterAndExpand,
            HasShadow = false,
            BackgroundColor = FindResource("TransparentColor") as Color,
            Content = innerFrame
        };
        outerFrame.SetBinding(VisualElement.IsVisibleProperty, isVisiblePath);
        return outerFrame;
    }
}
