/*
 * Reads a bundled license text file when the page is built, splits it around URLs found by a
 * regular expression, and shows the first pieces in three labels. The constructor binds the given
 * view model and starts the load without awaiting it. The appearing and disappearing overrides
 * forward lifecycle events to that view model's commands. Each URL piece gets a tap command that
 * opens it with the system launcher.
 */
using RemotePLC.Utilities;
using RemotePLC.ViewModels.LogIn;
using System.Text.RegularExpressions;

namespace RemotePLC.Views.LogIn;

public partial class License : ContentPage
{
    public License(LicenseVM vm)
    {
        InitializeComponent();

        this.BindingContext = vm;

        // LoadPage is async void, so the constructor returns before the file is read and the
        // labels fill in later.
        LoadPage();
    }

    protected override void OnAppearing()
    {
        // The cast requires BindingContext to still hold a LicenseVM when the page appears.
        base.OnAppearing();
        ((LicenseVM)BindingContext).OnNavigatedToCommand.Execute(null);
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        ((LicenseVM)BindingContext).OnNavigatedFromCommand.Execute(null);
    }

    /// <summary>
    /// Errors not caught inside ReadFileAsync are swallowed here so they cannot escape an async
    /// void method.
    /// </summary>
    private async void LoadPage()
    {
        try
        {
            await ReadFileAsync();
        }
        catch (Exception ex)
        {

        }
    }

    private async Task ReadFileAsync()
    {
        try
        {
            using (Stream fileStream = await FileSystem.OpenAppPackageFileAsync("LicenseInfo.txt"))
            using (StreamReader reader = new StreamReader(fileStream))
            {
                string? fileContent = null;

                fileContent = reader.ReadToEnd();

                List<string> hyperlinks = new List<string>();
                // The &amp; in the character classes is matched literally, so '&', 'a', 'm', 'p'
                // and ';' all count as URL characters.
                var matches = Regex.Matches(fileContent, @"(http|ftp|https):\/\/([\w\-_]+(?:(?:\.[\w\-_]+)+))([\w\-\.,@?^=%&amp;:/~\+#]*[\w\-\@?^=%&amp;/~\+#])?");

                foreach (Match match in matches)
                    hyperlinks.Add(match.ToString());

                List<string> stringsToAdd = new List<string>();
                int count = 0;

                FormattedString formattedString = new FormattedString();
                foreach (string hyperlink in hyperlinks)
                {
                    int index = fileContent.IndexOf(hyperlink);
                    stringsToAdd.Add(fileContent.Substring(0, index));

                    formattedString.Spans.Add(new Span { Text = stringsToAdd[count] });
                    count++;

                    stringsToAdd.Add(fileContent.Substring(index, hyperlink.Length));

                    var span = new Span
                    {
                        Text = stringsToAdd[count],
                        TextColor = Color.FromRgb(0, 0, 255), // link text is color blue
                        TextDecorations = TextDecorations.Underline
                    };
                    span.GestureRecognizers.Add(new TapGestureRecognizer()
                    {
                        Command = new Command(async () =>
                        {
                            await GoToURL(hyperlink);
                        })
                    });
                    formattedString.Spans.Add(span);
                    count++;

                    // Cutting the text past the link stops IndexOf from finding an earlier copy of
                    // the same URL.
                    fileContent = fileContent.Substring(index + hyperlink.Length);
                }
                // add last line
                stringsToAdd.Add(fileContent);
                formattedString.Spans.Add(new Span { Text = stringsToAdd[count] });

                // Only the first three spans are shown. With no URL in the file, Spans[1] throws,
                // and the catch below logs it.
                LicenseTxt.Text = formattedString.Spans[0].Text;
                LicenseTxt2.Text = formattedString.Spans[1].Text;
                LicenseTxt3.Text = formattedString.Spans[2].Text;
            }
        }
        catch (Exception ex)
        {
            ErrorLogging.LogError("License::ReadFileAsync failed. " + ex.Message);
        }
    }

    private async Task GoToURL(string hyperlink)
    {
        await Launcher.OpenAsync(new Uri(hyperlink));
    }
}
