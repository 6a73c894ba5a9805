using System;
using System.Collections.Generic;
using System.Windows;
using Microsoft.Phone.Controls;
using My3DBrowser;
using My3DBrowser.ViewModels;
using WindowsPhone;
using Xunit;

// The app as the phone starts it: one App, its frame navigated to the main page, whose view model
// is the one instance the app allows; the tests share them.
[Collection("UI thread")]
public class AppTests
{
    static MainPage page;
    static readonly List<Exception> unhandled = new List<Exception>();

    internal static MainPage Page
    {
        get
        {
            if (page == null)
            {
                var app = new App();
                app.UnhandledException += (s, e) => unhandled.Add(e.ExceptionObject);
                Host.Launch();
                Assert.True(Host.RunUntil(() => App.AppDiag.Contains("MainPage Loaded"), TimeSpan.FromSeconds(10)));
                page = (MainPage)app.RootFrame.Content;
            }
            Host.Run(TimeSpan.FromMilliseconds(30));
            return page;
        }
    }

    static MainPageViewModel VM => MainPageViewModel.Instance;

    [Fact]
    public void TheMainPageLoadsWithoutErrors()
    {
        var main = Page;
        Assert.Same(main, Application.Current.RootVisual is PhoneApplicationFrame frame ? frame.Content : null);
        Assert.Same(VM, main.DataContext);
        Assert.Empty(unhandled);
        Assert.Equal(Visibility.Collapsed, ((UIElement)main.FindName("ErrorOverlay")).Visibility);
    }
}
